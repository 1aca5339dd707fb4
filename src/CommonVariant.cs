/*
 * Holds a variant's source text, given directly or joined from a list, and checks word lists for
 * repeats.
 */
using System.Collections.Generic;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CommonVariant
{
    public string variantText;
    public CommonVariant(string aVariant)
    {
        variantText = aVariant;
    }

    /// <summary>
    /// Each item is followed by "; ", so ["a","b"] gives "a; b; ", while null gives "".
    /// </summary>
    public CommonVariant(List<string> aVariant)
    {
        variantText = "";
        if (aVariant != null)
            foreach (var oneText in aVariant)
                variantText += oneText + "; ";
    }

    /// <summary>
    /// Returns true at the first word the set rejects; a null or empty list gives false.
    /// </summary>
    public bool HasDuplicates(List<string> aList)
    {
        if (aList != null)
        {
            HashSet<string> bookedWords = new HashSet<string>();
            foreach (var aWord in aList)
            {
                if (!bookedWords.Add(aWord))
                    return true;
            }
        }
        return false;
    }
}
