/*
 * Shows a preview panel where the logged-in user's clinic logo sits on a paper-shaped image,
 * scaled by a slider. Opening the panel fades it in, fetches the logo by the user's stored ID and
 * fills a four-line address block from localized text and the address input fields. Picking a jpg
 * or png file in a native file dialog uploads it, stores the returned ID and file name on the
 * user, and shows the local file as the new sprite. lastDrawnLogo and lastDrawnLogoTex form a
 * one-entry download cache keyed by logo ID. paperPanelSize serves as a dirty flag: the open,
 * slider, download and upload paths reset it to zero so that Update recomputes paper and logo
 * geometry on the next frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using File = System.IO.File;
using SFB;
using HAExtensionMethods;

public class LoadLogoScript : MonoBehaviour
{
	[SerializeField] GameObject canvas;
	[SerializeField] CanvasGroup loadLogoPanel;
	[SerializeField] RectTransform logoLeftSide;
	[SerializeField] RectTransform logoPaperImage;
	[SerializeField] Image logoImage;
	[SerializeField] Slider logoSizeSlider;

	[SerializeField] InputField facilityInputField;
	[SerializeField] InputField therapistNameInputField;
	[SerializeField] InputField therapistStreetInputField;
	[SerializeField] InputField therapistZipInputField;
	[SerializeField] InputField therapistCityInputField;

	[SerializeField] Text logoAddressField;
	[SerializeField] Text logoImageIdText;

	/// <summary>
	/// Set when the panel opens; OnLogoSizeSliderChanged writes to it, so the panel must have been
	/// opened first.
	/// </summary>
	HA_User logoUser;
	string lastDrawnLogo;
	Texture2D lastDrawnLogoTex;

	/// <summary>
	/// Paper sizes in millimetres: A4 for metric regions, US Letter otherwise, chosen in Update.
	/// </summary>
	const float A4Width = 210f;
	const float A4Height = 297f;
	const float LetterWidth = 215.9f;
	const float LetterHeight = 279.4f;

	const float paperMarginTop = 25;//value used in PDF output
	/// <summary>
	/// Margins are in millimetres, like the paper sizes, and Update converts them to canvas pixels.
	/// </summary>
	const float paperMarginLeft = 25f;
	const float paperMarginRight = 25f;

	public void OnLogoButtonClicked()
	{
		// Alpha is zeroed before activation so the panel stays invisible until the fade coroutine
		// runs.
		loadLogoPanel.alpha = 0;
		loadLogoPanel.gameObject.SetActive(true);

		logoUser = UserDataSaver.instance.loggedinUser;
		
		// Only starts the download; the sprite arrives later through the callback, after the lines
		// below have run.
		SetLogoSprite();
		
		logoSizeSlider.value = logoUser.TherapistLogoWidthPercent;

		// Filled only while empty; the download callback later overwrites it with the display
		// name.
		if(string.IsNullOrEmpty(logoImageIdText.text))
		{
			logoImageIdText.text = logoUser.TherapistLogoImageID;
		}
		logoImageIdText.gameObject.SetActive(Debug.isDebugBuild);  //only for debugging

		logoSizeSlider.value = logoUser.TherapistLogoWidthPercent;

		StartCoroutine(OpenLoadLogoPanel(true));

		logoAddressField.text = ReassignAddressField();
	}

	public void OnLogoFinishedButtonClicked()
	{
		StartCoroutine(OpenLoadLogoPanel(false));
	}

	/// <summary>
	/// Fades over 0.4 s of unscaled time; closing deactivates the panel only after 0.7 s.
	/// </summary>
	IEnumerator OpenLoadLogoPanel(bool open)
	{
		float openDuration = 0.4f;
		if(open)
		{
			yield return new WaitForSecondsRealtime(0.01f);//waS for correct paperPanelSize computation as it has used offside position
			paperPanelSize = Vector2.zero;//force resize recalculation
			loadLogoPanel.CrossFadeAlpha(1f, openDuration, true, this, 0f);
			
			yield return new WaitForSecondsRealtime(openDuration);
		}
		else
		{
			loadLogoPanel.CrossFadeAlpha(0f, openDuration, true, this, 1f);
			yield return new WaitForSecondsRealtime(openDuration + 0.3f);
			loadLogoPanel.gameObject.SetActive(false);
		}
	}

	public void OnLogoSizeSliderChanged(float value)
	{
		// Rounded to a whole percent before storing, e.g. 42.6 becomes 43; Update still reads the
		// unrounded slider value.
		logoUser.TherapistLogoWidthPercent = Mathf.RoundToInt(value);
		paperPanelSize = Vector2.zero;//force recalculation
	}

	/// <summary>
	/// Each template line is replaced by its input field when that field is non-empty. The fourth
	/// line needs both zip and city, joined by a space, e.g. "12345" and "Town" give "12345 Town".
	/// If the localized text does not split into exactly four lines, a fixed placeholder is used
	/// and the fields are ignored.
	/// </summary>
	string ReassignAddressField()
	{
		string s = TextParser.Instance.GetValue("Logo Address Field");

		string[] sArray = s.Split('\n');

		if (sArray.Length != 4)
		{
			s = "Office\nName\nStreet\nCity";
		}
		else
		{
			if (!string.IsNullOrEmpty(facilityInputField.text))
			{
				sArray[0] = facilityInputField.text;
			}
			if (!string.IsNullOrEmpty(therapistNameInputField.text))
			{
				sArray[1] = therapistNameInputField.text;
			}
			if (!string.IsNullOrEmpty(therapistStreetInputField.text))
			{
				sArray[2] = therapistStreetInputField.text;
			}
			
			if(!string.IsNullOrEmpty(therapistZipInputField.text) && !string.IsNullOrEmpty(therapistCityInputField.text))
			{
				sArray[3] = therapistZipInputField.text + " " + therapistCityInputField.text;
			}

			s = sArray[0] + "\n" + sArray[1] + "\n" + sArray[2] + "\n" + sArray[3];
		}

		return s;
	}

	void SetLogoSprite()
	{
		// lastDrawnLogo is passed as the skip criterion, so if the user's logo ID equals the last
		// one drawn, no callback runs and the current sprite stays.
		StartCoroutine(DownloadLogoFromWebserver(logoUser, lastDrawnLogo, (Texture2D texture, string logoId) => {
			Sprite sp = LoadNewSprite(texture);
			logoImageIdText.text = logoUser.TherapistLogoImageDisplayName;

			if (sp != null)
			{
				logoImage.sprite = sp;
				logoImage.color = Color.white;
			}
			else
			{
				// Without a sprite the previous image stays, tinted with the brand's main color.
				logoImage.color = HABranding.mainColor;
			}
			
			paperPanelSize = Vector2.zero;
		}));
	}

	/// <summary>
	/// A blocking loading panel stays up until the upload callback returns the new logo ID; the
	/// preview is then loaded from the local file instead of being downloaded.
	/// </summary>
	void UploadLogoToWebserver(string fullFilePath, HA_User userWithLogo)
	{
		SceneFader.instance.ShowLoadingPanel(0);	//open static blocking panel
		StartCoroutine(ObdaRo.General.UploadClinicLogo(fullFilePath, (string logoID) =>
		{
			SceneFader.instance.HideLoadingPanel();//close static blocking panel
			userWithLogo.TherapistLogoImageID = logoID;

			if (fullFilePath.Contains("file://"))
			{
				fullFilePath = fullFilePath.Remove(0, "file://".Length);
			}
			var filename = System.IO.Path.GetFileName(fullFilePath);

			Sprite sp = LoadNewSprite(LoadTexture(fullFilePath));
			if (sp != null)
			{
				logoImage.sprite = sp;
				logoImage.color = Color.white;
			}

			userWithLogo.TherapistLogoImageDisplayName = filename;
			logoImageIdText.text = filename;
			paperPanelSize = Vector2.zero; //force recalculation
		}));
	}

	/// <summary>
	/// Returns without calling back, after hiding the loading panel, when the user or callback is
	/// null or when the ID is empty or equals downloadSkipCriteria. It downloads only when the ID
	/// differs from lastDrawnLogo and otherwise reuses lastDrawnLogoTex. On a download error it
	/// logs the error and never calls back.
	/// </summary>
	IEnumerator DownloadLogoFromWebserver(HA_User userWithLogo, string downloadSkipCriteria, System.Action<Texture2D, string> callback)
	{
		if(userWithLogo == null || callback == null)
		{
			SceneFader.instance.HideLoadingPanel();//close static blocking panel
			yield break;
		}

		string logoId = userWithLogo.TherapistLogoImageID;
		if(string.IsNullOrEmpty(logoId) || logoId == downloadSkipCriteria)
		{
			SceneFader.instance.HideLoadingPanel();//close static blocking panel
			yield break;
		}

		SceneFader.instance.ShowLoadingPanel(0);  //open static blocking panel

		if (lastDrawnLogo != logoId)//caching the download to be independent of caller caching. calls with the same logo in a row dont lead to redownloads.
		{
			lastDrawnLogo = logoId;
			WWW www = new WWW(ObdaRo.General.TherapistLogoImageBaseURL + logoId);
			yield return www;
			SceneFader.instance.HideLoadingPanel();//close static blocking panel

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError($"error: while downloading clinic logo {logoId}:{www.error}");
				yield break;
			}

			lastDrawnLogoTex = www.texture;
		}
		else
		{
			// Cached path: waits one frame, then hands over the stored texture.
			yield return null;
		}

		callback(lastDrawnLogoTex, logoId);
	}

	public void OnLoadLogoButtonClicked()
	{
        // Single-file dialog limited to jpg, jpeg and png; only the first path is used, and
        // nothing happens if no path comes back.
        var extensions = new[] {
     new ExtensionFilter("images", "jpg", "jpeg", "png" ),
 };

        var paths = StandaloneFileBrowser.OpenFilePanel("Open Logo File", "", extensions, false);
        if (paths != null && paths.Length > 0)
        {
            UploadLogoToWebserver(paths[0], UserDataSaver.instance.loggedinUser);
        }
    }



    /// <summary>
    /// Sprite covers the whole texture with its pivot at the bottom-left; a null texture gives
    /// null, which callers use to keep the previous sprite.
    /// </summary>
    Sprite LoadNewSprite(Texture2D SpriteTexture, float pixelsPerUnit = 100.0f)
	{
        Sprite NewSprite = null;
        if (SpriteTexture != null)
        {
            NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), pixelsPerUnit);
        }

        return NewSprite;
    }

	Texture2D LoadTexture(string filePath)
	{
		// Load a PNG or JPG file from disk to a Texture2D
		// Returns null if load fails
		if (File.Exists(filePath))
		{


            try
            {
				byte[] fileData = File.ReadAllBytes(filePath);
				Texture2D tex2D = new Texture2D(2, 2);
				if (tex2D.LoadImage(fileData))        // Load the imagedata into the texture (size is set automatically)
				{
					return tex2D;                    
				}
            }
            catch (System.Exception ex)
            {
				// Read or decode exceptions are logged and return null, the same as a missing
				// file.
				Debug.LogError($"{ex.Message}; exception loading texture file: {filePath}");
				return null;
			}
        }
		else
        {
			Debug.LogError($"missing texture file: {filePath}");
		}
		// Also reached when LoadImage rejects the bytes.
		return null;                         
	}


	/// <summary>
	/// Setting this to zero forces Update to recompute on the next frame, unless the panel itself
	/// measures zero.
	/// </summary>
	Vector2 paperPanelSize = Vector2.zero;

	void Update()
	{
		Vector2 size = logoLeftSide.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);//size in unity canvas pixels
		if (paperPanelSize != size)
		{
			paperPanelSize = size;

			bool metric = RegionInfo.CurrentRegion.IsMetric;
			// E.g. an 800x600 panel in a metric region: aspect 210/297 ≈ 0.707, the panel is wider
			// than that, so the paper is height-bound at about 424x600.
			float paperAspect = metric ? A4Width / A4Height : LetterWidth / LetterHeight;

			//size of the paper stays in the outer paper dimensions that will fit into the logoLeftSide panel
			Vector2 paperSize = paperPanelSize.x / paperPanelSize.y > paperAspect ? new Vector2(paperPanelSize.y * paperAspect, paperPanelSize.y) : new Vector2(paperPanelSize.x, paperPanelSize.x / paperAspect);

			logoPaperImage.CenterAndSetSize(paperSize);

			// Millimetres are scaled by paper pixel width over paper width in mm. The top margin
			// also uses the width ratio, since the paper keeps the real aspect. At 424 px, 25 mm
			// becomes about 50.5 px.
			float leftSpace = metric ? paperSize.x * paperMarginLeft / A4Width : paperSize.x * paperMarginLeft / LetterWidth;
			float rightSpace = metric ? paperSize.x * paperMarginRight / A4Width : paperSize.x * paperMarginRight / LetterWidth;
			float topSpace = metric ? paperSize.x * paperMarginTop / A4Width : paperSize.x * paperMarginTop / LetterWidth;

			//image size within the margins, slider percentage of space between those margins
			float imageWidth = (paperSize.x - leftSpace - rightSpace) * logoSizeSlider.value / 100;
			// Height follows the texture's aspect, e.g. at slider 50 the width is (424 - 101) / 2
			// ≈ 162 px, and a 400x200 texture gets about 81 px.
			float imageHeight = imageWidth * logoImage.sprite.texture.height / logoImage.sprite.texture.width;
			
			RectTransform rt = logoImage.gameObject.GetComponent<RectTransform>();

			rt.SetSize(new Vector2(imageWidth, imageHeight), CoordinateSystem.IgnoreAnchorsAndPivot, false);
			// x is the left margin minus half the paper width and y is half the paper height minus
			// the top margin, ≈ (-162, 249.5) in the example above.
			rt.localPosition = new Vector3(leftSpace - paperSize.x / 2, paperSize.y / 2 - topSpace);
		}
	}
}
