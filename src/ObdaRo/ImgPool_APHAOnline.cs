/*
 * Fetches, for a list of words, the image ids and tile indexes the image server offers, then
 * downloads those tiles on demand. BuildImagePool posts the word list with language, child flag
 * and email, retrying every two seconds, and passes the reply to the private constructor. The
 * constructor builds one ImgTilesForWordOnline per word found in the reply, shuffling its pairs
 * unless the reply asks to keep order. Each ImgTilesForWordOnline hands out its pairs in sequence;
 * GetImageTiles takes the next batch, and DownloadImgTiles fetches each tile's URL and image using
 * the static token ImgHelper.at, refreshed through the hello endpoint.
 */
using HAExtensionMethods;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.Debug;

namespace ObdaRo
{

    /// <summary>
    /// A class for tile pools for one Word, holding the image id and tile index pairs still to be downloaded
    /// </summary>

    public class ImgTilesForWordOnline : ImgTilesForWord
    {
        /// <summary>
        /// Every pair for the word, in hand-out order; it is never consumed, so its count stays the
        /// full total.
        /// </summary>
        List<KeyValuePair<string, int>> imgIdAndTileIdxPairs;
        /// <summary>
        /// Cursor into imgIdAndTileIdxPairs, primed by the constructor so Current is the next pair
        /// to hand out.
        /// </summary>
        IEnumerator<KeyValuePair<string, int>> imgIdAndTileIdxPairsEnum;



        /// <summary>
        /// Returns the total number of pairs given to the constructor, not how many are left after
        /// GetImageTiles calls.
        /// </summary>
        public int GetImgTileCount()
        {
            return imgIdAndTileIdxPairs.Count;
        }


        /// <summary>
        /// Body of the api/getImg request; LitJson serializes its public fields by name, so
        /// renaming a field changes the JSON key the server receives.
        /// </summary>
        private class GetImgRequestHelper
        {
            public string id;
            public string lang;
            public int[] tiles;

            public string at;
            public string training;
            public string clientVer;
        }

