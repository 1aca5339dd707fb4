// Stand-in for the two syllable websites that AnalyzeText asks (English: /words/WORD, German: /?term=WORD): it splits the word into syllables itself and answers a page in the form each site has.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

public static class SyllableSites
{
    /// <summary>The English site's port and the German site's.</summary>
    public static readonly int[] DefaultPorts = { 8010, 8011 };
    private const string Vowels = "aeiouyäöü";
    private static readonly string[] EnglishUnits = { "ch", "ck", "ph", "qu", "sh", "th", "wh" };
    private static readonly string[] GermanUnits = { "sch", "ch", "ck", "ph", "qu", "th" };
    private static readonly string[] EnglishHiatus = { "ia", "io", "iu", "eo", "ua", "uo" };

    public static Listeners Start(string host, params int[] ports) =>
        new Listeners(host, ports.Length == 0 ? DefaultPorts : ports, (i, context) => Answer(context, i == 1));

    private static void Answer(HttpListenerContext context, bool german)
    {
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        string word = german ? context.Request.QueryString["term"] : path.StartsWith("/words/") ? path.Substring(7) : null;
        Console.WriteLine($"{context.Request.LocalEndPoint.Port} GET {path} {word}");
        byte[] body = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(word) ? "not found" : Page(word, german));
        context.Response.StatusCode = string.IsNullOrEmpty(word) ? 404 : 200;
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.OutputStream.Write(body);
    }

    private static string Page(string word, bool german)
    {
        string[] syllables = Split(word, german);
        return german
            ? "<html><body><div class=\"result\" title=\"Das Ergebnis der Silbentrennung\">" + string.Join("<span\nclass=\"hilight\">&bull;</span>", syllables) + "</div></body></html>"
            : "<html><body><p>" + word + " divided into syllables: &nbsp; <span class=\"Answer_Red\">" + string.Join("-", syllables) + "</span></p></body></html>";
    }

    /// <summary>
    /// Splits a word between its vowel groups: one consonant goes to the next syllable ("ba-by",
    /// "Zu-cker"), of several the last ("rab-bit", "Kas-ten"); in English a consonant with l or r
    /// begins a syllable together ("ta-ble"), ck and x close one ("chick-en") and a final e after
    /// a consonant is silent ("cake").
    /// </summary>
    public static string[] Split(string word, bool german)
    {
        string lower = word.ToLowerInvariant();
        string[] multi = german ? GermanUnits : EnglishUnits;
        var units = new List<(int start, string text)>();
        for (int i = 0; i < lower.Length;)
        {
            string unit = multi.FirstOrDefault(m => string.CompareOrdinal(lower, i, m, 0, m.Length) == 0) ?? lower.Substring(i, 1);
            units.Add((i, unit));
            i += unit.Length;
        }
        bool IsVowel(int u) => units[u].text.Length == 1 && Vowels.Contains(units[u].text[0])
            && (units[u].text != "y" || (u > 0 && (u + 1 == units.Count || !Vowels.Contains(units[u + 1].text[0]))));

        // nuclei: runs of vowels (split in English where two vowels are spoken apart)
        var nuclei = new List<(int first, int last)>();
        for (int u = 0; u < units.Count; u++)
        {
            if (!IsVowel(u))
                continue;
            if (nuclei.Count > 0 && nuclei[^1].last == u - 1 && (german || !EnglishHiatus.Contains(units[u - 1].text + units[u].text)))
                nuclei[^1] = (nuclei[^1].first, u);
            else
                nuclei.Add((u, u));
        }
        int n = units.Count;
        if (!german && nuclei.Count > 1 && units[n - 1].text == "e" && nuclei[^1].first == n - 1 && !IsVowel(n - 2)
            && !(units[n - 2].text == "l" && n > 2 && !IsVowel(n - 3)))
            nuclei.RemoveAt(nuclei.Count - 1);

        var cuts = new List<int>();
        for (int k = 1; k < nuclei.Count; k++)
        {
            int from = nuclei[k - 1].last + 1, to = nuclei[k].first, count = to - from;
            int cut = count == 0 ? to : to - 1;
            if (!german && count == 1 && (units[from].text == "ck" || units[from].text == "x"))
                cut = to;
            else if (!german && count >= 2 && "lr".Contains(units[to - 1].text) && "bcdfgkpt".Contains(units[to - 2].text))
                cut = to - 2;
            cuts.Add(units[cut].start);
        }
        var syllables = new List<string>();
        int begin = 0;
        foreach (int cut in cuts)
        {
            syllables.Add(word.Substring(begin, cut - begin));
            begin = cut;
        }
        syllables.Add(word.Substring(begin));
        return syllables.ToArray();
    }
}
