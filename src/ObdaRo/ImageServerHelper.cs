/*
 * Fetches pictures from a remote image server for training modules and manages their lifetime on
 * the client. ImgHelper obtains a short-lived access token through a "hello" handshake and keeps
 * it, with the time it was obtained, in static fields. It then passes the token to the pool
 * builders for either the aphasia module or the memory and attention modules, and PauseImgHelper
 * reuses the same static token for pause pictures. ImgTileOnline downloads one picture into a
 * sprite on demand, can free it again, and forwards "do not use for this word" reports to its
 * owning image set. ImgSet_Base posts JSON requests that change an image's difficulty, flag it, or
 * exclude it for a word. All network work runs as Unity coroutines, and results reach callers
 * through callbacks rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;
using ObdaRo;
using HAExtensionMethods;

namespace ObdaRo
{
    /// <summary>
    /// Bundles the inputs for building an aphasia image pool; getImgPool_APHA fills it and
    /// getImgPool_ passes it on to ImgPool_APHAOnline.BuildImagePool.
    /// </summary>
    public class BuildImagePoolParams_APHA
    {
        public HA_User user;
        /// <summary>
        /// getImgPool_APHA checks that no entry is null or empty before storing the list here.
        /// </summary>
        public List<string> aphasiaWords;
    }

    #region parameters and return types of specific API endpoints

    /// <summary>
    /// Request fields for an aphasia image list; in this file only at is set, copied from the
    /// shared token in ImgHelper, before the object goes to the pool builder.
    /// </summary>
    public class GetImgListRequestHelper_APHA
    {
        public string at;
        public string clientVer;
        public string lang;
        public string region;
        public string usrEmail;
        public bool child;
        public string[] words;
    }
        
    #endregion

    /// <summary>
    /// One remotely hosted picture of an image set. The sprite starts null, is filled by Download
    /// and is released by FreeDownloadedImage, so GetSprite callers must handle null until a
    /// download has finished.
    /// </summary>
    public class ImgTileOnline : ImgTile
    {
        private string url;

        /// <summary>
        /// Position of this tile in its parent set; it names the sprite and is sent to the server
        /// when the image is reported for a word.
        /// </summary>
        private int tileIdx;
        private Sprite sprite;

        private string Label;
        private IImgSet Parent;
        
        public Sprite GetSprite()
        {
            return sprite;
        }
        public string GetLabel()
        {
            return Label;
        }
        public IImgSet GetParent()
        {
            return Parent;
        }
        /// <summary>
        /// Delegates to the parent set and adds this tile's index, so the report identifies both
        /// the image and the tile.
        /// </summary>
        public IEnumerator DoNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, Action requestFinished)
        {
            yield return this.Parent.doNotUseAsAPHAImageForWord(APHAWord, langInfo, tileIdx, requestFinished);
   
        }

        /// <summary>
        /// There is no retry limit: after each error it waits two seconds and tries again, so
        /// callback runs only after a successful request.
        /// </summary>
        public static IEnumerator Download(string url, Action<Texture2D> callback)
        {
            Texture2D texture2D;
            for (;;) {
                WWW www = new WWW(url);
                yield return www;
                bool wwwFailed = !string.IsNullOrEmpty(www.error);
                if (wwwFailed) {
                    Debug.LogError("error: WWW(img payload) failed, retrying: " + www.error);
                    yield return new WaitForSeconds(2.0f);
                } else {
                    // The pixels are copied into a new RGBA32 texture of the payload's size
                    // without mipmaps, and the WWW is disposed once the copy is done.
                    texture2D = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGBA32, false);
                    www.LoadImageIntoTexture(texture2D);

                    www.Dispose();
                    www = null;
                    break;
                }
            }
            callback(texture2D);
        }
        /// <summary>
        /// Returns at once while a sprite is held, so repeated calls download only once until
        /// FreeDownloadedImage clears it.
        /// </summary>
        public IEnumerator Download()
        {
            if (sprite != null)
            {
                yield break;
            }

            Texture2D txt = null;

            string spriteName = "fromWWW" + this.tileIdx;

            // Yielding the static download means txt is already assigned when the following lines
            // run.
            yield return Download(this.url,downloadedTexture => {
                txt = downloadedTexture;
            });

            Rect rect = new Rect(0, 0, txt.width, txt.height);
            // The rect covers the whole texture, and a zero pivot puts the sprite's origin at its
            // bottom-left corner.
            Sprite s = Sprite.Create(txt, rect, Vector2.zero);
            // For example, tile index 4 gives the name "fromWWW4".
            s.name = spriteName;
            this.sprite = s;
        }

        public ImgTileOnline(IImgSet parent,string label,string url,int tileIdx)
        {
            this.Parent = parent;
            this.Label = label;
            this.url = url;
            this.tileIdx= tileIdx;
            this.sprite = null;
        }

        /// <summary>
        /// Takes the sprite out of the field atomically, so when two calls overlap only one of them
        /// gets the non-null value and destroys it; the other ends at once.
        /// </summary>
        public IEnumerator FreeDownloadedImage()
        {
            Sprite s = Interlocked.Exchange(ref sprite,null);
            if (s == null) yield break;
            yield return null; //this may help ensure that the partially drawn spite image is displaced before we destory it
            UnityEngine.Object.DestroyImmediate(s);
            // The texture is not destroyed directly here; this pass asks Unity to unload the
            // assets that are no longer referenced.
            yield return Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Shared server calls for an image set. Each builds a small request object, serializes it with
    /// LitJson into UTF-8 JSON and posts it with a JSON content type; subclasses supply the image
    /// id and the training module.
    /// </summary>
    public abstract class ImgSet_Base : IImgSet
    {
        #region IImgSet implementation
        public abstract int GetDifficultyIdx();
        public abstract string GetId();

        protected abstract GlobalConst.HA_TrainModule GetTrainModule();

        /// <summary>
        /// LitJson turns the public field names into JSON keys, so renaming a field changes what
        /// the server receives.
        /// </summary>
        private class SetImgDiffiRequestHelper
        {
            public double newDiffiVal;
            public string training;
            public string imgId;
            public string usrEmail;
            public string auth;
            public string clientVer;
        }

        /// <summary>
        /// Converts a zero-based difficulty index into a value on a scale of tenths and posts it.
        /// doneCallback runs once the response arrives, whether or not the request failed, and it
        /// is called without a null check.
        /// </summary>
        public virtual IEnumerator setImgDifficulty(int newDiffiIdx,HA_User user,Action doneCallback)
        {
            int difficultyLevel;
            var tModule = this.GetTrainModule();
            // ATFO moves in steps of 0.1 (index 2 gives level 3, value 0.3), while SMEM, CMEM and
            // APH0 move in steps of 0.2 (index 2 gives level 6, value 0.6). Any other module
            // throws before anything is sent.
            switch (tModule)
            {
                case (GlobalConst.HA_TrainModule.ATFO):
                    difficultyLevel = newDiffiIdx + 1;
                    break;
                case (GlobalConst.HA_TrainModule.SMEM):
                case (GlobalConst.HA_TrainModule.CMEM):
                case (GlobalConst.HA_TrainModule.APH0):
                    difficultyLevel = (newDiffiIdx + 1) * 2;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The product is computed in single precision and then widened, so the double that is
            // sent carries float rounding: about 0.30000001 rather than 0.3.
            double newDiffiVal = (float)difficultyLevel * .1f;

            SetImgDiffiRequestHelper reqHelper = new SetImgDiffiRequestHelper();
            reqHelper.imgId = this.GetId();
            // The module is sent as its enum name.
            reqHelper.training = tModule.ToString();
            reqHelper.newDiffiVal = newDiffiVal;
            reqHelper.usrEmail = user.userEmail;
            reqHelper.auth = "AUTH_TOKEN_PLACEHOLDER";
            reqHelper.clientVer = ClientVer.v;
            string json = JsonMapper.ToJson(reqHelper);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            

            WWW wwwObject = new WWW(APIServerAddrs.ImageServer() + "api/setImgDiffi", bytes, headers);
            yield return wwwObject;
            doneCallback();
        }

        /// <summary>
        /// Serialized the same way; these field names are the JSON keys.
        /// </summary>
        private class MarkImgAsCriticalRequestHelper
        {
            public string id;
            public string auth;
            public string clientVer;
            public string comment;
        }
        

        /// <summary>
        /// Sends the flag with a free-text comment and waits for the response; the response is not
        /// inspected and the caller gets no result.
        /// </summary>
        public virtual IEnumerator markImgAsCritical(string comment)
        {
            MarkImgAsCriticalRequestHelper reqHelper = new MarkImgAsCriticalRequestHelper();
            reqHelper.id = this.GetId();
            reqHelper.auth = "AUTH_TOKEN_PLACEHOLDER";
            reqHelper.clientVer = ClientVer.v;
            reqHelper.comment = comment;
            string json = JsonMapper.ToJson(reqHelper);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            WWW wwwObject = new WWW(APIServerAddrs.ImageServer() + "api/markImgCritical", bytes, headers);
            yield return wwwObject;
        }

        /// <summary>
        /// langInfo must not be null, because it is read for the language choice; requestFinished
        /// may be null.
        /// </summary>
        public virtual IEnumerator doNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, int tileIdx, Action requestFinished)
        {
            DoNotUseForAPHARequestHelper reqHelper = new DoNotUseForAPHARequestHelper();
            reqHelper.imgId = this.GetId();
            reqHelper.tileIdx = tileIdx;
            reqHelper.auth = "AUTH_TOKEN_PLACEHOLDER";
            reqHelper.APHAWord = APHAWord;
            reqHelper.clientVer = ClientVer.v;
            if (langInfo.patient !=null)
            {
                reqHelper.lang = langInfo.patient.speech; //try to use the patient's language since this is the actual aphasia/word combination
            }
            else
            {
                // With no patient, the device's locale is used instead.
                reqHelper.lang = GlobalConst.GetSystemUnityLocale();
            }   
            string json = JsonMapper.ToJson(reqHelper);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            WWW wwwObject = new WWW(APIServerAddrs.ImageServer() + "api/doNotUseImgForAPHA", bytes, headers);
            yield return wwwObject;
            if (requestFinished != null)
            {
                requestFinished();
            }
        }

        #endregion

        /// <summary>
        /// Serialized by LitJson, so these field names form the request's JSON keys.
        /// </summary>
        private class DoNotUseForAPHARequestHelper
        {
            public string imgId;
            public int tileIdx;
            public string auth;
            public string lang;
            public string APHAWord;
            public string clientVer;
        }

        #region constructors
        protected ImgSet_Base()
        {

        }
        #endregion
    }

    /// <summary>
    /// Holds the access token that every request in this file shares, including those from
    /// PauseImgHelper, together with the local time at which it was obtained.
    /// </summary>
    public static class ImgHelper
    {
        /// <summary>
        /// While /hello is pending this holds the computed handshake value, and afterwards the
        /// server's reply text. atAge starts at DateTime(0), so the first request always performs
        /// the handshake.
        /// </summary>
        public static string at;
        // For solid auth 
        public static System.DateTime atAge = new DateTime(0);
        /// <summary>
        /// If any word is null or empty it logs and ends without calling callback, so no pool is
        /// delivered in that case.
        /// </summary>
        public static IEnumerator getImgPool_APHA(HA_User user, List<string> APHAWords, Action<ImgPool_APHA> callback)
        {
            foreach (string s in APHAWords)
            {
                if (string.IsNullOrEmpty(s))
                {
                    Debug.LogError("Error: APHAWord IsNullOrEmpty. This should never happen.");
                    yield break;
                }
            }

            BuildImagePoolParams_APHA param_APHA = new BuildImagePoolParams_APHA();
            param_APHA.user = user;
            param_APHA.aphasiaWords = APHAWords;

            // Only the aphasia pool from the shared callback is passed on; the other argument is
            // ignored.
            yield return getImgPool_(GlobalConst.HA_TrainModule.APH0, null,param_APHA,(ImgPool_APHA pool,ImgPool_SMEM_CMEM_ATFO_VISE _) =>
            {
                callback(pool);
            });
        }

        public static IEnumerator getImgPool_SMEM_CMEM_ATFO_VISE(
            HA_User user,
            GlobalConst.HA_TrainModule trainModule,
            List<string> requiredFreeTextImageProps,
            List<string> disallowedFreeTextImageProps,
            Action<ImgPool_SMEM_CMEM_ATFO_VISE> callback)
        {
            BuildImagePoolParams_SMEM_CMEM_ATFO_VISE param = new BuildImagePoolParams_SMEM_CMEM_ATFO_VISE();
            param.user = user;
            param.trainModule = trainModule;
            param.requiredFreeTextImageProps = requiredFreeTextImageProps;
            param.disallowedFreeTextImageProps = disallowedFreeTextImageProps;

            // Only the second pool is passed on; the aphasia argument is unused for these modules.
            yield return getImgPool_(trainModule, param, null, (_,pool_other)=> {
                callback(pool_other);

            });
        }

        /// <summary>
        /// The actual pool+images building
        /// </summary>
        private static IEnumerator getImgPool_(GlobalConst.HA_TrainModule trainModule,
            BuildImagePoolParams_SMEM_CMEM_ATFO_VISE param,
            BuildImagePoolParams_APHA param_APHA,
            Action<ImgPool_APHA, ImgPool_SMEM_CMEM_ATFO_VISE> callback)
        {
            // From here on CMEM is handled as SMEM, both for the argument check and for the choice
            // of builder; param.trainModule still holds the module the caller passed.
            if (trainModule == GlobalConst.HA_TrainModule.CMEM)
            {
                trainModule = GlobalConst.HA_TrainModule.SMEM;
            }

            // Each module family needs its own parameter object, and a missing one throws before
            // any network request is made.
            if (trainModule == GlobalConst.HA_TrainModule.SMEM
                || trainModule == GlobalConst.HA_TrainModule.ATFO
                || trainModule == GlobalConst.HA_TrainModule.VISE)
            {
                if (param == null)
                {
                    throw new Exception();
                }
            }
            else if (trainModule == GlobalConst.HA_TrainModule.APH0)
            {
                if (param_APHA == null)
                {
                    throw new Exception();
                }
            }

            GetImgListRequestHelper_APHA helper_APHA = new GetImgListRequestHelper_APHA();
            GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE helper_SMEM_CMEM_ATFO_VISE = new GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE();

            // Delays the work by one frame before the token check.
            yield return null;

            DateTime nowDT = DateTime.Now; // Now
            TimeSpan eightteenMins = new TimeSpan(0, 17, 0);
            // The token is renewed once it is older than 17 minutes by local time; inside that
            // window the stored token is reused and no request is sent.
            if((nowDT - atAge) > eightteenMins){
                // apparently, WWW never exceeds the timeout, so we retry manually here, with a delay of 2 seconds.
                bool helloWWWFailed;
                WWW helloWWW;
                do {
                    // The last three decimal digits of the LCID become coefficients. For example,
                    // 1234 gives hex1 = 4, hex2 = 3 and hex3 = 2, and s ends as 12 / 20 = 0.
                    uint s = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional); // System language, returns LCID
                    uint hex1 = s % 10;
                    s /= 10;
                    uint hex2 = s % 10;
                    s /= 10;
                    uint hex3 = s % 10;
                    s /= 20;

                    DateTime dt = DateTime.UtcNow; // KEEP UTC, or things will break due to timezone offsets

                    uint day = (uint)dt.Day;
                    uint month = (uint)dt.Month;
                    uint year = (uint)dt.Year;
                    uint hour = (uint)dt.Hour;
                    uint minute = (uint)dt.Minute;
                    at = String.Format("{0:D2}", minute); // Pad Left 2
                    StringBuilder str = new StringBuilder(at);
                    str[3 - at.Length] = '0';
                    minute = UInt32.Parse(str.ToString());

                    // Builds a filler string whose length depends only on the day of the month.
                    // For day 12: the first pass adds 8 characters (day 4) and then a space (day
                    // 3); the second pass adds "s+s" (day 0), for a length of 12. For day 3, "s+s"
                    // is skipped while val is still empty, so three spaces give a length of 3.
                    string val = String.Empty;
                    while (day > 0)
                    {
                        if (day > 8)
                        {
                            val += "0x12ABFF";
                            day -= 8;
                        }
                        if (day % 3 == 0 && !String.IsNullOrEmpty(val))
                        {
                            val += "s+s";
                            day -= 3;
                        }
                        if (day > 0)
                        {
                            val += " ";
                                
                            day--;
                        }
                    }
                    // The five values are folded in order: rotate the hash left by 5 bits, XOR it
                    // with a cubic in the value built from the LCID digits, then clear the top bit
                    // so it stays within 31 bits. The uint arithmetic wraps on overflow.
                    uint hash = 0;
                    uint[] array = new uint[]{(uint)val.Length, hour, month, minute,year};
                    foreach (uint v in array)
                    {
                        hash = (hash << 5)|(hash >> 27);
                        hash ^= (((hex2 * v + hex1) * v + hex3) * v + s) * v - 5;
                        hash &= 0x7FFFFFFF;
                    }

                    // The hex text of the hash goes in the hat header along with the client
                    // version; at keeps this value only until the reply replaces it.
                    at = String.Format("{0:X}", hash);
                    Dictionary<string, string> helloHeaders = new Dictionary<string, string>();
                    helloHeaders.Add("hat", at);
                    helloHeaders.Add("hacv", ClientVer.v);
                    helloWWW = new WWW(APIServerAddrs.ImageServer() + "hello", null, helloHeaders);
                    yield return helloWWW;
                    helloWWWFailed = !string.IsNullOrEmpty(helloWWW.error);
                    // Failures are retried every two seconds without limit, and each attempt
                    // recomputes the hash from the current time.
                    if (helloWWWFailed) {
                        Debug.LogError("error: WWW(/hello) failed, retrying: " + helloWWW.error);
                        yield return new WaitForSeconds(2.0f);
                    }
                } while (helloWWWFailed);
                // atAge gets the time taken before the first attempt, so retries shorten the
                // 17-minute window; the reply body then becomes the token.
                atAge = nowDT;
                at = helloWWW.text;
            }
                
            // Both request helpers get the same token, but only the one that matches the module is
            // used.
            helper_SMEM_CMEM_ATFO_VISE.at = at;
                
            helper_APHA.at = at;

            ImgPool_APHA pool_APHA = null;
            ImgPool_SMEM_CMEM_ATFO_VISE pool = null;

            // The pool that is not built stays null in the callback, so each caller reads only the
            // argument for its own module.
            if (trainModule == GlobalConst.HA_TrainModule.APH0)
            {
                yield return ImgPool_APHAOnline.BuildImagePool(param_APHA, helper_APHA, p =>
                {
                    pool_APHA = p;
                });
            }
            else
            {
                yield return ImgPool_SMEM_CMEM_ATFO_VISE_Online.BuildImagePool(param, helper_SMEM_CMEM_ATFO_VISE, p =>
                {
                    pool = p;
                });
            }
            callback(pool_APHA, pool);
        }
        public static string APHA_REPORT_PROBLEM_AUTH = "AUTH_TOKEN_PLACEHOLDER";
    }

    /// <summary>
    /// Picks pause pictures. Image ids per category are fetched once and cached in static fields,
    /// handed out per category in the order MultiListShuffle leaves them, and for each chosen id
    /// the server is asked for a URL that is passed to a coroutine callback.
    /// </summary>
    public static class PauseImgHelper
    {
        #region [custom] pause pictures
        /// <summary>
        /// Request body for one picture's URL; at is filled only after the token check.
        /// </summary>
        private class GetPauseImgUrlRequestHelper
        {
            public string at;
            public string clientVer;
            public string ImgName;
        }

        // renews the shared access token of ImgHelper once it is older than 17 minutes
        private static IEnumerator refreshAtIfExpired()
        {
            // Performs the same handshake as getImgPool_ and writes to ImgHelper's fields, so a
            // token obtained here is reused by pool requests, and the other way round.
            DateTime requestTime = DateTime.Now;
            if ((requestTime - ImgHelper.atAge) <= new TimeSpan(0, 17, 0))
            {
                yield break;
            }

            bool requestFailed;
            WWW helloRequest;
            do {
                uint lcid = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional);
                uint digit0 = lcid % 10;
                lcid /= 10;
                uint digit1 = lcid % 10;
                lcid /= 10;
                uint digit2 = lcid % 10;
                lcid /= 20;

                DateTime utcNow = DateTime.UtcNow;
                uint remainingDays = (uint)utcNow.Day;

                ImgHelper.at = String.Format("{0:D2}", (uint)utcNow.Minute);
                StringBuilder minuteText = new StringBuilder(ImgHelper.at);
                minuteText[3 - ImgHelper.at.Length] = '0';
                uint minuteValue = UInt32.Parse(minuteText.ToString());

                string filler = String.Empty;
                while (remainingDays > 0)
                {
                    if (remainingDays > 8)
                    {
                        filler += "0x12ABFF";
                        remainingDays -= 8;
                    }
                    if (remainingDays % 3 == 0 && !String.IsNullOrEmpty(filler))
                    {
                        filler += "s+s";
                        remainingDays -= 3;
                    }
                    if (remainingDays > 0)
                    {
                        filler += " ";
                        remainingDays--;
                    }
                }

                uint token = 0;
                uint[] parts = new uint[] { (uint)filler.Length, (uint)utcNow.Hour, (uint)utcNow.Month, minuteValue, (uint)utcNow.Year };
                foreach (uint part in parts)
                {
                    token = (token << 5) | (token >> 27);
                    token ^= (((digit1 * part + digit0) * part + digit2) * part + lcid) * part - 5;
                    token &= 0x7FFFFFFF;
                }

                ImgHelper.at = String.Format("{0:X}", token);
                Dictionary<string, string> tokenHeaders = new Dictionary<string, string>();
                tokenHeaders.Add("hat", ImgHelper.at);
                tokenHeaders.Add("hacv", ClientVer.v);
                helloRequest = new WWW(APIServerAddrs.ImageServer() + "hello", null, tokenHeaders);
                yield return helloRequest;
                requestFailed = !string.IsNullOrEmpty(helloRequest.error);
                if (requestFailed) {
                    Debug.LogError("error: WWW(/hello) failed, retrying: " + helloRequest.error);
                    yield return new WaitForSeconds(2.0f);
                }
            } while (requestFailed);
            // requestTime is captured before any retry, so the 17-minute window counts from the
            // first attempt.
            ImgHelper.atAge = requestTime;
            ImgHelper.at = helloRequest.text;
        }
            
        /// <summary>
        /// The callback returns a coroutine, which is started on crSarter with the response's URL
        /// field; this coroutine does not wait for it to finish.
        /// </summary>
        private static IEnumerator getPauseImgUrl(string imgName,MonoBehaviour crSarter,Func<string,IEnumerator> doneCallback)
        {
            GetPauseImgUrlRequestHelper reqHelper = new GetPauseImgUrlRequestHelper();
            reqHelper.clientVer = ClientVer.v;
            reqHelper.ImgName = imgName;
            // at is read only after the refresh, so the request carries the server's reply rather
            // than the handshake value.
            yield return refreshAtIfExpired();
            reqHelper.at = ImgHelper.at;
            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getPauseImgUrl", reqHelper, resp =>
            {
                crSarter.StartCoroutine(doneCallback((string)resp["URL"]));
            });
        }

        /// <summary>
        /// Passing this as the category makes chooseRandomImg pick a random category on each call.
        /// </summary>
        public static readonly string ALL_CATEGORY = "__ALL__";

        /// <summary>
        /// These three fields are assigned together. A non-null imagesInCategories marks the cache
        /// as filled, and nothing in this file clears it.
        /// </summary>
        private static List<string> imageCats = null;
        private static Dictionary<string, List<string>> imagesInCategories = null;
        /// <summary>
        /// Current position in each category. List enumerators are structs, so an advanced copy has
        /// to be stored back here.
        /// </summary>
        private static Dictionary<string, List<string>.Enumerator> catergoryEnumerators = null;

        private class GetImgsInCatsRequestHelper
        {
            public string at;
            public string clientVer;
            public string lang;
        }

        /// <summary>
        /// Downloads only while the cache is empty; later calls run doneCallback straight away, so
        /// the language of the first request applies to all later ones.
        /// </summary>
        private static IEnumerator downloadCategoryList(HA_User user, Action doneCallback)
        {
            if (imagesInCategories != null)
            {
                doneCallback();
                yield break;
            }

            GetImgsInCatsRequestHelper reqHelper = new GetImgsInCatsRequestHelper();
            reqHelper.clientVer = ClientVer.v;
            if (user != null && user.patient != null)
            {
                reqHelper.lang = user.patient.speech;
            }
            else
            {
                reqHelper.lang = GlobalConst.GetSystemUnityLocale();
            }

            yield return refreshAtIfExpired();
            reqHelper.at = ImgHelper.at;

            // Results go into locals and are published together at the end, so chooseRandomImg
            // never sees a half-filled cache. A repeated name in CatNames makes Add throw.
            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getPauseImgs", reqHelper, resp => {

                Dictionary<string, List<string>> imagesInCategories_ = new Dictionary<string, List<string>>();
                List<string> imageCats_ = new List<string>();
                Dictionary<string, List<string>.Enumerator> catergoryEnumerators_ = new Dictionary<string, List<string>.Enumerator>();

                JsonData CatNames = resp["CatNames"];
                JsonData Cats = resp["Cats"];

                for (int i = 0; i < CatNames.Count; i++)
                {
                    string key = (string)CatNames[i];
                    imageCats_.Add(key);

                    List<string> imageIds = new List<string>();
                    imagesInCategories_.Add(key, imageIds);
                    // Every name in CatNames needs a list under Cats, or this lookup fails.
                    JsonData imagesInCat = Cats[key];
                    for (int j = 0; j < imagesInCat.Count; j++)
                    {
                        imageIds.Add((string)imagesInCat[j]);
                    }
                    imageIds.MultiListShuffle<string>();
                    // Each enumerator starts before the first id of its freshly reordered list.
                    catergoryEnumerators_.Add(key, imageIds.GetEnumerator());
                }
                imagesInCategories = imagesInCategories_;
                imageCats = imageCats_;
                catergoryEnumerators = catergoryEnumerators_;
                doneCallback();
            });
        }

        /// <summary>
        /// Needs downloadCategoryList to have filled the cache first.
        /// </summary>
        private static string chooseRandomImg(string category)
        {
            List<string> imgs_noShuffle = null;

            // ALL_CATEGORY, an unknown name and an empty category all fall through to random picks
            // until a non-empty category turns up, so at least one category must contain ids.
            if (category != ALL_CATEGORY)
            {
                imagesInCategories.TryGetValue(category, out imgs_noShuffle);
            }

            while (imgs_noShuffle == null || imgs_noShuffle.Count <= 0)
            {
                // The upper bound is exclusive, so the index always falls within imageCats.
                int newCatIdx = UnityEngine.Random.Range(0, imageCats.Count);
                category = imageCats[newCatIdx];
                imgs_noShuffle = imagesInCategories[category];
            }

            List<string>.Enumerator enumerator = catergoryEnumerators[category];
            // Once a category is used up, its list is reordered again and restarted, so each list
            // entry is returned once per pass.
            if (!enumerator.MoveNext())
            {
                imgs_noShuffle = imagesInCategories[category];
                imgs_noShuffle.MultiListShuffle();
                enumerator = imgs_noShuffle.GetEnumerator();
                enumerator.MoveNext();
            }
            // Stores the advanced struct copy back; without this, the next call would start from
            // the old position.
            catergoryEnumerators[category] = enumerator;

            return enumerator.Current;
        }

        /// <summary>
        /// Starts the URL lookup on coroutineStarter instead of yielding it, so this coroutine can
        /// finish before callback runs.
        /// </summary>
        public static IEnumerator getImgURL(string category, HA_User user, MonoBehaviour coroutineStarter, Func<string, IEnumerator> callback)
        {
            yield return downloadCategoryList(user, () =>
            {
                string imgID = chooseRandomImg(category);

                coroutineStarter.StartCoroutine(getPauseImgUrl(imgID, coroutineStarter, callback));

            });
        }
        #endregion

    }

}