        /// <summary>
        /// Runs as a nested coroutine of GetImageTiles and downloads one tile per pair, in list
        /// order, appending each finished tile to appendHere. One request object is reused and
        /// overwritten for each pair. Network errors are retried every two seconds with no limit.
        /// </summary>
        IEnumerator DownloadImgTiles(List<KeyValuePair<string, int>> imgIdAndTileIdxPairs, List<ImgTile> appendHere)
        {
            

            GetImgRequestHelper reqHelper = new GetImgRequestHelper();


            foreach (KeyValuePair<string, int> imgIdAndTileIdxPair in imgIdAndTileIdxPairs)
            {
                var imgId = imgIdAndTileIdxPair.Key;

                reqHelper.id = imgId;
                reqHelper.lang = "de-DE";
                reqHelper.training = GlobalConst.HA_TrainModule.APH0.ToString();
                reqHelper.clientVer = ClientVer.v;
                // One tile index per request, so the reply's first URL and tiles[0] belong
                // together below.
                reqHelper.tiles = new int[] { imgIdAndTileIdxPair.Value };

                WWW www;
                bool wwwFailed;
                do
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan timeAgeLimit = new TimeSpan(0, 17, 0);
                    // The token is refreshed when it is more than 17 minutes older than this pass;
                    // atAge is later set to dt, taken before the handshake.
                    if (dt - ImgHelper.atAge > timeAgeLimit)
                    {
                        WWW helloWWW;
                        bool helloWWWFailed;
                        do
                        {
                            // Builds a provisional token from the locale id and the UTC time: the
                            // id's units, tens and hundreds digits become seed3, seed2 and seed1,
                            // and the quotient after a further division by 20 becomes the constant
                            // term.
                            uint unityLcid = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional);
                            uint seed3 = unityLcid % 10;
                            unityLcid /= 10;
                            uint seed2 = unityLcid % 10;
                            unityLcid /= 10;
                            uint seed1 = unityLcid % 10;
                            unityLcid /= 20;
                            DateTime utcnow = DateTime.UtcNow;
                            uint seed6 = (uint)utcnow.Day;
                            uint seed0 = (uint)utcnow.Month;
                            uint seed5 = (uint)utcnow.Year;
                            uint seed4 = (uint)utcnow.Hour;
                            uint seed7 = (uint)utcnow.Minute;
                            // The minute is formatted to two digits and its second character set
                            // to '0'. For minute 47 this gives "47", then "40", then seed7 = 40.
                            ImgHelper.at = string.Format("{0:D2}", seed7);
                            StringBuilder atsb = new StringBuilder(ImgHelper.at);
                            atsb[3 - ImgHelper.at.Length] = '0';
                            seed7 = uint.Parse(atsb.ToString());
                            string seed8 = string.Empty;
                            // Only seed8's length is used later. The loop spends seed6 (the day of
                            // the month): 8 per long chunk while it is above 8, 3 per "s+s" when
                            // it is divisible by 3 and seed8 is non-empty, otherwise 1 per space.
                            // Day 5 gives " ", " ", then "s+s" at 3, so the length is 5.
                            while (seed6 > 0)
                            {
                                if (seed6 > 8)
                                {
                                    seed8 += "0x12ABFF";
                                    seed6 -= 8;
                                }
                                if (seed6 % 3 == 0 && !String.IsNullOrEmpty(seed8))
                                {
                                    seed8 += "s+s";
                                    seed6 -= 3;
                                }
                                if (seed6 > 0)
                                {
                                    seed8 += " ";
                                    seed6--;
                                }
                            }
                            uint atnum = 0;
                            foreach (uint seed in new uint[] { (uint)seed8.Length, seed4, seed0, seed7, seed5 })
                            {
                                // Each seed is mixed in by rotating atnum left 5 bits and XORing
                                // seed2*x^4 + seed3*x^3 + seed1*x^2 + unityLcid*x - 5, computed
                                // with unsigned wraparound; the mask keeps the result to 31 bits.
                                atnum = (atnum << 5 | atnum >> 27);
                                atnum ^= new Func<uint, uint, uint, uint, uint>((xx, aa, bb, dd) =>
                                {
                                    return (((aa * xx + bb) * xx + seed1) * xx + dd) * xx - 5u;
                                })(seed, seed2, seed3, unityLcid);
                                atnum &= 0x7FFFFFFF;
                            }
                            // The provisional token goes out as hex in the hat header; on success
                            // the reply text replaces it as the token sent to getImg.
                            ImgHelper.at = string.Format("{0:X}", atnum);
                            Dictionary<string, string> header = new Dictionary<string, string>
                            {
                                { "hat", ImgHelper.at },
                                { "hacv", ClientVer.v }
                            };
                            helloWWW = new WWW(APIServerAddrs.ImageServer() + "hello", null, header);
                            yield return helloWWW;
                            // Any non-empty error string counts as failure, and the handshake
                            // repeats after two seconds until it succeeds.
                            helloWWWFailed = !String.IsNullOrEmpty(helloWWW.error);
                            if (helloWWWFailed)
                            {
                                LogError("error: WWW(/hello) failed, retrying: " + helloWWW.error);
                                yield return new WaitForSeconds(2.0f);
                            }
                        } while (helloWWWFailed);
                        ImgHelper.atAge = dt;
                        ImgHelper.at = helloWWW.text;
                    }
                    // Copied on every attempt, so a retry after a refresh sends the current token.
                    reqHelper.at = ImgHelper.at;
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonMapper.ToJson(reqHelper));
                    Dictionary<string, string> headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
                    www = new WWW(APIServerAddrs.ImageServer() + "api/getImg", bytes, headers);
                    yield return www;
                    wwwFailed = !String.IsNullOrEmpty(www.error);
                    if (wwwFailed)
                    {
                        LogError("error: WWW(/api/getImg) failed, retrying: " + www.error);
                        yield return new WaitForSeconds(2.0f);
                    }
                } while (wwwFailed);
                JsonData obj;
                // A reply that is not JSON ends the whole loop through break, so later pairs are
                // not fetched and appendHere keeps only the tiles finished so far.
                try
                {
                    obj = JsonMapper.ToObject(www.text);
                }
                catch (Exception ex)
                {
                    LogError("error: DeJSON(/api/getImg) failed, retrying: " + ex.Message);
                    break;
                }
                // Only the first entry of urls is used.
                string imgUrl = (string)obj["urls"][0];
                ImgTile tile = new ImgTileOnline(new ImgSet_APHA(imgId), string.Empty, imgUrl, reqHelper.tiles[0]);
                // Waits for the tile's own download before adding it, so appendHere only receives
                // tiles whose download has finished.
                yield return tile.Download();
                appendHere.Add(tile);
            }
        }



        /// <summary>
        /// Image set for one tile: it reports the server image id, difficulty index -1 and the APH0
        /// training module.
        /// </summary>
        class ImgSet_APHA : ImgSet_Base
        {
            private string id;
            public override string GetId() { return id; }
            public override int GetDifficultyIdx() { return -1; }
            protected override GlobalConst.HA_TrainModule GetTrainModule() { return GlobalConst.HA_TrainModule.APH0; }
            public ImgSet_APHA(string _id)
            {
                id = _id;
            }
        }
        /// <summary>
        /// Takes the next numTilesToGet pairs, downloads them and passes the tiles to
        /// successCallback; a count of zero or less ends at once without calling it. Because the
        /// enumerator advances, consecutive calls hand out consecutive slices.
        /// </summary>
        public IEnumerator GetImageTiles(int numTilesToGet, Action<List<ImgTile>> successCallback)
        {
            if (numTilesToGet <= 0) { yield break; }

            List<ImgTile> resultList = new List<ImgTile>();
            List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
            for (int i = 0; i < numTilesToGet; i++)
            {
                // Current is read before MoveNext because the constructor already moved onto the
                // first pair.
                list.Add(imgIdAndTileIdxPairsEnum.Current);
                imgIdAndTileIdxPairsEnum.MoveNext();
            }
            yield return DownloadImgTiles(list, resultList);

            successCallback(resultList);
        }
        public ImgTilesForWordOnline(List<KeyValuePair<string, int>> _imgIdAndTileIdxPairs)
        {
            imgIdAndTileIdxPairs = _imgIdAndTileIdxPairs;
            imgIdAndTileIdxPairsEnum = imgIdAndTileIdxPairs.GetEnumerator();
            imgIdAndTileIdxPairsEnum.MoveNext();
        }
    }


    public class ImgPool_APHAOnline : ImgPool_APHA
    {
        /// <summary>
        /// Maps each requested word that the reply lists to its tile source; words absent from the
        /// reply have no entry.
        /// </summary>
        private Dictionary<string, ImgTilesForWord> tilesForAphasiaWord;
        /// <summary>
        /// Throws KeyNotFoundException for a word without an entry, so check hasImgsForWord first.
        /// </summary>
        public ImgTilesForWord forWord(string aphasiaWord)
        {
            return tilesForAphasiaWord[aphasiaWord];
        }
        public bool hasImgsForWord(string aphasiaWord)
        {
            return tilesForAphasiaWord.ContainsKey(aphasiaWord);
        }
        /// <summary>
        /// Expects doKeepListOrdering and imgs4words, which maps words to arrays of objects with id
        /// and idx. If parsing fails, the dictionary stays empty and no word has images. A word
        /// listed twice in aphasiaWords makes Add throw.
        /// </summary>
        private ImgPool_APHAOnline(string jsonInput, List<string> aphasiaWords)
        {
            tilesForAphasiaWord = new Dictionary<string, ImgTilesForWord>();
            JsonData mainObj;
            try
            {
                mainObj = JsonMapper.ToObject(jsonInput);
            }
            catch (Exception ex)
            {
                LogError("error: DeJSON failed, retrying: " + ex.Message);
                return;
            }
            bool keepListOrder = (bool)mainObj["doKeepListOrdering"];
            foreach (string aphasiaWord in aphasiaWords)
            {
                if (!((IDictionary)mainObj["imgs4words"]).Contains(aphasiaWord))
                    continue;
                JsonData jsonImgIdArray = mainObj["imgs4words"][aphasiaWord];
                List<KeyValuePair<string, int>> imgIdAndTileIdxPairs = new List<KeyValuePair<string, int>>();
                for (int i = 0; i < jsonImgIdArray.Count; i++)
                {
                    JsonData jsonImgIdAndTile = jsonImgIdArray[i];
                    imgIdAndTileIdxPairs.Add(new KeyValuePair<string, int>((string)jsonImgIdAndTile["id"], (int)jsonImgIdAndTile["idx"]));
                }

                if (!keepListOrder)
                {
                    imgIdAndTileIdxPairs.MultiListShuffle();
                }
                tilesForAphasiaWord.Add(aphasiaWord, new ImgTilesForWordOnline(imgIdAndTileIdxPairs));

            }
        }


        /// <summary>
        /// Language and child flag come from the patient when there is one, else from the system
        /// locale and false. The email is sent empty when it equals the user id's JSON value.
        /// </summary>
        new public static IEnumerator BuildImagePool(BuildImagePoolParams_APHA param, GetImgListRequestHelper_APHA request, Action<ImgPool_APHA> callback)
        {
            request.words = param.aphasiaWords.ToArray();
            request.region = String.Empty;
            request.clientVer = ClientVer.v;

            var patient = param.user.patient;
            if (patient != null)
            {
                request.lang = patient.speech;
                request.child = patient.isChild();
            }
            else
            {
                request.lang = GlobalConst.GetSystemUnityLocale();
                request.child = false;
            }
            var curUsrId = param.user.userID;

            var usrEmail = param.user.userEmail;
            if (usrEmail == curUsrId.ToJsonValue()) { request.usrEmail = String.Empty; }
            else { request.usrEmail = usrEmail; }

            // Yields one frame before the first request.
            yield return null;

            WWW imgListWWW;
            bool imgListWWWFailed;
            do
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonMapper.ToJson(request));
                Dictionary<string, string> headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
                imgListWWW = new WWW(APIServerAddrs.ImageServer() + "api/imgListAPHA", bytes, headers);
                yield return imgListWWW;
                imgListWWWFailed = !String.IsNullOrEmpty(imgListWWW.error);
                if (imgListWWWFailed)
                {
                    LogError("error: WWW(/api/imgListAPHA) failed, retrying: " + imgListWWW.error);
                    yield return new WaitForSeconds(2.0f);
                }
            } while (imgListWWWFailed);

            // Reached only after a response without error; the pool can still be empty if the body
            // does not parse.
            callback(new ImgPool_APHAOnline(imgListWWW.text, param.aphasiaWords));
        }
    }
}
