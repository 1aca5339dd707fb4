/*
 * Builds a timed memory scene: after a four-second countdown it shows a randomised expressway
 * scene with cars, an optional flashlight, sounds, sky, signs, windows, people and billboards,
 * then loads the question scene. In the same Start call, PrepareQandA calls each CreateQuestion
 * method in a fixed order. Each one sets up the scene objects it finds by tag or inspector field
 * and returns the matching question with its correct answer index, or null when its objects are
 * missing or the difficulty skips it. Later questions read fields written by earlier ones: car
 * tags, flashlight state and which sound came first. Random choices go through EYEWDataSaver under
 * a named key. LateUpdate saves four screenshots that a coroutine queues.
 */
using UnityEngine;
using UnityEngine.UI;
using System; // Exception
using System.IO;
using System.Collections;
using System.Collections.Generic;

// Use this for cars on expressway with flashlight and sounds

public class EnvironmentAll : MonoBehaviour
{
	public GameObject countdownPanel;
	public CarMover carMover;
	public AudioSource audioSource;

	/// <summary>
	/// CLIP_START_DELAY is the number of seconds before the first sound plays. A second sound
	/// starts MAX_CLIP_LEN seconds after that, at 5 + 15 = 20 seconds.
	/// </summary>
	private static float CLIP_START_DELAY = 5;
	private static float MAX_CLIP_LEN = 15;
	/// <summary>
	/// The order matters. The first NUM_MUSIC_CLIPS entries are music and the rest are sirens.
	/// CreateQuestionSound draws from these two index ranges to decide which kind of sound it
	/// plays.
	/// </summary>
	private List<AudioClip> audioClips = new List<AudioClip>();

	public Sprite[] peopleSprites;
	public GameObject imageShopwindow;
	public GameObject imageShopwindowContent;
	public GameObject[] optionalGameObjects;
	public Text[] blinkTexts;
	/// <summary>
	/// Positions for the window person. In the non-easy question, answer k places the person at
	/// windowManPos[k-1]. The array length also decides between the 4-window and 6-window answer
	/// lists.
	/// </summary>
	public Vector3[] windowManPos;

	public Text[] multivarText;
	public GameObject multivarBackground;
	/// <summary>
	/// Filled by CreateQuestionsBillboard and then read by the SwitchBillboard coroutine, which
	/// cross-fades between the two texts.
	/// </summary>
	private Text[] billboardText = new Text[2];

	public Text numQuestionsText;    // Debug

    /// <summary>
    /// Set only by CreateQuestionWhichSky when the sun is active. Update spins it while it is not
    /// null.
    /// </summary>
    RectTransform rtSunshine;

    /// <summary>
    /// Set by Take4Screenshots and cleared by LateUpdate after one capture, so each request yields
    /// exactly one file, named by screenShotName.
    /// </summary>
    private bool takeHiResShot;
	private string screenShotName;

	private const string ENV_ALL = "EnvironmentAll";
	private const int NUM_MUSIC_CLIPS = 5;

	/// <summary>
	/// Names of the first and last car that CarMover actually created. They are null when no car
	/// exists. CreateQuestionWhichCar uses them as the correct answer and as a distractor.
	/// </summary>
	string firstCarTag, lastCarTag;
	bool aFlashlightIsOn;
	/// <summary>
	/// Written by CreateQuestionSound and read by CreateQuestionWhichSoundFirst, so the sound
	/// question must be created first.
	/// </summary>
	bool fristSoundIsMusic;
	/// <summary>
	/// Length at which sayings are cut for the begin/end saying question.
	/// </summary>
	const int NUM_CHAR_AFTER_CUT = 30;
	/// <summary>
	/// Index, 0 or 1, of the multivar text currently faded in. ExchangeMultiVarText flips it every
	/// cycle.
	/// </summary>
	int correctTextNo;

	// Start is called before the first frame update
	void Start()
	{
		// Keeps the display awake for the whole timed scene, which has no touch input during
		// memorising.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Seeds UnityEngine.Random from the stored result, so direct draws such as the filler car
		// names repeat for the same seed.
		UnityEngine.Random.InitState(EYEWDataSaver.instance.CurrentResult.RandSeed);

		TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
		SceneFader.instance.ReplaceSceneToReturn("EYEWStartupScene");

		// Coroutines only start running after Start returns. PrepareQandA below therefore
		// configures the scene in this same frame, before the countdown's first wait ends.
		StartCoroutine(ShowCountdown());
		LoadAudioClips();

		// The four extra seconds match the four countdown steps. For example, if the scene length
		// for the difficulty were 20, the question scene would load 24 seconds after Start.
		StartCoroutine(EndMemorize(4 + EYEWConst.LENGTH_OF_SCENE[CurrentDifficulty]));

		PrepareQandA();
	}

	// Update is called once per frame
	void Update()
	{
        // rtSunshine is null unless the sky question left the sun visible. In that case the sun
        // turns by 2 degrees per second of frame time.
        if (rtSunshine != null)
        {
            float rotateSpeed = 2f;  // 2 degrees/second
            rtSunshine.Rotate(0, 0, rotateSpeed * Time.deltaTime);
        }
    }

