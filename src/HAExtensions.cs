using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HAExtensionMethods
{
    public static class HAExtensions
    {
        /// <summary>
        /// Shuffles list, and applies the same permutation to each further list given (a null
        /// list is skipped), so entries at the same index stay together.
        /// </summary>
        public static void MultiListShuffle<T>(this IList<T> list, params IList[] sameOrderLists)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
                foreach (IList other in sameOrderLists)
                {
                    // An empty list goes along unshuffled (SMEM's card names in image-image mode).
                    if (other == null || other.Count == 0) continue;
                    object o = other[i]; other[i] = other[j]; other[j] = o;
                }
            }
        }
    
        /// <summary>
        /// Every object of type T in the loaded scenes, inactive ones too (the engine's
        /// FindObjectsOfTypeAll also returns assets and prefabs, which are left out).
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : UnityEngine.Component
        {
            return UnityEngine.Resources.FindObjectsOfTypeAll<T>().Where(c => c.gameObject.scene.IsValid()).ToArray();
        }

        /// <summary>
        /// The marker names an object's name may stand for, the best first: the name itself, and
        /// with shortForms also the name without a "(Clone)" and without a trailing " Text",
        /// " Label" or " TMP".
        /// </summary>
        public static IEnumerable<string> GetTextMarkerVariants(string name, bool shortForms)
        {
            List<string> variants = new List<string> { name };
            if (!shortForms)
            {
                return variants;
            }
            string shortName = name.Replace("(Clone)", "").Trim();
            variants.Add(shortName);
            foreach (string suffix in new[] { " Text", " Label", " TMP" })
            {
                if (shortName.EndsWith(suffix))
                {
                    variants.Add(shortName.Substring(0, shortName.Length - suffix.Length));
                }
            }
            return variants.Distinct();
        }

        /// <summary>
        /// The mouse position in the screen units of the RectTransform Global* values (the root
        /// canvas's bottom-left corner is 0,0).
        /// </summary>
        public static UnityEngine.Vector2 LocalMousePos(this UnityEngine.Canvas canvas)
        {
            return UnityEngine.Input.mousePosition;
        }

        /// <summary>The string with the character at index replaced by c.</summary>
        public static string ReplaceAt(this string s, int index, char c)
        {
            return s.Substring(0, index) + c + s.Substring(index + 1);
        }

        public static UnityEngine.Color SetAlpha(this UnityEngine.Color c, float alpha)
        {
            return ColorCalc.SetAlpha(c, alpha);
        }

        /// <summary>
        /// The first object named name among the object's descendants, depth first (inactive ones
        /// only when onlyActive is false), else what transform.Find gives; withSelf also checks the
        /// object itself first.
        /// </summary>
        public static UnityEngine.GameObject FindAnObject(this UnityEngine.GameObject go, string name, bool onlyActive = false, bool withSelf = false)
        {
            UnityEngine.GameObject found = FindInTree(go, name, onlyActive, withSelf);
            if (found != null)
                return found;
            UnityEngine.Transform t = go.transform.Find(name);
            return t == null ? null : t.gameObject;
        }

        // The whole tree is searched before the direct lookup, so an object deeper down is found.
        static UnityEngine.GameObject FindInTree(UnityEngine.GameObject go, string name, bool onlyActive, bool withSelf)
        {
            if (withSelf && go.name == name)
                return go;
            foreach (UnityEngine.Transform child in go.transform)
            {
                if (onlyActive && !child.gameObject.activeSelf)
                    continue;
                UnityEngine.GameObject found = FindInTree(child.gameObject, name, onlyActive, true);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static UnityEngine.Vector2 GetCenterScreenCoors(this UnityEngine.GameObject go)
        {
            return HA_UI_Helpers.GetCenterScreenCoors(go);
        }

        public static AutoContinueButton AddAutoContinueToButton(this UnityEngine.GameObject toBtn, bool fillRadial, bool withStopBtn = true, int stopBtnSize = 50, bool stopBtnAtLeftBorder = true)
        {
            return HA_UI_Helpers.AddAutoContinueToButton(toBtn, fillRadial, withStopBtn, stopBtnSize, stopBtnAtLeftBorder);
        }

        /// <summary>
        /// The number written in words in the language lang (a culture name as "de" or "en-US"),
        /// with a capital first letter when capitalize.
        /// </summary>
        public static string NumberToWords(this int number, string lang, bool capitalize)
        {
            string words = Humanizer.NumberToWordsExtension.ToWords(number, new System.Globalization.CultureInfo(lang));
            return capitalize && words.Length > 0 ? char.ToUpper(words[0]) + words.Substring(1) : words;
        }

        public static bool IsInBounds<T>(this T[] array, int index)
        {
            return array != null && index >= 0 && index < array.Length;
        }
    
        /// <summary>
        /// Fades the group's alpha to the given value over duration seconds; a coroutine to yield on.
        /// </summary>
        public static IEnumerator CRCrossFadeAlpha(this UnityEngine.CanvasGroup group, float alpha, float duration, bool ignoreTimeScale = false)
        {
            float from = group.alpha;
            float passed = 0f;
            while (passed < duration && group != null)
            {
                passed += ignoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
                group.alpha = UnityEngine.Mathf.Lerp(from, alpha, passed / duration);
                yield return null;
            }
            if (group != null)
            {
                group.alpha = alpha;
            }
        }

        /// <summary>
        /// Fades the group's alpha to the given value over duration seconds, started on host after
        /// delay seconds.
        /// </summary>
        public static void CrossFadeAlpha(this UnityEngine.CanvasGroup group, float alpha, float duration, bool ignoreTimeScale, UnityEngine.MonoBehaviour host, float delay = 0f)
        {
            host.StartCoroutine(CRCrossFadeAlphaAfter(group, alpha, duration, ignoreTimeScale, delay));
        }

        private static IEnumerator CRCrossFadeAlphaAfter(UnityEngine.CanvasGroup group, float alpha, float duration, bool ignoreTimeScale, float delay)
        {
            if (delay > 0f)
            {
                yield return new UnityEngine.WaitForSeconds(delay);
            }
            yield return group.CRCrossFadeAlpha(alpha, duration, ignoreTimeScale);
        }
}
}
