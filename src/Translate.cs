/*
 * Requests a translation of a text from a web translation endpoint and passes the joined
 * translated pieces to a callback. The short overload uses "auto" as the source language.
 */
using System;
using System.Collections;
using ObdaRo;
using LitJson;
using UnityEngine.Networking;
 

public class Translate
{
    public static IEnumerator Process(string targetLang, string sourceText,Action<string> result)
    {
        yield return Process("auto", targetLang, sourceText, result);
    }

    public static IEnumerator Process(string sourceLang, string targetLang, string sourceText, Action<string> result)
    {

        string uri = "https://translate.googleapis.com/translate_a/single?client=gtx&sl=" + sourceLang + "&tl=" + targetLang + "&dt=t&q=" + UnityWebRequest.EscapeURL(sourceText);

        yield return JSON.wwwGetRequestJSONResponse(uri, delegate (JsonData N)
        {
            // The response's first element holds one entry per translated segment, and each
            // entry's first element is its text. All segments are concatenated in order.
            int NCount = N[0].Count;
            string textTranslate = "";
            for (int i = 0; i < NCount; ++i)
                textTranslate += (string)N[0][i][0];

            result(textTranslate);
        }, JSON.DefaultErrorHandler);
    }
}