	// LateUpdate is called once per frame, but is guaranteed to be run after all items have been update in Update
	void LateUpdate()
	{
		// The capture renders the camera manually into its own texture instead of reading the
		// screen. The camera's target is restored to null afterwards, so normal rendering
		// continues.
		if (takeHiResShot)
		{
			try
			{

				// Find the canvas that this script is attached to, and get it's RectTransform
				RectTransform rt = FindObjectOfType<Canvas>().GetComponent<RectTransform>();

				// Get the width and height and scale it down by half (or whatever is required)
				int width = Mathf.RoundToInt(rt.rect.width / 2);
				// Half the canvas size: a 1920x1080 canvas gives a 960x540 PNG.
				int height = Mathf.RoundToInt(rt.rect.height / 2);

				// Create a new target render texture
				RenderTexture rt2 = new RenderTexture(width, height, 24);

				// Find the camera this UI element is attached to
				Camera camera = FindObjectOfType<Camera>();

				// Set the camera's target texture to the render texture we've created
				camera.targetTexture = rt2;

				// Create a new Texture2D. This will be the one we save out.
				Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);

				// Render the camera
				camera.Render();

				// Set the activew render texture to be the one we've just rendered from the camera
				RenderTexture.active = rt2;

				// Read that texture in to a Texture2D and save it out
				screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);

				// Remove the target texture, set the active render target to nothing and destroy the render texture we created
				camera.targetTexture = null;
				// The active render texture is cleared before rt2 is destroyed, so nothing still
				// points at the released texture.
				RenderTexture.active = null; // added to avoid errors 
				Destroy(rt2);

				// Encode and save
				byte[] bytes = screenShot.EncodeToPNG();
				// WriteAllBytes overwrites any file with the same name in persistentDataPath.
				File.WriteAllBytes(screenShotName, bytes);

				Debug.Log(string.Format("Took screenshot to: {0}", screenShotName));
			}
			finally
			{
				// Whatever happens, ensure we've disabled this flag so it doesn't try and get executed
				takeHiResShot = false;
			}
		}
	}

	/// <summary>
	/// Queues four screenshots, 5 seconds apart, starting when the countdown ends. This gives shots
	/// at 5, 10, 15 and 20 seconds into the scene.
	/// </summary>
	IEnumerator Take4Screenshots()
	{
		int numShot = 0;
		while (numShot < 4)
		{
			// Waiting before setting the flag gives LateUpdate time to clear the previous request.
			// Otherwise a second request would only change the file name of the first.
			yield return new WaitForSeconds(5);

			// To avoid file collision - sortable by name
			screenShotName = string.Format("{0}/screenshot{1}.png", Application.persistentDataPath, numShot++);
			takeHiResShot = true;
		}
	}

	/// <summary>
	/// Shows the countdown panel for four one-second steps, records when the scene started and then
	/// starts the screenshot series.
	/// </summary>
	public IEnumerator ShowCountdown()
	{
		countdownPanel.GetComponent<Image>().color = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);                  // temp
		countdownPanel.SetActive(true);

		// The text is a format string; {0} receives the remaining seconds.
		string txt = TextParser.Instance.GetValue(ENV_ALL, "CountDownText");
		GameObject gameObject = GameObject.FindGameObjectWithTag("CountdownText");
		Text countdownText = null;
		if (gameObject != null)
		{
			countdownText = gameObject.GetComponent<Text>();
		}

		Animator anim = countdownPanel.GetComponent<Animator>();
		if (anim != null)
		{
			anim.Play("FadeOut");
		}

		TextParser.Instance.RemoveTTSButton(countdownText);

		// The loop counts 4, 3, 2, 1, waiting one second per step.
		for (int countDown = 4; countDown > 0; countDown--)
		{
			if (countdownText != null)
			{
				countdownText.text = string.Format(txt, countDown);
			}
			yield return new WaitForSeconds(1);
		}

		countdownPanel.SetActive(false);

		HA_EYEW_Result result = EYEWDataSaver.instance.CurrentResult;
		// StartDT is only set while it is still the default value, so an earlier start time on the
		// same result is kept.
		if (result.StartDT == DateTime.MinValue)
		{
			result.StartDT = DateTime.Now;
		}

		StartCoroutine(Take4Screenshots());
	}

	/// <summary>
	/// Fills audioClips in a fixed index order. Indices 0 to 4 are music and 5 to 7 are sirens.
	/// </summary>
	public void LoadAudioClips()
	{
		// Clearing first stops a second call from appending a second set, which would shift the
		// siren range.
		audioClips.Clear();

		// first 5 clips are music
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/leds"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/Asia_Imp-MusicAuthorA-9401_hifi"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/Driving_-MusicAuthorB-9705_hifi"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/HeadApp_Song_Middle"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/HeadApp_Song_Startup"));

		// blaulicht, niu, police
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/Ambulance-SoundBible.com-1013640058"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/Fire Truck Siren-SoundBible.com-642727443"));
		audioClips.Add(Resources.Load<AudioClip>("Sounds/EYEW/Police-SoundAuthorA-214716303"));
	}

	/// <summary>
	/// Waits, then plays one clip over the scene's AudioSource. An index outside the list plays
	/// nothing and raises no error.
	/// </summary>
	public IEnumerator PlayAudioClipAfterSeconds(int clipIdx, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (clipIdx >= 0 && clipIdx < audioClips.Count)
		{
			audioSource.PlayOneShot(audioClips[clipIdx]);
		}
	}

	/// <summary>
	/// Loads the question scene after the given delay, which Start sets to the countdown plus the
	/// scene length.
	/// </summary>
	public IEnumerator EndMemorize(float afterSeconds)
	{
		yield return new WaitForSeconds(afterSeconds);
		SceneFader.instance.LoadScene("QandAScene");
	}

	/// <summary>
	/// Looks the marker up as a top-level marker first and falls back to the EnvironmentAll
	/// section. This lets a scene-specific text override the shared one.
	/// </summary>
	private string GetValueEnvAll(string marker)
	{
		string txt = null;

		if (TextParser.Instance.MarkerExists(marker))
		{
			txt = TextParser.Instance.GetValue(marker);
		}
		else
		{
			txt = TextParser.Instance.GetValue(ENV_ALL, marker);
		}

		return txt;
	}

	/// <summary>
	/// Falls back to the EnvironmentAll section when the top-level list is null, empty or starts
	/// with a missing translation. Only the first entry is checked.
	/// </summary>
	private List<string> GetValuesEnvAll(string marker)
	{
		List<string> values = TextParser.Instance.GetValues(marker);
		if ((values == null
			|| values.Count == 0
			|| TextParser.Instance.IsMissingTranslation(values[0]))
		)
		{
			values = TextParser.Instance.GetValues(ENV_ALL, marker);
		}

		return values;
	}

	private int CurrentDifficulty
	{
		get
		{
			return EYEWDataSaver.instance.CurrentResult.CurrentDifficulty;
		}
	}

	/// <summary>
	/// Decides how many cars drive, and whether one has a flashlight, and returns the matching
	/// question. numCars and the car tag fields feed the follow-up car questions.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionHowManyCars(out int numCars)
	{
		Debug.Log("CreateQuestionHowManyCars");
		QuestionsAndAnswers qanda = new QuestionsAndAnswers();

		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			qanda.answerYesNo = true;

			// rarely show no car
			bool showACar = RandomRange("showACar", 0, 3) < 2;
			// The first scene of this kind that a user sees always has a car.
			if (EYEWDataSaver.instance.NumEYEWScenesSeen() == 0)
			{
				showACar = true;
			}

			qanda.correctAnswerNo = showACar ? 0 : 1;
			// Index 0 is taken as the "seen" case here. Cars are drawn only when it equals
			// AnserYes, giving 1 or 2 cars; otherwise no car drives.
			numCars = qanda.correctAnswerNo == qanda.AnserYes
				? RandomRange("numCars", 1, 3)
				: 0;    // no car

			string q1, q2;
			q1 = TextParser.Instance.GetValue(ENV_ALL, "DidYouSeeOneCar");
			q2 = TextParser.Instance.GetValue(ENV_ALL, "DidYouSawCarsYN");
			// With one car the singular question is asked, and with two the plural. With no car
			// either wording is chosen at random, so the wording gives no hint.
			switch (numCars)
			{
				case 0:
					qanda.question = RandomRange("numCarsQuestion", 0, 2) == 0 ? q1 : q2;
					break;
				case 1:
					qanda.question = q1;
					break;
				default:
					qanda.question = q2;
					break;
			}
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionHowManyCars");
			qanda.answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersHowManyCars");
			if (CurrentDifficulty == HABranding.DIFFICULTY_MEDIUM)
			{
				// Medium draws 1 to 3 cars and hard 1 to 4. The answer list is read as counts
				// starting at one.
				numCars = RandomRange("numCars", 1, 4);
			}
			else // DIFFICULTY_HARD
			{
				// always one or more cars
				numCars = RandomRange("numCars", 1, 5);
			}

			// For example, 3 cars give answer index 2.
			qanda.correctAnswerNo = numCars - 1;
		}

		// cars with flashlight
		aFlashlightIsOn = RandomRange("aFlashlightIsOn", 0, 2) == 0 && numCars > 0;
		carMover.InitializeCars(numCars, aFlashlightIsOn);

		// The tags come from the cars CarMover actually created, not from numCars.
		if (carMover.currentCars.Count == 0)
		{
			firstCarTag = null;
			lastCarTag = null;
		}
		else
		{
			firstCarTag = carMover.currentCars[0].gameObject.name;
			lastCarTag = carMover.currentCars[carMover.currentCars.Count - 1].gameObject.name;
		}

		return qanda;
	}


	/// <summary>
	/// Asks which car drove first or last. The correct tag is always placed at index 0 of
	/// allCarTags before distractors are added. Returns null for zero cars.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionWhichCar(int howManyCars)
	{
		if (howManyCars == 0)
		{
			return null;    // make no sense
		}

		Debug.Log("CreateQuestionWhichCar");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		List<string> allCarTags = new List<string>();
		// With two or more cars, the other shown car goes second as the hardest distractor. First
		// or last is chosen at random.
		if (howManyCars == 1)
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "WhichCar");
			allCarTags.Add(firstCarTag);
		}
		else if (RandomRange("WhichCarFirst", 0, 2) == 0)
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "WhichCarFirst");
			allCarTags.Add(firstCarTag);
			allCarTags.Add(lastCarTag);
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "WhichCarLast");
			allCarTags.Add(lastCarTag);
			allCarTags.Add(firstCarTag);
		}

		string[] carNames =
		{
			"CarAmbulance", "CarFirefighter", "CarPolice", "CarTruck", "CarPassengerA", "CarPassengerB", "CarSchoolbus", "CarTaxi"
		};
		// Adds distinct random names from carNames until there are five candidates. The draw uses
		// the seeded UnityEngine.Random directly, not a named RandomRange.
		while (allCarTags.Count < 5)
		{
			var carName = carNames[UnityEngine.Random.Range(0, carNames.Length)];
			var isAlreadyInArray = false;
			foreach (var alreadyInArrayCarName in allCarTags)
			{
				if (alreadyInArrayCarName == carName)
				{
					isAlreadyInArray = true;
					break;
				}
			}
			if (!isAlreadyInArray)
			{
				allCarTags.Add(carName);
			}
		}

		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			// On easy, a yes asks about the correct car at index 0. A no asks about the last
			// candidate, which is a filler name.
			qanda.correctAnswerNo = RandomRange("CreateQuestionWhichCar", 0, 2);

			var carName = qanda.correctAnswerNo == qanda.AnserYes ? allCarTags[0] : allCarTags[allCarTags.Count - 1];
			qanda.question = string.Format(TextParser.Instance.GetValue(ENV_ALL, "WhichCarYN"), TextParser.Instance.GetValue(ENV_ALL, carName));
		}
		else
		{
			foreach (var item in allCarTags)
			{
				// Each tag is translated to a display name through the EnvironmentAll section.
				qanda.answers.Add(TextParser.Instance.GetValue(ENV_ALL, item));
			}

			// Index 0 is correct in the unshuffled list and is set before ShuffleAnswers runs.
			qanda.correctAnswerNo = 0;
			qanda.ShuffleAnswers();
		}
		return qanda;
	}

	/// <summary>
	/// Yes/no question about the flashlight, using the state that CreateQuestionHowManyCars stored.
	/// Index 0 means it was on.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionCarsFlashlight(int howManyCars)
	{
		if (howManyCars == 0)
		{
			return null;    // make no sense
		}
		Debug.Log("CreateQuestionCarsFlashlight");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = true;
		qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWasFlashlightOn");
		qanda.correctAnswerNo = aFlashlightIsOn ? 0 : 1;

		return qanda;
	}

	/// <summary>
	/// Schedules zero, one or two sounds and returns the question about them. The answer list
	/// indexes map as: 0 nothing, 1 music only, 2 siren only, 3 both.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionSound(int numSounds)
	{
		// Without sound, no clip is scheduled and fristSoundIsMusic is still drawn nowhere. The
		// sound-order question checks the same flag.
		if (!EYEWDataSaver.instance.CurrentParam.WithSound)
		{
			return null;
		}
		Debug.Log("CreateQuestionSound");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		qanda.questionWithSound = true;
		qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionDidYouHearSomething");
		qanda.answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersDidYouHearSomething");

		// Decides the kind of the only sound or of the first of two sounds.
		// CreateQuestionWhichSoundFirst reads it later.
		fristSoundIsMusic = RandomRange("fristSoundIsMusic", 0, 2) == 0;
		switch (numSounds)
		{
			case 0:
				qanda.correctAnswerNo = 0;
				break;
			case 1:
				if (fristSoundIsMusic)
				{
					// Music indexes run from 0 to NUM_MUSIC_CLIPS - 1. Siren indexes run from
					// NUM_MUSIC_CLIPS to the end of audioClips.
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds1", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY));
					qanda.correctAnswerNo = 1;
				}
				else
				{
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds1", NUM_MUSIC_CLIPS, audioClips.Count), CLIP_START_DELAY));
					qanda.correctAnswerNo = 2;
				}
				break;
			case 2:
				if (fristSoundIsMusic)
				{
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds2a", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY));
					// The second clip starts MAX_CLIP_LEN seconds after the first, at 20 seconds,
					// so the two do not overlap when clips are at most 15 seconds long.
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds2b", NUM_MUSIC_CLIPS, audioClips.Count), CLIP_START_DELAY + MAX_CLIP_LEN));
				}
				else
				{
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds2a", NUM_MUSIC_CLIPS, audioClips.Count), CLIP_START_DELAY));
					StartCoroutine(PlayAudioClipAfterSeconds(RandomRange("numSounds2b", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY + MAX_CLIP_LEN));
				}
				qanda.correctAnswerNo = 3;
				break;
		}

		// Easy turns the four-way answer into heard nothing versus heard something.
		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			if (qanda.correctAnswerNo == 0)
			{
				qanda.correctAnswerNo = qanda.AnserNo;
			}
			else
			{
				qanda.correctAnswerNo = qanda.AnserYes;
			}
		}

		return qanda;
	}

	/// <summary>
	/// Asks which kind of sound came first, or on easy with one sound, which kind it was. It relies
	/// on fristSoundIsMusic from CreateQuestionSound, which must run first with the same numSounds.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionWhichSoundFirst(int numSounds)
	{
		// no sound or only one sound
		if (!EYEWDataSaver.instance.CurrentParam.WithSound
			|| (CurrentDifficulty == HABranding.DIFFICULTY_EASY && numSounds < 1)
			|| (CurrentDifficulty > HABranding.DIFFICULTY_EASY && numSounds < 2)
		)
		{
			return null;
		}

		Debug.Log("CreateQuestionWhichSoundFirst");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		qanda.questionWithSound = true;
		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			if (numSounds == 2)
			{
				qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWhichSoundFirstYN");
			}
			else    // one sound only
			{
				qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWhichSoundYN");
			}
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWhichSoundFirst");
		}

		// Takes entries 1 and 2 of the hear-something list, the music-only and siren-only answers.
		// A first-is-music scene therefore has index 0 as its answer.
		List<string> answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersDidYouHearSomething");
		qanda.answers.Add(answers[1]);
		qanda.answers.Add(answers[2]);

		if (fristSoundIsMusic)
		{
			qanda.correctAnswerNo = 0;
		}
		else
		{
			qanda.correctAnswerNo = 1;
		}

		return qanda;
	}

	// only Aufgabe 6
	public QuestionsAndAnswers CreateQuestionWhichSky()
	{
		GameObject gameObjectSun = GameObject.FindGameObjectWithTag("SkySun");
		GameObject gameObjectClouds = GameObject.FindGameObjectWithTag("SkyClouds");
		if (gameObjectSun == null || gameObjectClouds == null)
		{
			return null;
		}
		Debug.Log("CreateQuestionWhichSky");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		// Easy and medium ask yes/no about the sun alone, with the clouds hidden. Hard picks from
		// the full answer list.
		qanda.answerYesNo = CurrentDifficulty < HABranding.DIFFICULTY_HARD;

		if (qanda.answerYesNo)
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWhatWasOnSkyYN");
			qanda.correctAnswerNo = RandomRange("WhatWasOnSkyYN", 0, 2);
			gameObjectSun.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
			gameObjectClouds.SetActive(false);
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionWhatWasOnSky");
			qanda.answers = new List<string>(TextParser.Instance.GetValues(ENV_ALL, "AnswersWhatWasOnSky"));
			qanda.correctAnswerNo = RandomRange("WhatWasOnSky", 0, qanda.answers.Count);
			Debug.Log(qanda.answers[qanda.correctAnswerNo]);
			// For answer indexes 0 to 3, the sky shows: 0 nothing, 1 sun, 2 clouds, 3 sun and
			// clouds. The objects are set before shuffling, while the index still refers to the
			// original order.
			gameObjectSun.SetActive(qanda.correctAnswerNo == 1 || qanda.correctAnswerNo == 3);
			gameObjectClouds.SetActive(qanda.correctAnswerNo > 1);
			qanda.ShuffleAnswers();
		}

		// activeInHierarchy is also false when a parent is inactive, so a hidden panel stops the
		// rotation as well.
		if (gameObjectSun.activeInHierarchy)
		{
			rtSunshine = gameObjectSun.GetComponent<RectTransform>();
		}
		else
		{
			rtSunshine = null;
		}

		return qanda;
	}


	/// <summary>
	/// Scrolls one saying with its author across a headline and returns two questions on it, one
	/// about the author and one about the start or end of the saying. On easy the panel is hidden
	/// and no question is made.
	/// </summary>
	public List<QuestionsAndAnswers> CreateQuestionWiseSaying()
	{

		GameObject gameObject = null;
		try
		{
			// FindGameObjectWithTag throws when the tag is not defined in the project. The
			// exception is caught, so a scene without this tag simply skips the question.
			gameObject = GameObject.FindGameObjectWithTag("ScrollingPanel");
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}
		if (gameObject == null)
		{
			return null;
		}
		Debug.Log("CreateQuestionWiseSaying");

		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			gameObject.SetActive(false);
			return null;
		}
		else
		{
			ScrollHeadline sh = gameObject.GetComponent<ScrollHeadline>();
			if (sh == null)
			{
				return null;
			}

			string headlineFormat = TextParser.Instance.GetValue(ENV_ALL, "WiseSayingBase");

			List<string> useSaying, usePerson;
			int numCorrect;
			bool isNotUnique;
			do
			{
				useSaying = new List<string>(TextParser.Instance.GetValues(ENV_ALL, "ListOfSayings"));
				if (String.IsNullOrEmpty(headlineFormat) || useSaying == null || useSaying.Count == 0)
				{
					return null;
				}

				usePerson = new List<string>();
				for (int i = 0; i < useSaying.Count; ++i)
				{
					string newPerson = "missing author";
					// Each entry holds the saying and its author separated by the first newline.
					// An entry without text on both sides is logged and gets a placeholder author.
					int idx = useSaying[i].IndexOf('\n');
					if (idx > 0 && idx < useSaying[i].Length - 1)
					{
						newPerson = useSaying[i].Substring(idx + 1);
						useSaying[i] = useSaying[i].Substring(0, idx);
					}
					else
					{
						Debug.LogError("Error in translation of saying: " + useSaying[i]);
					}
					usePerson.Add(newPerson);
				}

				// Removes random entries down to five. The key includes the current count, so each
				// removal has its own key, e.g. RemoveSaying7, then RemoveSaying6.
				while (useSaying.Count > 5)
				{
					int idx = RandomRange("RemoveSaying" + useSaying.Count.ToString(), 0, usePerson.Count);
					usePerson.RemoveAt(idx);
					useSaying.RemoveAt(idx);
				}

				isNotUnique = false;
				// Authors are compared trimmed and case-insensitively. A duplicate would make the
				// author question ambiguous, so the whole selection is repeated from a fresh copy
				// of the list.
				for (int i = 0; i < usePerson.Count - 1; ++i)
				{
					for (int j = i + 1; j < usePerson.Count; ++j)
					{
						if (usePerson[i].Trim().ToLower() == usePerson[j].Trim().ToLower())
						{
							isNotUnique = true;
							break;
						}
					}

					if (isNotUnique)
					{
						break;
					}
				}


			} while (isNotUnique);

			// sayings and autors (unshuffled)
			numCorrect = RandomRange("sayIdx", 0, usePerson.Count);
			string sayPerson = usePerson[numCorrect];
			string saySaying = useSaying[numCorrect];

			// The format receives the author as {0} and the saying as {1}.
			sh.ScrollText(string.Format(headlineFormat, sayPerson, saySaying));

			List<QuestionsAndAnswers> calcList = new List<QuestionsAndAnswers>();

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.correctAnswerNo = numCorrect;
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionSayingAuthor");
			qanda.answers = usePerson;
			qanda.ShuffleAnswers();
			calcList.Add(qanda);

			QuestionsAndAnswers qanda2 = new QuestionsAndAnswers();
			qanda2.correctAnswerNo = numCorrect;
			int shortHeadlineVersion = RandomRange("sayVersion", 0, 2);
			// qanda2 shares the useSaying list itself, so the cuts below also change useSaying.
			// saySaying was already copied out above.
			qanda2.answers = useSaying;
			if (shortHeadlineVersion == 0)
			{
				qanda2.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionSayingBegin");
				for (int i = 0; i < qanda2.answers.Count; ++i)
				{
					if (qanda2.answers[i].Length > NUM_CHAR_AFTER_CUT)
					{
						// Cuts at the first space at or after position 30 and keeps that space.
						// For example, a 50-character saying with a space at index 34 becomes its
						// first 35 characters plus "...". A saying of 30 characters or fewer, or
						// with no later space, stays whole.
						int n = qanda2.answers[i].IndexOf(" ", NUM_CHAR_AFTER_CUT);
						if (n > 0)
						{
							qanda2.answers[i] = qanda2.answers[i].Substring(0, n + 1) + "...";
						}
					}
				}
			}
			else
			{
				qanda2.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionSayingEnd");
				for (int i = 0; i < qanda2.answers.Count; ++i)
				{
					string s = qanda2.answers[i];
					// Starts 31 characters from the end and walks back to a space. For example, a
					// 60-character saying starts at index 29; if the nearest space is at 25, the
					// answer becomes "..." followed by the last 35 characters. Short sayings, or
					// ones with no space found, stay whole.
					int n = s.Length - NUM_CHAR_AFTER_CUT - 1;
					while (n > 0 && s[n] != ' ')
					{
						--n;
					}
					if (n > 0)
					{
						qanda2.answers[i] = "..." + s.Substring(n);
					}
				}
			}

			qanda2.ShuffleAnswers();
			calcList.Add(qanda2);

			return calcList;
		}
	}

	/// <summary>
	/// Shows a direction sign with a place name and an arrow to the left or right, then asks about
	/// it. Each name appears twice in roadThemArrows: left arrow at even indexes, right arrow at
	/// odd ones.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionDirection()
	{
		GameObject gameObjectText = GameObject.FindGameObjectWithTag("DirectionText");
		GameObject gameObjectArrow = GameObject.FindGameObjectWithTag("DirectionPanel");
		if (gameObjectText == null || gameObjectArrow == null)
		{
			return null;
		}
		Debug.Log("CreateQuestionDirection");

		Text directionText = gameObjectText.GetComponent<Text>();
		if (directionText == null)
		{
			return null;
		}

		List<string> roadThem = TextParser.Instance.GetValues("Directions");
		if (roadThem == null)
		{
			return null;
		}

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		List<string> roadThemArrows = new List<string>();
		foreach (var item in roadThem)
		{
			roadThemArrows.Add("< " + item);
			roadThemArrows.Add(item + " >");
		}

		int idx = RandomRange("currentDirection", 0, roadThemArrows.Count);

		TextParser.Instance.RemoveTTSButton(directionText);
		directionText.text = roadThemArrows[idx];
		// Easy shows the arrow panel only on a yes. Medium asks only for the name, so idx / 2 maps
		// both arrow variants to it; idx 5, for example, is name 2. Hard asks for name and side,
		// so idx is used directly.
		switch (CurrentDifficulty)
		{
			case HABranding.DIFFICULTY_EASY:
				qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionDirectionYN");
				qanda.correctAnswerNo = RandomRange("QuestionDirectionYN", 0, 2);
				gameObjectArrow.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
				break;
			case HABranding.DIFFICULTY_MEDIUM:
				qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionDirection");
				qanda.answers = roadThem;
				qanda.correctAnswerNo = idx / 2;
				gameObjectArrow.SetActive(true);
				break;
			case HABranding.DIFFICULTY_HARD:
				qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionDirection");
				qanda.answers = roadThemArrows;
				qanda.correctAnswerNo = idx;
				gameObjectArrow.SetActive(true);
				break;
		}
		return qanda;
	}

	/// <summary>
	/// Places a person in one of the windows, or hides the person, to match a random answer. At
	/// least four positions are required.
	/// </summary>
	public QuestionsAndAnswers CreateQuestion4Windows()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("WindowPerson");

		if (gameObject == null || windowManPos == null || windowManPos.Length < 4)
		{
			return null;
		}
		Debug.Log("CreateQuestion4Windows");

		RectTransform rt = gameObject.GetComponent<RectTransform>();
		if (rt == null)
		{
			return null;
		}

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			qanda.question = TextParser.Instance.GetValue("QuestionWhichWindowYN");
			qanda.correctAnswerNo = RandomRange("QuestionWhichWindowYN", 0, 2);
			gameObject.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
			// On easy, the window is random and independent of the answer; the person is only
			// visible for a yes.
			rt.localPosition = windowManPos[RandomRange("windowManPos", 0, windowManPos.Length)];
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue("QuestionWhichWindow");
			if (windowManPos.Length == 4)
			{
				qanda.answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersPeople4Window");
			}
			else
			{
				qanda.answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersPeople6Window");
			}

			qanda.correctAnswerNo = RandomRange("QuestionWhichWindow", 0, qanda.answers.Count);
			// Answer 0 means no person. Answer k uses position k-1, so answer 3 uses
			// windowManPos[2]. The answer list may therefore have at most one entry more than
			// there are positions.
			if (qanda.correctAnswerNo == 0)
			{
				gameObject.SetActive(false);
			}
			else
			{
				rt.localPosition = windowManPos[qanda.correctAnswerNo - 1];
			}
		}

		return qanda;
	}


	/// <summary>
	/// Writes a random facility name onto the tagged headline and asks for it. The name is set even
	/// on easy, where the scene shows it but no question is returned.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionFacilityName()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("Facility");
		if (gameObject == null)
		{
			return null;
		}
		Debug.Log("CreateQuestionFacilityName");

		Text headlineText = gameObject.GetComponent<Text>();
		if (headlineText == null)
		{
			return null;
		}

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.question = TextParser.Instance.GetValue("QuestionFacilityName");
		// Copies the list so the line-break cleanup below does not change the list TextParser
		// returned.
		qanda.answers = new List<string>(TextParser.Instance.GetValues("AnswerFacilityName"));
		qanda.correctAnswerNo = RandomRange("AnswerFacilityName", 0, qanda.answers.Count);

		TextParser.Instance.RemoveTTSButton(headlineText);
		headlineText.text = qanda.answers[qanda.correctAnswerNo];

		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			return null;
		}

		for (int i = 0; i < qanda.answers.Count; ++i)
		{
			// A hyphen at a line break is joined without a space, and other line breaks become
			// spaces, so "Sports-\nhall" reads "Sports-hall". The headline above keeps its line
			// breaks.
			qanda.answers[i] = qanda.answers[i].Replace("-\n", "-");
			qanda.answers[i] = qanda.answers[i].Replace('\n', ' ');
		}

		qanda.ShuffleAnswers();

		return qanda;
	}

	/// <summary>
	/// Same pattern as the facility name, applied to the shop headline. Any exception is logged and
	/// the question is skipped.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionShopTitle()
	{
		Debug.Log("CreateQuestionShopTitle");

		GameObject gameObject = null;
		try
		{
			gameObject = GameObject.FindGameObjectWithTag("ShopHeadline");
			if (gameObject == null)
			{
				return null;
			}

			Text shopText = gameObject.GetComponent<Text>();
			if (shopText == null)
			{
				return null;
			}

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TextParser.Instance.GetValue("QuestionShopHeadline");
			qanda.answers = TextParser.Instance.GetValues("AnswerShopHeadline");
			qanda.correctAnswerNo = RandomRange("AnswerShopHeadline", 0, qanda.answers.Count);

			TextParser.Instance.RemoveTTSButton(shopText);
			shopText.text = qanda.answers[qanda.correctAnswerNo];

			if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
			{
				return null;
			}

			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Shows the shop window and its content to match a random answer. Both texts may be overridden
	/// by top-level markers through the fallback helpers.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionShopWindow()
	{
		try
		{
			if (imageShopwindow == null || imageShopwindowContent == null)
			{
				return null;
			}
			Debug.Log("CreateQuestionShopWindow");

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

			if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
			{
				qanda.question = GetValueEnvAll("QuestionShopWindowYN");
				qanda.correctAnswerNo = RandomRange("AnswersShopWindowYN", 0, 2);
				imageShopwindow.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
				imageShopwindowContent.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
			}
			else
			{
				qanda.question = GetValueEnvAll("QuestionShopWindow");
				qanda.answers = GetValuesEnvAll("AnswersShopWindow");
				qanda.correctAnswerNo = RandomRange("AnswersShopWindow", 0, qanda.answers.Count);
				// Answer 0 hides the window, 1 shows the empty window, and 2 or more show it with
				// content.
				imageShopwindow.SetActive(qanda.correctAnswerNo > 0);
				imageShopwindowContent.SetActive(qanda.correctAnswerNo > 1);
			}

			return qanda;

		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Shows a picture of one to three people, or none, and asks about it. Exactly three sprites
	/// are required, one for each head count.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionHowManyPeople()
	{
		if (peopleSprites == null || peopleSprites.Length != 3)
		{
			return null;
		}

		GameObject gameObject = GameObject.FindGameObjectWithTag("People3");
		if (gameObject == null)
		{
			return null;
		}
		Debug.Log("CreateQuestionHowManyPeople");

		Image image = gameObject.GetComponent<Image>();
		if (image == null)
		{
			return null;
		}

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty == HABranding.DIFFICULTY_EASY;

		int nPeople = 0;
		if (qanda.answerYesNo)
		{
			string q1, q2;
			q1 = TextParser.Instance.GetValue("QuestionPersonYN");
			q2 = TextParser.Instance.GetValue("QuestionPeopleYN");
			// On easy a yes gives 1 to 3 people and a no gives none. The question wording is then
			// picked the same way as in the car question.
			qanda.correctAnswerNo = RandomRange("AnswerPersonYN", 0, 2);

			if (qanda.correctAnswerNo == qanda.AnserYes)
			{
				nPeople = RandomRange("numPeople", 1, 4);    // One is mandatory
			}

			switch (nPeople)
			{
				case 0:
					qanda.question = RandomRange("QuestionNumPeople", 0, 2) == 0 ? q1 : q2;
					break;
				case 1:
					qanda.question = q1;
					break;
				default:
					qanda.question = q2;
					break;
			}
		}
		else
		{
			qanda.question = TextParser.Instance.GetValue("QuestionHowManyPeople");
			qanda.answers = TextParser.Instance.GetValues(ENV_ALL, "AnswersHowManyPeople");
			qanda.correctAnswerNo = RandomRange("AnswersHowManyPeople", 0, qanda.answers.Count);

			// On medium and hard the answer index is the head count, so answer 2 shows
			// peopleSprites[1]. An answer list with more than four entries would go past the
			// sprites.
			nPeople = qanda.correctAnswerNo;
		}

		if (nPeople == 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// SetNativeSize resizes the image to the chosen sprite, since the three pictures
			// differ in size.
			image.sprite = peopleSprites[nPeople - 1];
			image.SetNativeSize();
		}

		return qanda;
	}

	/// <summary>
	/// Every 4 seconds, fades the visible text to near-transparent and the other one in, each over
	/// 0.25 seconds, and swaps correctTextNo.
	/// </summary>
	private IEnumerator ExchangeMultiVarText()
	{
		while (true)
		{
			yield return new WaitForSeconds(4.0f);
			multivarText[correctTextNo].CrossFadeAlpha(0.01f, .25f, true);
			correctTextNo = correctTextNo == 0 ? 1 : 0;
			multivarText[correctTextNo].CrossFadeAlpha(1f, .25f, true);
		}
	}

	/// <summary>
	/// Hard only: two overlapping texts alternate, and each shows its variant at the same random
	/// index. The answers come from one of the two variant lists, chosen at random, so the correct
	/// index is the same for either.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionMultivarText()
	{
		try
		{

			if (multivarText == null || multivarText.Length != 2 || multivarBackground == null)
			{
				return null;
			}
			Debug.Log("CreateQuestionMultivarText");

			if (CurrentDifficulty < HABranding.DIFFICULTY_HARD)
			{
				multivarBackground.SetActive(false);
				return null;
			}

			multivarBackground.SetActive(true);
			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TextParser.Instance.GetValue("QuestionMultivar");

			List<string>[] varTexts = new List<string>[2];
			for (int i = 0; i < varTexts.Length; ++i)
			{
				string marker = "AnswerMultivar" + (i + 1).ToString();
				varTexts[i] = new List<string>(TextParser.Instance.GetValues(marker));
				Debug.Log(marker + ": " + string.Join("\n", varTexts[i].ToArray()));
			}

			int minCount = Mathf.Min(varTexts[0].Count, varTexts[1].Count);
			// Drawing below the shorter list's count keeps the index valid in both lists.
			qanda.correctAnswerNo = RandomRange("AnswerMultivar", 0, minCount);

			for (int i = 0; i < varTexts.Length; ++i)
			{
				TextParser.Instance.RemoveTTSButton(multivarText[i]);
				multivarText[i].text = varTexts[i][qanda.correctAnswerNo];
			}

			int textToShow = RandomRange("MultivarSetToShow", 0, varTexts.Length);
			qanda.answers = varTexts[textToShow];

			// Mix
			correctTextNo = 0;
			// Text 0 starts visible and text 1 nearly transparent, matching correctTextNo = 0.
			multivarText[correctTextNo + 1].canvasRenderer.SetAlpha(0.01f);    // Right structure
			// A running toggle is stopped first, so that two coroutines never flip the same texts.
			if (crExchangeMultiVarText != null)
			{
				StopCoroutine(crExchangeMultiVarText);
			}
			crExchangeMultiVarText = StartCoroutine(ExchangeMultiVarText());
			qanda.ShuffleAnswers();

			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			// On failure the background is hidden, so a half-built display is not left visible.
			multivarBackground.SetActive(false);
			return null;
		}
	}

	private Coroutine crExchangeMultiVarText = null;
	private Coroutine crSwitchBillboard = null;
	/// <summary>
	/// Alternates the two billboard texts. It waits 5 seconds, cross-fades over 0.5 seconds and
	/// waits 0.5 seconds more, so one cycle lasts 5.5 seconds. It exits at once if either text is
	/// missing.
	/// </summary>
	private IEnumerator SwitchBillboard()
	{
		if (billboardText[0] == null || billboardText[1] == null)
		{
			yield break;
		}

		int activeIdx = 0;
		while (true)
		{
			yield return new WaitForSeconds(5.0f);
			billboardText[activeIdx].CrossFadeAlpha(0.01f, .5f, true);
			activeIdx = activeIdx == 0 ? 1 : 0;
			billboardText[activeIdx].CrossFadeAlpha(1f, .5f, true);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// On medium and hard, fills a billboard with a culture event and a news line and returns three
	/// questions: the work, its person and the news item. On easy the panel is hidden.
	/// </summary>
	public List<QuestionsAndAnswers> CreateQuestionsBillboard()
	{
		GameObject[] gameObject = new GameObject[2];
		gameObject[0] = GameObject.FindGameObjectWithTag("BillboardText1");
		gameObject[1] = GameObject.FindGameObjectWithTag("BillboardText2");

		GameObject gameObjectPanel = GameObject.FindGameObjectWithTag("BillboardPanel");
		if (gameObject[0] == null || gameObject[1] == null || gameObjectPanel == null)
		{
			return null;
		}

		Debug.Log("CreateQuestionsBillboard event");
		if (CurrentDifficulty == HABranding.DIFFICULTY_EASY)
		{
			gameObjectPanel.SetActive(false);
			return null;
		}

		gameObjectPanel.SetActive(true);

		billboardText[0] = gameObject[0].GetComponent<Text>();
		billboardText[1] = gameObject[1].GetComponent<Text>();
		if (billboardText[0] == null || billboardText[1] == null)
		{
			return null;
		}

		string[] themes = new string[] { "Opera", "Operetta", "Musical", "Concert", "Band" };
		// The theme word is built into the marker names, e.g. Threeline_Text1_Opera,
		// OperaQuestionHead and Operas.
		string theme = themes[RandomRange("cultureTheme", 0, themes.Length)];

		string formatTheme = TextParser.Instance.GetValue(ENV_ALL, "Threeline_Text1_" + theme);
		string themeHead = TextParser.Instance.GetValue(ENV_ALL, theme + "QuestionHead");
		string themeTail = TextParser.Instance.GetValue(ENV_ALL, theme + "QuestionTail");

		List<string> cultureTheme = TextParser.Instance.GetValues(ENV_ALL, theme + "s");
		List<string> themePerson = new List<string>(cultureTheme);
		for (int i = 0; i < themePerson.Count; ++i)
		{
			// Each entry holds the name and the person separated by the first newline. The person
			// is the text after it and the name the text before it, so both lists stay
			// index-aligned.
			themePerson[i] = themePerson[i].Substring(themePerson[i].IndexOf('\n') + 1);
		}
		List<string> themeName = new List<string>(cultureTheme);
		for (int i = 0; i < themeName.Count; ++i)
		{
			themeName[i] = themeName[i].Substring(0, themeName[i].IndexOf('\n'));
		}

		List<QuestionsAndAnswers> calcList = new List<QuestionsAndAnswers>();

		QuestionsAndAnswers qanda0 = new QuestionsAndAnswers();
		calcList.Add(qanda0);
		qanda0.question = themeHead;
		qanda0.answers = themeName;
		qanda0.correctAnswerNo = RandomRange("cultureTheme name", 0, themeName.Count);

		Debug.Log("CreateQuestionsBillboard composer");

		QuestionsAndAnswers qanda1 = new QuestionsAndAnswers();
		calcList.Add(qanda1);
		qanda1.question = themeTail;
		qanda1.answers = themePerson;
		// Both questions share the index drawn for the name, because the billboard names one pair.
		qanda1.correctAnswerNo = qanda0.correctAnswerNo;

		TextParser.Instance.RemoveTTSButton(billboardText[0]);
		// The billboard is written before the two lists are shuffled, while the shared index still
		// refers to the matching pair.
		billboardText[0].text = string.Format(formatTheme, qanda0.answers[qanda0.correctAnswerNo], qanda1.answers[qanda1.correctAnswerNo]);

		qanda0.ShuffleAnswers();
		qanda1.ShuffleAnswers();

		// News
		List<string> newsList = new List<string>(TextParser.Instance.GetValues(ENV_ALL, "Threeline_Text2"));
		// News entries come in groups of three. With 9 entries there are 3 groups; group 2 removes
		// the first 6, and then only the first 3 of the rest are kept.
		int n3 = newsList.Count / 3;
		int current = RandomRange("news currentGroup", 0, n3);
		if (current > 0)
		{
			newsList.RemoveRange(0, current * 3);
		}
		newsList.RemoveRange(3, newsList.Count - 3);

		Debug.Log("CreateQuestionsBillboard news");
		QuestionsAndAnswers qanda2 = new QuestionsAndAnswers();
		calcList.Add(qanda2);
		qanda2.question = TextParser.Instance.GetValue(ENV_ALL, "Threeline_Text2_Question");
		qanda2.answers = newsList;
		qanda2.correctAnswerNo = RandomRange("news answer", 0, newsList.Count);
		qanda2.ShuffleAnswers();

		TextParser.Instance.RemoveTTSButton(billboardText[1]);
		// This reads the answer after shuffling, so it relies on correctAnswerNo pointing at the
		// same entry after ShuffleAnswers.
		billboardText[1].text = qanda2.answers[qanda2.correctAnswerNo];

		// The line breaks are removed only after the billboard text is set, so the billboard keeps
		// its layout and the answers read as one line.
		for (int i = 0; i < qanda2.answers.Count; ++i)
		{
			qanda2.answers[i] = qanda2.answers[i].Replace("-\n", "-");
			qanda2.answers[i] = qanda2.answers[i].Replace('\n', ' ');
		}

		// The news text starts nearly transparent so SwitchBillboard fades it in second, and a
		// previous switcher is stopped first.
		billboardText[1].canvasRenderer.SetAlpha(0.01f);    // Right structure
		if (crSwitchBillboard != null)
		{
			StopCoroutine(crSwitchBillboard);
		}
		crSwitchBillboard = StartCoroutine(SwitchBillboard());

		return calcList;
	}

	private Coroutine crBlinkText = null;
	/// <summary>
	/// Blinks the text once per second: it fades in over 0.2 seconds, stays until 0.8 seconds, then
	/// fades out and waits 0.2 seconds.
	/// </summary>
	private IEnumerator BlinkText(Text txt)
	{
		while (true)
		{
			txt.CrossFadeAlpha(1f, .2f, true);
			yield return new WaitForSeconds(0.8f);
			txt.CrossFadeAlpha(0.01f, .2f, true);
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Hard only: the answers are the current texts of all blink texts, and the one at the correct
	/// index blinks. At most one blink coroutine runs, because any previous one is stopped.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionBlinkText()
	{
		try
		{
			if (blinkTexts == null || blinkTexts.Length < 2)
			{
				return null;
			}

			Debug.Log("CreateQuestionBlinkText");
			if (CurrentDifficulty < HABranding.DIFFICULTY_HARD)
			{
				return null;
			}

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionBlink");
			qanda.correctAnswerNo = RandomRange("AnswerBlink", 0, blinkTexts.Length);
			for (int i = 0; i < blinkTexts.Length; ++i)
			{
				qanda.answers.Add(blinkTexts[i].text);
				if (i == qanda.correctAnswerNo)
				{
					if (crBlinkText != null)
					{
						StopCoroutine(crBlinkText);
					}
					crBlinkText = StartCoroutine(BlinkText(blinkTexts[i]));
				}
			}
			qanda.ShuffleAnswers();

			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Hard only: shows only the optional object at the correct answer index. On lower difficulties
	/// all of them are hidden. The answer list must not be longer than optionalGameObjects; objects
	/// beyond the answer count keep their current state.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionOptionalObjects()
	{
		if (optionalGameObjects == null || optionalGameObjects.Length < 2)
		{
			return null;
		}
		Debug.Log("CreateQuestionOptionalObjects");

		if (CurrentDifficulty < HABranding.DIFFICULTY_HARD)
		{
			foreach (var gameObject in optionalGameObjects)
			{
				gameObject.SetActive(false);
			}

			return null;
		}

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.question = TextParser.Instance.GetValue(ENV_ALL, "QuestionOptionalObjects");
		qanda.answers = new List<string>(TextParser.Instance.GetValues("AnswersOptionalObjects"));
		qanda.correctAnswerNo = RandomRange("AnswersOptionalObjects", 0, qanda.answers.Count);

		for (int i = 0; i < qanda.answers.Count; ++i)
		{
			optionalGameObjects[i].SetActive(i == qanda.correctAnswerNo);
		}
		qanda.ShuffleAnswers();

		return qanda;
	}

	/// <summary>
	/// The shared list in EYEWDataSaver, which the question scene reads after this scene ends.
	/// </summary>
	private List<QuestionsAndAnswers> QandAs
	{
		get
		{
			return EYEWDataSaver.instance.questionsAndAnswers;
		}
	}


	/// <summary>
	/// Returns whether a question was added. PrepareQandA uses this to ask the car follow-ups only
	/// after a car question.
	/// </summary>
	private bool AddQandA(QuestionsAndAnswers qanda)
	{
		if (qanda != null)
		{
			QandAs.Add(qanda);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Every draw is passed a name, so EYEWDataSaver can associate each value with its purpose. The
	/// calls here read it as a half-open range, e.g. (0, 2) as a coin flip.
	/// </summary>
	private int RandomRange(string valName, int minVal, int maxVal)
	{
		return EYEWDataSaver.instance.RandomRange(valName, minVal, maxVal);
	}

	/// <summary>
	/// Builds the full question list for this scene in a fixed order. The order matters because
	/// later questions read state that earlier ones set. Each call also configures the scene
	/// objects its question refers to.
	/// </summary>
	public void PrepareQandA()
	{
		if (EYEWDataSaver.instance == null)
		{
			Debug.Log("You can't run scene directly, startup from MainScene!");
			return;
		}

		// Clearing first means a repeated scene only holds its own questions.
		EYEWDataSaver.instance.questionsAndAnswers.Clear();

		// Easy can end with no car. In that case the which-car and flashlight questions are
		// skipped, and they would return null anyway.
		if (AddQandA(CreateQuestionHowManyCars(out int numCars)) && numCars > 0)
		{
			AddQandA(CreateQuestionWhichCar(numCars));
			AddQandA(CreateQuestionCarsFlashlight(numCars));
		}

		// One draw of 0 to 2 sounds is shared by both sound questions, so the order question
		// matches what was actually played.
		int numSounds = RandomRange("numSounds", 0, 3);
		AddQandA(CreateQuestionSound(numSounds));
		AddQandA(CreateQuestionWhichSoundFirst(numSounds));


		AddQandA(CreateQuestionWhichSky());     // only Aufgabe 6
		List<QuestionsAndAnswers> calcList = CreateQuestionWiseSaying();
		if (calcList != null && calcList.Count > 0)
		{
			QandAs.AddRange(calcList);
		}
		AddQandA(CreateQuestionDirection());
		AddQandA(CreateQuestion4Windows());
		AddQandA(CreateQuestionFacilityName());
		AddQandA(CreateQuestionShopTitle());
		AddQandA(CreateQuestionShopWindow());

		AddQandA(CreateQuestionHowManyPeople());
		AddQandA(CreateQuestionMultivarText());


		calcList = CreateQuestionsBillboard();
		if (calcList != null && calcList.Count > 0)
		{
			QandAs.AddRange(calcList);
		}
		AddQandA(CreateQuestionBlinkText());

		AddQandA(CreateQuestionOptionalObjects());

		// The debug counter of questions is hidden during the scene.
		if (numQuestionsText != null)
		{
			numQuestionsText.gameObject.SetActive(false);
		}
	}
}
