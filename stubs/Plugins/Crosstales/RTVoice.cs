// Stands in for Crosstales RT-Voice (a store asset for text-to-speech): it speaks nothing, knows only the voices added to Speaker.Voices (none unless asked), and reports each speech as started and, a frame later, ended.
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model;
using UnityEngine;

namespace Crosstales.RTVoice.Model
{
    public class Voice
    {
        public string Name;
        public string Culture;

        public Voice(string name, string culture)
        {
            Name = name;
            Culture = culture;
        }
    }

    public class Wrapper
    {
        public string Text;
        public Voice Voice;

        public Wrapper(string text, Voice voice)
        {
            Text = text;
            Voice = voice;
        }
    }
}

namespace Crosstales.RTVoice
{
    public delegate void SpeakStart(Wrapper wrapper);
    public delegate void SpeakComplete(Wrapper wrapper);

    public class Speaker : MonoBehaviour
    {
        static Speaker instance;

        /// <summary>The voices the system knows: none, unless the Player or a test adds one.</summary>
        public static List<Voice> Voices { get; } = new List<Voice>();

        public static event SpeakStart OnSpeakStart;
        public static event SpeakComplete OnSpeakComplete;

        public static bool isTTSAvailable => true;

        /// <summary>The voices for a culture such as "de-DE"; fuzzy matches the language alone ("de").</summary>
        public static List<Voice> VoicesForCulture(string culture, bool isFuzzy)
        {
            string language = culture.Split('-')[0];
            return Voices.FindAll(v => v.Culture == culture || (isFuzzy && v.Culture.Split('-')[0] == language));
        }

        public static string Speak(string text, AudioSource source, Voice voice, bool speakImmediately, float rate, float pitch, float volume, string outputFile, bool forceSSML)
        {
            if (instance == null)
            {
                instance = new GameObject("RTVoice").AddComponent<Speaker>();
                DontDestroyOnLoad(instance.gameObject);
            }
            var wrapper = new Wrapper(text, voice);
            OnSpeakStart?.Invoke(wrapper);
            instance.StartCoroutine(instance.Complete(wrapper));
            return wrapper.GetHashCode().ToString();
        }

        /// <summary>Stops every speech: none of them reports its end.</summary>
        public static void Silence()
        {
            if (instance != null)
                instance.StopAllCoroutines();
        }

        IEnumerator Complete(Wrapper wrapper)
        {
            yield return null;
            OnSpeakComplete?.Invoke(wrapper);
        }
    }
}
