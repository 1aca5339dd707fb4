/*
 * Cleans a word list file and merges a second one into it through UI buttons. Load reads the file
 * named in the first input field, filters it into workList and removes duplicates. Add filters a
 * second file the same way and appends only new words. Save sorts workList and overwrites the
 * first file. Load must run first, because Add and Save use workList without creating it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Linq;
using System.IO;

public class VISCAddWordsToListScript : MonoBehaviour
{
    [SerializeField]
    TMP_InputField allInputField = null;
    [SerializeField]
    TMP_InputField addInputField = null;

    [SerializeField]
    TextMeshProUGUI protocoll = null;

    List<string> workList;

    public void OnLoadButtonClicked()
    {
        protocoll.text = "OnLoadButtonClicked\n";
        string s = ReadStringfromFile(allInputField.text);
        // A path containing "de-DE" turns on the umlaut conversion in RemoveUnwanted.
        bool deutsch = allInputField.text.IndexOf("de-DE") > -1;


        workList = RemoveUnwanted(s, deutsch);
        protocoll.text += string.Format("orig file has {0} entries\n", workList.Count);
        // Distinct keeps the first occurrence of each word, so the two logged counts differ by the
        // duplicates dropped.
        workList = workList.Distinct().ToList();
        protocoll.text += string.Format("cleaned file has {0} entries\n", workList.Count);


    }
    public void OnSaveButtonClicked()
    {
        protocoll.text += "OnSaveButtonClicked\n";
        workList.Sort();
        string s = string.Join("\n", workList);
        WriteStringToFile(allInputField.text, s);
    }
    List<string> RemoveUnwanted( string t, bool deutsch)
    {
        // Line breaks are unified to "\n" for the split, but any entry still holding a space is
        // dropped later anyway.
        t = t.Replace("\r\n", "\n");
        t = t.Replace('\r', '\n');
        t = t.Replace('\t', ' ');
        t = t.Replace("    ", " ");
        t = t.Replace("   ", " ");
        t = t.Replace("  ", " ");
        if (deutsch)
        {
            // These replacements are case-sensitive and run before lowercasing, so only lowercase
            // "ae", "oe" and "ue" become umlauts.
            t = t.Replace("ae", "ä");
            t = t.Replace("oe", "ö");
            t = t.Replace("ue", "ü");
            //Fehlersuche:
            t = t.Replace("aü", "aue");
            t = t.Replace("eü", "eue");
            t = t.Replace("iü", "iue");
            t = t.Replace("oü", "oue");
            t = t.Replace("uü", "uue");
            t = t.Replace("qü", "que");
            t = t.Replace("zü", "zue");
            t = t.Replace("zueg", "züg");
            t = t.Replace("zuen", "zün");
            t = t.Replace("zuec", "züc");
            t = t.Replace("zuer", "zür");
        }

        List<string> l = new List<string>(t.Split('\n'));
        l = RemoveStringsWith(l, " ");
        l = RemoveStringsWith(l, ".");
        l = RemoveStringsWith(l, ",");
        l = RemoveStringsWith(l, ";");
        l = RemoveStringsWith(l, "-");
        l = RemoveStringsWith(l, "_");
        l = RemoveStringsWith(l, "'");
        l = RemoveStringsWith(l, "#");
        l = RemoveStringsWith(l, "*");
        l = RemoveStringsWith(l, "/");
        l = RemoveStringsWith(l, "+");
        return l;
    }
    /// <summary>
    /// Trims and lowercases each entry in place, then removes entries whose length is not 4 to 7 or
    /// exactly 9, or that contain removeContent. For example, "Tisch" stays as "tisch", while
    /// "Haus." and the eight-letter "Baumhaus" go.
    /// </summary>
    List<string> RemoveStringsWith(List<string> l, string removeContent)
    {

        for (int i = 0; i < l.Count; i++)
        {
            l[i] = l[i].Trim().ToLower();
            int iLen = l[i].Length;
            if ((iLen >= 4 && iLen <= 7 || iLen == 9) && l[i].IndexOf(removeContent) <= -1)
                continue;
            l.RemoveAt(i);
            // Steps back so the entry that moved into slot i is still checked.
            i--;
        }
        return l;
    }

    public void OnAddButtonClicked()
    {
        protocoll.text += "OnAddButtonClicked";
        string s = ReadStringfromFile(addInputField.text);
        bool deutsch = addInputField.text.IndexOf("de-DE") > -1;

        List<string> l = RemoveUnwanted(s, deutsch);
        protocoll.text += string.Format("add file has {0} entries\n", l.Count);

        int oldCount = workList.Count;
        workList.AddRange(l);
        // Dedupes the merged list, so the logged difference counts only words that were not
        // already present.
        workList = workList.Distinct().ToList();

        protocoll.text += string.Format("{0} entries added\n", workList.Count - oldCount);
    }

    private void WriteStringToFile(string path, string s)
    {
        StreamWriter writer = new StreamWriter(path, false);
        writer.WriteLine(s);
        writer.Close();
    }
    private string ReadStringfromFile(string path)
    {
        StreamReader reader = new StreamReader(path);
        string s = reader.ReadToEnd();
        reader.Close();
        return s;
    }


}
