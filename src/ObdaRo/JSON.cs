/*
 * Wraps UnityWebRequest in coroutines that POST an object serialized to JSON, or send a GET, and
 * report through a success callback or an optional failure callback taking the HTTP status code
 * and URL. The POST variants are layered: each adapts the raw request into text, parsed JsonData,
 * an image or a 204 check. The static helpers read typed values such as ints, bools, big integers,
 * doubles, timestamps and enum names out of LitJson JsonData, coercing between numeric JSON types
 * where they can. Coroutines here do nothing until Unity runs them, through StartCoroutine or by
 * being yielded from another coroutine.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace ObdaRo
{

    
    public static class JSON
    {
        /// <summary>
        /// Base of the POST chain: serializes postDataJSONObj with LitJson, sends it as a UTF-8
        /// JSON body and hands the whole request to successCallback, so callers can inspect
        /// responseCode and the body themselves. A network or HTTP error status goes to
        /// failCallback instead, and is dropped silently when none was given; successCallback is
        /// called without a null check.
        /// </summary>
        public static IEnumerator wwwJSONRequestHandleResponseObj(
            string url,
            object postDataJSONObj,
            Action<UnityWebRequest> successCallback,
			Action<long /*HTTP Status Code*/, string /*URL*/> failCallback = null
        )
        {

            /* This is the same as HandleResonseText but it lets you parse the
               data manually. Most namely, unlike the other GET RESTful functions,
               you can access the HTTP response code, which is useful for
               functions like Create Account, where a 400 response means account
               already use, aka "failure", or 200 response means account created,
               aka "sucess".
            */

			
            string jsonStr = JsonMapper.ToJson(postDataJSONObj);
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);

            // The request is disposed when this block ends, right after the callback returns, so
            // callbacks must read what they need from it before returning rather than keep it.
            using (UnityWebRequest www = new UnityWebRequest(url, "POST"))
            {
                www.uploadHandler = new UploadHandlerRaw(jsonBytes);
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");
                // Suspends the coroutine until the request finishes; the checks below run only
                // after that.
                yield return www.SendWebRequest();

				if (www.isNetworkError || www.isHttpError)
				{
					if (failCallback != null)
                        failCallback(www.responseCode, url);
				}
				else
				{
					successCallback(www);
				}
			}
        }


		public static IEnumerator wwwJSONRequestTxtResponse(
            string url,
            object postDataJSONObj,
			Action<string> successCallback,
            Action<long /*HTTP Status Code*/, string /*URL*/> failCallback = null
		)
		{
			// Yielding the inner enumerator makes Unity run it to completion before this one
			// resumes. An empty or null body calls neither callback, so the caller hears nothing
			// in that case.
			yield return wwwJSONRequestHandleResponseObj(url, postDataJSONObj, delegate (UnityWebRequest resp) {
				string txt = resp.downloadHandler.text;
                if (! string.IsNullOrEmpty(txt))
					successCallback(txt);
			}, failCallback);
		}

        public static IEnumerator wwwJSONRequestJSONResponse(
            string url,
            object postDataJSONObj,
            Action<JsonData> successCallback,
			Action<long /*HTTP Status Code*/, string /*URL*/> failCallback = null
        )
        {
			yield return wwwJSONRequestTxtResponse(url, postDataJSONObj, delegate (string txt) {
				JsonData jsonData = null;
				try
				{
                    jsonData = JsonMapper.ToObject(txt);
				}
				catch (System.Exception e)
				{
					// A body that is not valid JSON is only logged; failCallback is not called and
					// successCallback is skipped.
					Debug.LogError("error: DeJSON(" + url + ") failed: " + e.Message);
                    return;
				}

                successCallback(jsonData);
			}, failCallback);
		}


        /// <summary>
        /// Fits the failCallback signature: logs the status code and the URL with a leading
        /// ClinicLogoServer() or UserDataServer() address removed, so only the rest of the URL
        /// appears.
        /// </summary>
        public static void DefaultErrorHandler(
            long httpStatusCode,
            string url
		)
        {

			if (url.StartsWith(APIServerAddrs.ClinicLogoServer()))
				url = url.Substring(APIServerAddrs.ClinicLogoServer().Length);
			if (url.StartsWith(APIServerAddrs.UserDataServer()))
				url = url.Substring(APIServerAddrs.UserDataServer().Length);

			Debug.LogError("error: WWWW(" + url + ") failed with HTTP Status Code " + httpStatusCode);

        }


        /// <summary>
        /// Accepts JSON ints as they are and rounds JSON doubles with Math.Round's default to-even
        /// rounding, so 2.5 gives 2 and 3.5 gives 4; a long, a string or any other type throws
        /// NotImplementedException.
        /// </summary>
        public static int GetInt(
            JsonData data,
            string propertyName
        )
        {
            if (data[propertyName].GetJsonType() == JsonType.Int)
                return (int)data[propertyName];
            if (data[propertyName].GetJsonType() == JsonType.Double)
                return (int)System.Math.Round((double)data[propertyName]);
            throw new NotImplementedException();
        }
        public static bool GetBool(
            JsonData data,
            string propertyName
        )
        {
            return (bool)data[propertyName];
        }
        /// <summary>
        /// Only key presence is checked; a present key whose value is not a bool is still cast.
        /// </summary>
        public static bool GetBoolOrDefault(
			JsonData data,
			string propertyName,
			bool defaultVal
		)
        {
            if (data.Keys.Contains(propertyName))
                return (bool)data[propertyName];
            else
                return defaultVal;
		}
		public static string GetStringOrDefault(
			JsonData data,
			string propertyName,
			string defaultVal
		)
		{
			if (data.Keys.Contains(propertyName))
				return (string)data[propertyName];
			else
				return defaultVal;
		}
		/// <summary>
		/// Converts an Int, Long or String JSON value into a ScottGarland.BigInteger, the string
		/// being parsed by the BigInteger constructor; any other JSON type throws.
		/// </summary>
		public static ScottGarland.BigInteger GetBigInt(
			JsonData data,
			string propertyName
        )
        {
			if (data[propertyName].GetJsonType() == JsonType.Int)
				return new ScottGarland.BigInteger((long)(int)data[propertyName]);
			if (data[propertyName].GetJsonType() == JsonType.Long)
				return new ScottGarland.BigInteger((long)data[propertyName]);
			if (data[propertyName].GetJsonType() == JsonType.String)
				return new ScottGarland.BigInteger((string)data[propertyName]);
			throw new NotImplementedException();
		}
		/// <summary>
		/// Same conversion as the property overload, but for an element of a JSON array, as
		/// SolveChallenge uses it.
		/// </summary>
		public static ScottGarland.BigInteger GetBigInt(
			JsonData data,
			int arrayIdx
		)
		{
			if (data[arrayIdx].GetJsonType() == JsonType.Int)
				return new ScottGarland.BigInteger((long)(int)data[arrayIdx]);
			if (data[arrayIdx].GetJsonType() == JsonType.Long)
				return new ScottGarland.BigInteger((long)data[arrayIdx]);
			if (data[arrayIdx].GetJsonType() == JsonType.String)
				return new ScottGarland.BigInteger((string)data[arrayIdx]);
			throw new NotImplementedException();
		}
		/// <summary>
		/// Widens Int and Long values to double and returns Double values as they are; any other
		/// type throws with the JSON type name as the message, so a number sent as a string fails
		/// with the message String.
		/// </summary>
		public static double GetDouble(
			JsonData data,
			string propertyName
		)
        {
			JsonType type = data[propertyName].GetJsonType();
			if (type == JsonType.Int)
				return (int)data[propertyName];
			if (type == JsonType.Long)
				return (long)data[propertyName];
			if (type == JsonType.Double)
				return (double)data[propertyName];
			throw new NotImplementedException(type.ToString());
		}
		public static double GetDouble(
			JsonData data,
			int listIdx
		)
		{
			JsonType type = data[listIdx].GetJsonType();
			if (type == JsonType.Int)
				return (int)data[listIdx];
			if (type == JsonType.Long)
				return (long)data[listIdx];
			if (type == JsonType.Double)
				return (double)data[listIdx];
			throw new NotImplementedException(type.ToString());
		}

		/// <summary>
		/// Reads the property as a string and parses it with the overload below; a non-string value
		/// fails at the cast.
		/// </summary>
		public static System.DateTime GetDateTime(
			JsonData data,
			string propertyName
		)
		{
            string serverDateTimeStr = (string)data[propertyName];

            return GetDateTime(serverDateTimeStr);
		}

        /// <summary>
        /// Parses a round-trip timestamp whose fraction of a second may have fewer than the seven
        /// digits the "o" format expects, by right-padding that fraction with zeros. With no '.' at
        /// all the string goes to ParseExact unchanged.
        /// </summary>
        public static System.DateTime GetDateTime(
            string dateStr
        )
        {
			int pointIdx = dateStr.IndexOf('.');
            if (pointIdx < 0)
			    return System.DateTime.ParseExact(dateStr, "o", null);

            // The fraction ends at the first 'Z' or '+', or at the end of the string; when both
            // are present the '+' position wins.
            int zIdx = dateStr.IndexOf('Z');
            int plusIdx = dateStr.IndexOf('+');

			int decimalPartStart = pointIdx + 1;
			int decimalPartEnd = dateStr.Length;
            decimalPartEnd = (zIdx >= 0) ? zIdx : decimalPartEnd;
            decimalPartEnd = (plusIdx >= 0) ? plusIdx : decimalPartEnd;
            // Rejects an empty fraction, such as a '.' directly followed by 'Z' or at the very
            // end, by logging the indices and throwing.
            if (decimalPartStart <= 0 || decimalPartEnd <= 0 ||
                decimalPartStart >= dateStr.Length || decimalPartEnd >= dateStr.Length+1 ||
                decimalPartEnd <= decimalPartStart)
            {
                UnityEngine.Debug.LogError(String.Format("Error: bad indices in GetDateTime({0}): {1} {2}",
                                                        dateStr, decimalPartStart, decimalPartEnd));
                throw new System.NotImplementedException();
            }
            int numDecimalPartDigits = decimalPartEnd - decimalPartStart;
            // Seven or more digits go straight to ParseExact without padding.
            if (numDecimalPartDigits >= 7)
                return System.DateTime.ParseExact(dateStr, "o", null);

            // Example: fraction "12" before "Z" gives two digits, padded to "1200000", and the
            // string is rebuilt as ...05.1200000Z, with the suffix from 'Z' or '+' onward appended
            // unchanged.
            string decimalPartStr = dateStr.Substring(decimalPartStart, numDecimalPartDigits);
            while (decimalPartStr.Length < 7)
                decimalPartStr = decimalPartStr + "0";
            string zeroPaddedSrcTime = dateStr.Substring(0,decimalPartStart) + decimalPartStr;
            if (decimalPartEnd != dateStr.Length)
                zeroPaddedSrcTime = zeroPaddedSrcTime +
                    dateStr.Substring(decimalPartEnd, dateStr.Length - decimalPartEnd);

            // C# docs are ambiguous whether "." in the middle of the format
            // string matches a literal "." in the format string:
            // "4th fifth sixth seventh."
            // "For instance, ':' is a time-specific separator, and in
            // US-English culture it represents the hours-minutes separator"
            // But it seems to normally be insensitive to "." vs ",":
            return System.DateTime.ParseExact(
                zeroPaddedSrcTime,
                "o", // "o" is aka "yyyy-MM-ddTHH:mm:ss.fffffffK"
                null
            );
        }


		// Sample usage: MyEnum myEnum = JSON.GetEnumVal<MyEnum>(data, listIdx, MyEnum.MyDefault);
		public static T GetEnumVal<T>(
			JsonData data, 
			int listIdx, 
			T fallback
		)
		{
			// Any exception while reading the element or parsing the name, for instance a
			// non-string element or a name Enum.Parse does not recognise with its case-sensitive
			// match, yields fallback instead.
			try
			{
				string strVal = (string)data[listIdx];
				return (T)Enum.Parse(typeof(T), strVal);
			} catch (Exception)
			{
				return fallback;
			}
		}


		// Sample usage: MyEnum myEnum = JSON.GetEnumVal<MyEnum>(data, propertyName, MyEnum.MyDefault);
		public static T GetEnumVal<T>(
			JsonData data, 
			string propertyName, 
			T fallback
		)
		{
			// A missing key returns fallback before any lookup; after that it behaves like the
			// index overload.
			bool hasProperty = data.Keys.Contains(propertyName);
			if (! hasProperty)
				return fallback;

			try
			{
				string strVal = (string)data[propertyName];
				return (T)Enum.Parse(typeof(T), strVal);
			} catch (Exception)
			{
				return fallback;
			}
		}


        /// <summary>
        /// Unlike the POST chain, an empty body counts as failure here, and a parse error is both
        /// logged and reported through failCallback, so successCallback only ever receives parsed
        /// JSON.
        /// </summary>
        public static IEnumerator wwwGetRequestJSONResponse(
			string url,
			Action<JsonData> successCallback,
			Action<long /*HTTP Status Code*/, string /*URL*/> failCallback = null
		)
		{
			using (UnityWebRequest uwr = new UnityWebRequest(url, "GET"))
			{
				uwr.downloadHandler = new DownloadHandlerBuffer();
				yield return uwr.SendWebRequest();

				if (uwr.isNetworkError || uwr.isHttpError || string.IsNullOrEmpty(uwr.downloadHandler.text))
				{
					if (failCallback != null)
						failCallback(uwr.responseCode, url );
					yield break;
				}

				JsonData jsonData = null;
				try
				{
					jsonData = JsonMapper.ToObject(uwr.downloadHandler.text);
				}
				catch (Exception e)
				{
					Debug.LogError("error: DeJSON(" + url + ") failed: " + e.Message);
					if (failCallback != null)
						failCallback(uwr.responseCode, url );
					yield break;
				}

				successCallback(jsonData);
			}
		}


        /// <summary>
        /// POSTs JSON like wwwJSONRequestHandleResponseObj but decodes the response body through
        /// DownloadHandlerTexture and passes the resulting Texture to successCallback.
        /// </summary>
        public static IEnumerator wwwJSONRequestImageResponse(
          string url,
          object postDataJSONObj,
          Action<Texture> successCallback,
          Action<long, string> failCallback = null
        )
        {
          string jsonStr = JsonMapper.ToJson(postDataJSONObj);
          byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);

          using (UnityWebRequest www = new UnityWebRequest(url, "POST")) {
            www.uploadHandler = new UploadHandlerRaw(jsonBytes);

            DownloadHandlerTexture dht = new DownloadHandlerTexture();
            www.downloadHandler = dht;
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();


            if (www.isNetworkError || www.isHttpError) {
              if (failCallback != null)
                failCallback(www.responseCode, url);
            }
            else {
              successCallback(dht.texture);
            }
          }
        }


        public static IEnumerator wwwJSONRequestEmptyResponse(
            string url,
            object postDataJSONObj,
            Action successCallback,
            Action<long /*HTTP Status Code*/, string /*URL*/> failCallback = null
        )
        {
            // Success means exactly status 204; any other non-error status, such as 200, goes to
            // failCallback with an empty URL instead of the request URL, and is dropped when no
            // failCallback was given.
            yield return wwwJSONRequestHandleResponseObj(url, postDataJSONObj, delegate (UnityWebRequest resp) {
                if (resp.responseCode == 204)
                    successCallback();
                else if (failCallback != null)
                    failCallback(resp.responseCode,"");
            }, failCallback);
        }
	}

}
