/*
 * Represents one image, given by its id, difficulty and area, from which tiles are downloaded in a
 * shuffled order. FillShuffledTileIndicesIfNeeded builds that order on first use, and
 * DownloadTiles takes the next indices from it. DownloadTiles also renews the token kept in
 * ImgHelper when needed and posts to getImg until it succeeds. It then creates and downloads one
 * ImgTileOnline per index into the caller's list. ResetDownloads discards the order, so the next
 * download reshuffles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using LitJson;
using UnityEngine;

namespace ObdaRo
{
    public class ImgSet_SMEM_CMEM_ATFO_VISE : ImgSet_Base
    {
        /// <summary>
        /// CMEM is stored as SMEM by the constructor.
        /// </summary>
        private GlobalConst.HA_TrainModule trainModule;
        private String id;
        private int difficultyIdx;
        private int areaIdx;
        /// <summary>
        /// Null until the first DownloadTiles. The enumerator keeps its position across
        /// DownloadTiles calls until ResetDownloads, so repeated calls without a reset continue the
        /// same order.
        /// </summary>
        private List<int> shuffledTileIndices;
        private IEnumerator<int> shuffledTileIndicesEnum;

        protected override GlobalConst.HA_TrainModule GetTrainModule() { return trainModule; }
        public override String GetId() { return id; }
        public override int GetDifficultyIdx() { return difficultyIdx; }

        /// <summary>
        /// Body of the getImg POST; the field names become the JSON keys.
        /// </summary>
        [Serializable]
        private class GetImgRequestHelper
        {
            public string/*!*/ id;
            public string/*!*/ lang;
            public int/*!*/[] tiles;
            public string/*!*/ at;
            public string/*!*/ training;
            public string/*!*/ clientVer;
        }

        /// <summary>
        /// Coroutine that appends the downloaded tiles to listToFill and leaves the list unchanged
        /// if the response cannot be parsed.
        /// </summary>
        public IEnumerator DownloadTiles(int numTilesToDownload, List<ImgTile>/*!*/ listToFill, String/*!*/ patLanguage)
        {
            FillShuffledTileIndicesIfNeeded();
            GetImgRequestHelper/*!*/ reqHelper = new GetImgRequestHelper();
            reqHelper.id = this.id;
            reqHelper.lang = patLanguage;
            reqHelper.training = this.trainModule.ToString();
            reqHelper.clientVer = ClientVer.v;
            reqHelper.tiles = new int[numTilesToDownload];
            // Example: SMEM has 16 indices, so a request for 5 takes the first five of the
            // shuffled order, and a second call without a reset takes the next five.
            for (int i = 0; i < reqHelper.tiles.Length && this.shuffledTileIndicesEnum.MoveNext(); ++i)
            {
                reqHelper.tiles[i] = this.shuffledTileIndicesEnum.Current;
            }
            WWW www;
            bool wwwFailed;
            do
            {
                // generate/renew API token if needed
                DateTime now = DateTime.Now;
                // The token's age is measured against the static ImgHelper.atAge in local time, so
                // all image sets share one token and one renewal time.
                TimeSpan tolerance = new TimeSpan(0, 17, 0); // token is renewed after 17 minutes
                if (now - ImgHelper.atAge > tolerance)
                {
                    bool helloWWWFailed;
                    WWW/*!*/ helloWWW;
                    // Computes a value from the system locale and the current UTC time and sends
                    // it with the client version to the hello endpoint. Failures are retried every
                    // 2 seconds without limit.
                    do
                    {
                        // derive numeric constants from the decimal digits of an LCID
                        uint/*!*/ curLCID = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional);
                        uint/*!*/ c = curLCID % 10; curLCID /= 10;
                        uint a = curLCID % 10; curLCID /= 10;
                        uint b = curLCID % 10; curLCID /= 20;
                        DateTime/*!*/ utcNow = DateTime.UtcNow;
                        uint d = (uint)utcNow.Day;
                        uint e = (uint)utcNow.Month;
                        uint f = (uint)utcNow.Year;
                        uint g = (uint)utcNow.Hour;
                        uint h = (uint)utcNow.Minute;
                        ImgHelper.at = String.Format("{0:D2}", h);
                        System.Text.StringBuilder/*!*/ firstChar = new System.Text.StringBuilder(ImgHelper.at);
                        firstChar[3 - ImgHelper.at.Length] = '0';
                        h = uint.Parse(firstChar.ToString());
                        String/*!*/ allWords = String.Empty;
                        while (d > 0)
                        {
                            if (d > 8)
                            {
                                allWords += "0x12ABFF";
                                d -= 8;
                            }
                            if ((d % 3 == 0) && !String.IsNullOrEmpty(allWords))
                            {
                                allWords += "s+s";
                                d -= 3;
                            }
                            if (d > 0)
                            {
                                allWords += " ";
                                d -= 1;
                            }
                        }
                        // for x in {allWords.Length, g, e, h, f}: z = (((aa*x+bb)*x+b)*x+dd)*x-5
                        Func<uint, uint, uint, uint, uint>/*!*/ CombinedAlgorithmStep = (x, aa, bb, dd) => (((aa * x + bb) * x + b) * x + dd) * x - 5;
                        uint k = 0;
                        UInt32[]/*!*/ uintArr = {(uint)allWords.Length, g, e, h, f};
                        foreach (UInt32 x in uintArr)
                        {
                            k = (k << 5) | (k >> (32 - 5));
                            k ^= CombinedAlgorithmStep(x, a, c, curLCID);
                            k &= 0x7FFFFFFF;
                        }
                        ImgHelper.at = String.Format("{0:X}", k);


                        Dictionary<String, String>/*!*/ helloWWWHeaders = new Dictionary<String, String>();
                        helloWWWHeaders.Add("hat", ImgHelper.at);
                        helloWWWHeaders.Add("hacv", ClientVer.v);
                        helloWWW = new WWW(APIServerAddrs.ImageServer() + "hello", null, helloWWWHeaders);
                        yield return helloWWW;
                        helloWWWFailed = !String.IsNullOrEmpty(helloWWW.error);
                        if (helloWWWFailed)
                        {
                            Debug.LogError("error: WWW(/hello) failed, retrying: " + helloWWW.error);
                            yield return new WaitForSeconds(2);
                        }
                    } while (helloWWWFailed);
                    // save new token
                    ImgHelper.atAge = now;
                    // The hello response body replaces the computed value as the token, and atAge
                    // records the time taken before this renewal began.
                    ImgHelper.at = helloWWW.text;
                }
                // The renewal check runs again on every getImg retry, so a retry after a long
                // outage picks up a fresh token.
                reqHelper.at = ImgHelper.at;

                byte[]/*!*/ reqPostData = System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(reqHelper));
                Dictionary<String, String>/*!*/ headers = new Dictionary<String, String>();
                headers.Add("Content-Type", "application/json");
                www = new WWW(APIServerAddrs.ImageServer() + "api/getImg", reqPostData, headers); // WWW must have postData. It cannot be null when headers are given and a post transaction is to be executed
                yield return www;
                wwwFailed = !String.IsNullOrEmpty(www.error);
                if (wwwFailed)
                {
                    Debug.LogError("error: WWW(/api/getImg) failed, retrying: " + www.error);
                    yield return new WaitForSeconds(2);
                }
            } while (wwwFailed);

            JsonData/*!*/ getImgResBJSON = null;
            try
            {
                getImgResBJSON = JsonMapper.ToObject(www.text);
            }
            catch (Exception e)
            {
                Debug.LogError("error: DeJSON(/api/getImg) failed, retrying: " + e.Message);
                // On an unparsable body listToFill gets nothing, so the caller ends up with fewer
                // tiles than requested.
                yield break; // no infinite loop; just bail
            }

            JsonData/*!*/ tileLabelsArr = getImgResBJSON["tileLabels"];
            JsonData/*!*/ tileURLArr = getImgResBJSON["urls"];

            List<ImgTile>/*!*/ resultingTiles = new List<ImgTile>();
            for (int arrIdx = 0; arrIdx < reqHelper.tiles.Length; ++arrIdx)
            {
                // Labels are indexed by tile index, URLs by position in the request. For tiles [7,
                // 3], the labels come from entries 7 and 3 and the URLs from entries 0 and 1.
                String tileLbl = (String)tileLabelsArr[reqHelper.tiles[arrIdx]];
                if (String.IsNullOrEmpty(tileLbl))
                {
                    // An empty label is replaced by placeholder text that includes the tile's
                    // position in the request.
                    tileLbl = "Placeholder (Prioritätsbild?) " + arrIdx;
                }
                String tileURL = (String)tileURLArr[arrIdx];

                ImgTile/*!*/ tile = new ImgTileOnline(this, tileLbl, tileURL, reqHelper.tiles[arrIdx]);
                // Tiles are downloaded one after another, each waiting for the previous one.
                yield return tile.Download();
                resultingTiles.Add(tile);
            }
            // The caller's list receives the tiles only after every one of them has been
            // downloaded.
            listToFill.AddRange(resultingTiles);
        }

        /// <summary>
        /// Also called by the constructor, so every new set starts with no order.
        /// </summary>
        public void ResetDownloads()
        {
            this.shuffledTileIndices = null;
            this.shuffledTileIndicesEnum = null;
        }

        private void FillShuffledTileIndicesIfNeeded()
        {
            // An existing order is kept, which lets successive downloads continue through it.
            if (this.shuffledTileIndices != null) { return; }
            List<int> permutedAreaBaseIdxs;
            switch (this.trainModule)
            {
                case GlobalConst.HA_TrainModule.ATFO:
                case GlobalConst.HA_TrainModule.SMEM:
                    // original idea for SMEM: base idxs are area base idxs: = 4x4 tiles = 16
                    // shuffle this array
                    permutedAreaBaseIdxs = new List<int>{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
                    break;
                case GlobalConst.HA_TrainModule.VISE:
                    // to be used for VISE: 2 tiles per base idx, 9 base idxs per area
                    if (this.areaIdx == 0)
                    {
                        // left area; use even base idxs below 18
                        permutedAreaBaseIdxs = new List<int> { 0, 2, 4, 6, 8, 10, 12, 14, 16 };
                    }
                    else
                    {
                        // right area; use even base idxs from 18 on
                        permutedAreaBaseIdxs = new List<int> { 18, 20, 22, 24, 26, 28, 30, 32, 34 };
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Shuffles the list in place.
            HAExtensions.MultiListShuffle(permutedAreaBaseIdxs); // shuffle base idxs
            List<int>/*!*/ shuffledTileIndices;
            switch (this.trainModule)
            {
                case GlobalConst.HA_TrainModule.ATFO:
                case GlobalConst.HA_TrainModule.SMEM:
                    // SMEM and ATFO use the 16 shuffled indices directly.
                    shuffledTileIndices = permutedAreaBaseIdxs;
                    break;
                case GlobalConst.HA_TrainModule.VISE:
                    // create new numbers list; take base idxs in order, but insert between them the "next" base idx
                    shuffledTileIndices = new List<int>();
                    // Each even base index is followed by its odd partner, so pairs stay adjacent.
                    // For example, a shuffled [4, 0, …] gives [4, 5, 0, 1, …]: 18 indices per
                    // area, covering 0 to 17 for area 0 and 18 to 35 for area 1.
                    foreach (int baseIdx in permutedAreaBaseIdxs)
                    {
                        shuffledTileIndices.Add(baseIdx);
                        shuffledTileIndices.Add(baseIdx + 1);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // create enumerator over base idxs
            this.shuffledTileIndices = shuffledTileIndices;
            this.shuffledTileIndicesEnum = this.shuffledTileIndices.GetEnumerator();
        }

        /// <summary>
        /// Maps CMEM to SMEM and throws for any other module than SMEM, ATFO or VISE.
        /// </summary>
        public ImgSet_SMEM_CMEM_ATFO_VISE(string id, GlobalConst.HA_TrainModule trainModule, int diffiIdx, int areaIdx)
        {
            if (trainModule == GlobalConst.HA_TrainModule.CMEM) { trainModule = GlobalConst.HA_TrainModule.SMEM; }
            if (trainModule != GlobalConst.HA_TrainModule.SMEM &&
                trainModule != GlobalConst.HA_TrainModule.ATFO &&
                trainModule != GlobalConst.HA_TrainModule.VISE)
            {
                throw new Exception("unsupported train module " + trainModule.ToString());
            }
            this.id = id;
            this.trainModule = trainModule;
            this.difficultyIdx = diffiIdx;
            this.areaIdx = areaIdx;

            // Leaves the tile order null, so the first DownloadTiles shuffles a fresh one.
            this.ResetDownloads();
        }
    }
}
