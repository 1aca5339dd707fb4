using System.Collections;
using System.Collections.Generic;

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
                    if (other == null) continue;
                    object o = other[i]; other[i] = other[j]; other[j] = o;
                }
            }
        }
    }
}
