/*
 * On start, this logs the font's glyph metrics at size 40 and swaps the Text's own rendering for
 * one clickable letter image per character, placed left to right by each glyph's advance. Clicking
 * a letter toggles its case, writes the new string back into the Text and runs Start again, which
 * deletes the old letter images and rebuilds them. The Text stays on the object but is made fully
 * transparent, so only the letter images are visible.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CharacterInfoScript : MonoBehaviour
{
    void Start()
    {
        Text t = GetComponent<Text>();
        t.fontSize = 40; // will generate characters in this fontsize
        string s = t.text;
        Debug.Log("Text is: " + s); 
        // Forcing a canvas update makes the font build glyphs for the current text, so
        // characterInfo holds entries at the new size.
        Canvas.ForceUpdateCanvases();
        List<CharacterInfo> cis = new List<CharacterInfo>(t.font.characterInfo);
        // i only advances when nothing was removed, because RemoveAt shifts the next entry into
        // slot i; with sizes [40,20,40] the 20 is dropped and index 1 is checked again.
        for (int i=0; i<cis.Count;)
        {
            if (Mathf.RoundToInt(cis[i].size) != t.fontSize)
                cis.RemoveAt(i);
            else
                i++;
        }
        // This orders the entries by character code in ascending order; the subtraction cannot
        // overflow for character codes.
        cis.Sort(delegate (CharacterInfo i1, CharacterInfo i2) { return i1.index - i2.index; });

        string s1 = "";
        for (int i = 0; i < cis.Count; i++)
        {
            s1 += string.Format("CharacterInfo[{0}]: idx {1} char {2}, size: {3}, advance: {4}, style: {5}, gWidth: {6}, gHeight: {7}, minX: {8}, minY: {9}, maxX: {10}, maxY: {11}\n",
                i, cis[i].index, (char) cis[i].index, cis[i].size, cis[i].advance, cis[i].style, cis[i].glyphWidth, cis[i].glyphHeight, cis[i].minX, cis[i].minY, cis[i].maxX, cis[i].maxY);
        }

        Debug.Log(s1);

        // calc text dimensions
        Vector2 textDim = HA_UI_Helpers.GetTextDimensions(t);

        // delete all children (letter images)
        foreach(Transform childTransform in gameObject.transform)
        {
          Destroy(childTransform.gameObject);
        }

        int fs = t.fontSize;
        Vector2 offs = Vector2.zero;
        for (int i=0; i<s.Length; i++)
        {
            char theChar = s[i];
            // This is a per-iteration copy for the click closure; the loop variable i is shared by
            // all iterations, so closures capturing it would all see s.Length.
            int idx = i;

            // fs goes in as the size and is overwritten through the last out parameter, so each
            // letter uses the size the previous call returned.
            HA_UI_Helpers.CreateLetterImage(gameObject, theChar, "ClickLetter" + theChar, offs, t.font, fs, textDim.y, 
                                            out int advance, () => {
                                                bool changed = false;
                                                char[] chars = s.ToCharArray();
                                                // The case toggles: a lowercase 'a' changes under
                                                // ToUpper and becomes 'A'; an 'A' falls to the
                                                // ToLower branch; a character with no case changes
                                                // neither way, so nothing is rebuilt.
                                                if (char.ToUpper(chars[idx]) != chars[idx])
                                                {
                                                    chars[idx] = char.ToUpper(s[idx]);
                                                    changed = true;
                                                }
                                                else if (char.ToLower(chars[idx]) != chars[idx])
                                                {
                                                    chars[idx] = char.ToLower(chars[idx]);
                                                    changed = true;
                                                }
                                                if (changed)
                                                {
                                                    // s is the text captured when these letters were
                                                    // built, so the toggle applies to that string.
                                                    t.text = new string(chars);
                                                    Start();
                                                }
                                            },
                                            out fs);
            offs = offs + new Vector2(advance, 0);
            Color c = t.color;
            // Alpha 0 hides the Text, but its font and size are still used for the letters.
            c.a = 0;
            t.color = c;
        }
    }
}
