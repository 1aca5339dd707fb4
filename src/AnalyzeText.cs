/*
 * Builds word lists from image caption text for two language suffixes, then looks up how each word
 * splits into syllables on the web. Start reads each caption file from the persistent data folder
 * and cleans it with EraseDoublettesAndEmpty. It then sorts the words into buckets by length 4 to
 * 7, saves each bucket, and keeps the cleaned lists in allWordLists in the same order as
 * languageAdd. Those lists go to the BuildSyllables coroutine, which requests one page per word,
 * cuts the hyphenated form out of the response, groups the results by syllable count and saves
 * them. The Text t serves both stages as a running status display.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class AnalyzeText : MonoBehaviour
{
    /// <summary>
    /// Status display: Start overwrites it with the word count, later steps append to it, and
    /// BuildSyllables replaces it with a progress line every 50 words.
    /// </summary>
    [SerializeField] Text t;

    /// <summary>
    /// File-name suffixes. Index 0 and 1 also select the matching entries of URL, searchforStart
    /// and searchforEnd in BuildSyllables, so all these arrays must stay in the same order.
    /// </summary>
    string[] languageAdd = new string[] {"Us" , "De" };

    void Start()
    {
        // Filled in language order, so allWordLists[n] belongs to languageAdd[n]; BuildSyllables
        // relies on that pairing.
        List<List<string>> allWordLists = new List<List<string>>();
        for (int language = 0; language < 2; language++)
        {
            string line = ReadTextFromFile("AllImageCaptions" + languageAdd[language] + ".txt");
            // The file is one ';'-separated string. A trailing ';', as written by
            // SaveListToTextFile, yields an empty last entry, which the next call removes.
            List<string> all = new List<string>(line.Split(';'));
            EraseDoublettesAndEmpty(all);
            allWordLists.Add(all);

            t.text = all.Count.ToString() + " Words found\n";

            List<string> l4 = new List<string>();
            List<string> l5 = new List<string>();
            List<string> l6 = new List<string>();
            List<string> l7 = new List<string>();
            // Words shorter than 4 or longer than 7 characters fall through every branch and are
            // left out of these files, but they stay in allWordLists for the syllable lookup.
            for (int i = 0; i < all.Count; i++)
            {
                line = all[i];
                if (line.Length == 4)
                {
                    if (l4.IndexOf(line) == -1)
                    {
                        l4.Add(line);
                    }
                }
                else if (line.Length == 5)
                {
                    if (l5.IndexOf(line) == -1)
                    {
                        l5.Add(line);
                    }
                }
                else if (line.Length == 6)
                {
                    if (l6.IndexOf(line) == -1)
                    {
                        l6.Add(line);
                    }
                }
                else if (line.Length == 7)
                {
                    if (l7.IndexOf(line) == -1)
                    {
                        l7.Add(line);
                    }
                }
            }

            t.text += string.Format("{0} word with 5 letters, {1} words with 6 letters, {2} words with 7 letters\n", l5.Count, l6.Count, l7.Count);

            // Each bucket is sorted before saving. SaveListToTextFile skips empty buckets, so no
            // file is written for a length with no words.
            l4.Sort();
            l5.Sort();
            l6.Sort();
            l7.Sort();
            
            SaveListToTextFile(l4, "wordsWith4Letters" + languageAdd[language] + ".txt");
            SaveListToTextFile(l5, "wordsWith5Letters" + languageAdd[language] + ".txt");
            SaveListToTextFile(l6, "wordsWith6Letters" + languageAdd[language] + ".txt");

            SaveListToTextFile(l7, "wordsWith7Letters" + languageAdd[language] + ".txt");
        }
        // Started only after both languages are saved, so the length files exist even if the web
        // lookups stop or fail part way.
        StartCoroutine(BuildSyllables(allWordLists));
    }

    /// <summary>
    /// Cleans the list in place. It trims each entry, drops empty entries and any entry containing
    /// a space, and removes later entries that match an earlier one case-insensitively, so the
    /// first spelling wins. Example: ["Tree ", "", "tree", "red car", "Ant"] becomes ["Ant",
    /// "Tree"] after the final sort.
    /// </summary>
    private void EraseDoublettesAndEmpty(List<string> list)
    {
        // i advances only when the entry at i is kept, because RemoveAt shifts the next entry into
        // slot i.
        for (int i = 0; i < list.Count;)
        {
            list[i] = list[i].Trim();
            if (string.IsNullOrEmpty(list[i]) || list[i].IndexOf(' ') > -1)
            {
                list.RemoveAt(i);
            }
            else
            {
                for (int h = i + 1; h < list.Count;)
                {
                    // Later entries are trimmed only for this comparison; each is trimmed in the
                    // list itself when the outer loop reaches it.
                    if (list[i].ToLower() == list[h].Trim().ToLower())
                    {
                        list.RemoveAt(h);
                    }
                    else
                    {
                        h++;
                    }
                }
                i++;
            }
        }
        list.Sort();
    }

    /// <summary>
    /// Returns the whole file from the persistent data folder as one string, or null when no file
    /// exists at that path.
    /// </summary>
    string ReadTextFromFile(string fileName)
    {
        string theText = null;
        string thePath = Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("ReadTextFromFile: " + thePath);
        if (File.Exists(thePath))
        {
            StreamReader theReader = File.OpenText(thePath);
            if (theReader != null)
            {
                theText = theReader.ReadToEnd();
                theReader.Close();
            }
            else
            {
                throw new System.Exception("can't open text: " + thePath);
            }
        }
        return theText;
    }

    /// <summary>
    /// Writes the entries to the persistent data folder, each followed by ';', so ["ab", "cd"]
    /// becomes "ab;cd;". File.CreateText replaces any existing file of that name.
    /// </summary>
    void SaveListToTextFile(List<string> list, string fileName) {
        // A null or empty list writes nothing and leaves any earlier file of the same name
        // untouched.
        if (list == null || list.Count == 0) return;

        string text = "";
        foreach (string line in list) { text += line + ";"; }

        string thePath = Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("SaveListToTextFile: " + thePath);
        StreamWriter theWriter = File.CreateText(thePath);
        theWriter.Write(text);
        theWriter.Close();
    }

    /// <summary>
    /// Coroutine that looks up every cleaned word of each language and saves the extracted
    /// hyphenated forms. All results go to syllbaleWords, and words with 2 to 5 parts also go to
    /// the list for that count. One-part results and results with more than 5 parts are kept only
    /// in the full list.
    /// </summary>
    System.Collections.IEnumerator BuildSyllables(List<List<string>> allWordLists)
    {
        // syllbles on the url https://www.howmanysyllables.com/words/Abacus"
        // and into syllables: &nbsp; 
        string[] URL = new string[] { "https://www.howmanysyllables.com/words/{0}", "https://www.silbentrennung24.de/?term={0}" };
        // Text found just before and just after the hyphenated word on each language's page,
        // indexed like URL and languageAdd.
        string[] searchforStart = new string[] {"into syllables: &nbsp; <span class=\"Answer_Red\">", "Das Ergebnis der Silbentrennung\">" };
        string[] searchforEnd = new string[] { "</span>", "</div>" };

        for (int language = 0; language < 2; language++)
        {
            List<string> syllbaleWords = new List<string>(), syllbale2Words = new List<string>();
            List<string> syllbale3Words = new List<string>(), syllbale4Words = new List<string>(), syllbale5Words = new List<string>();

            List<string> allLanguageWords = allWordLists[language];

            for (int wordNo = 0; wordNo < allLanguageWords.Count; wordNo++ )
            {
                string theWord = allLanguageWords[wordNo];
                string theUrl = string.Format(URL[language], theWord);

                // The using block disposes of the request once the word is handled, including when
                // continue skips to the next word.
                using (UnityEngine.Networking.UnityWebRequest theRequest = new UnityEngine.Networking.UnityWebRequest(theUrl, UnityEngine.Networking.UnityWebRequest.kHttpVerbGET))
                {
                    theRequest.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();

                    // Suspends the coroutine until the response arrives, so requests run one after
                    // another.
                    yield return theRequest.SendWebRequest();

                    // A failed request only logs the response code, and the word is left out of
                    // every list.
                    if (theRequest.isNetworkError || theRequest.isHttpError)
                    {
                        Debug.Log("Error requesting data from webserver, reponsecode: " + theRequest.responseCode);
                        continue;
                    }
                    else
                    {
                        string html = theRequest.downloadHandler.text;

                        if (!string.IsNullOrEmpty(html))
                        {
                            int start = html.IndexOf(searchforStart[language]);
                            if (start == -1)
                            {
                                Debug.Log("html doesn't contains syllables");
                            }
                            else
                            {
                                // Drops everything up to the end of the start marker, so the end
                                // marker is searched only after it and its first match ends the
                                // word.
                                html = html.Remove(0, start + searchforStart[language].Length);

                                int end = html.IndexOf(searchforEnd[language]);
                                if (end < 1)
                                {
                                    Debug.Log("syllables end not found");
                                }
                                else
                                {
                                    html = html.Substring(0, end);

                                    // On the second language's page, syllables are separated by
                                    // highlight spans. Each span is replaced by '-', so "Haus" +
                                    // span + "tür" becomes "Haus-tür".
                                    if (language == 1)
                                    {
                                        string hilight = "<span\nclass=\"hilight\">&bull;</span>";
                                        int hilightIdx = html.IndexOf(hilight);
                                        while(hilightIdx > -1)
                                        {
                                            html = html.Remove(hilightIdx, hilight.Length);
                                            html = html.Insert(hilightIdx, "-");
                                            hilightIdx = html.IndexOf(hilight);
                                        }
                                        // The first character of the extracted text is replaced
                                        // with the first character of the requested word.
                                        html = html.Remove(0, 1);
                                        html = html.Insert(0, theWord[0].ToString());
                                    }

                                    t.text += html + ";";

                                    syllbaleWords.Add(html);
                                    // The number of '-'-separated parts is the syllable count:
                                    // "ba-na-na" splits into 3 parts and goes into syllbale3Words.
                                    string[] syllbl = html.Split('-');
                                    if (syllbl.Length == 2)
                                    {
                                        syllbale2Words.Add(html);
                                    }
                                    else if (syllbl.Length == 3)
                                    {
                                        syllbale3Words.Add(html);
                                    }
                                    else if (syllbl.Length == 4)
                                    {
                                        syllbale4Words.Add(html);
                                    }
                                    else if (syllbl.Length == 5)
                                    {
                                        syllbale5Words.Add(html);
                                    }
                                }
                            }
                        }
                    }
                }
                // Every 50th word replaces the status text with a progress line, which also clears
                // the results appended so far. wordNo 0 is excluded.
                if (wordNo > 0 && wordNo % 50 == 0)
                {
                    t.text = string.Format("word {0} of {1} requested\n", wordNo, allLanguageWords.Count);
                }
            }

            t.text += "\nword request finished, saving files";
            // The full list keeps request order; only the per-count lists below are reordered.
            SaveListToTextFile(syllbaleWords, "syllbaleWords" + languageAdd[language] + ".txt");

            // Orders each list from longest to shortest text, because the comparison is positive
            // when s2 is longer: "ba-na-na" (8) sorts before "ap-ple" (6). List.Sort is unstable,
            // so words of equal length have no fixed order.
            syllbale2Words.Sort(delegate (string s1, string s2) { return s2.Length - s1.Length; });
            syllbale3Words.Sort(delegate (string s1, string s2) { return s2.Length - s1.Length; });
            syllbale4Words.Sort(delegate (string s1, string s2) { return s2.Length - s1.Length; });
            syllbale5Words.Sort(delegate (string s1, string s2) { return s2.Length - s1.Length; });

            SaveListToTextFile(syllbale2Words, "syllbale2Words" + languageAdd[language] + ".txt");

            SaveListToTextFile(syllbale3Words, "syllbale3Words" + languageAdd[language] + ".txt");

            SaveListToTextFile(syllbale4Words, "syllbale4Words" + languageAdd[language] + ".txt");

            SaveListToTextFile(syllbale5Words, "syllbale5Words" + languageAdd[language] + ".txt");
        }
    }
}
