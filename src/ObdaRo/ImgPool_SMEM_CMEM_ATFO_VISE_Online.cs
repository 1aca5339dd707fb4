/*
 * Builds a per-difficulty pool of image sets from the id list that the image server's imgList
 * endpoint returns, and hands out image tiles from that pool. BuildImagePool fills a request from
 * the user's patient data and posts it until it succeeds. It then constructs the pool from the
 * response text and passes the pool to a callback. The constructor sorts each listed id into
 * per-difficulty lists (all, with complete tile labels, without them), shuffles them unless told
 * not to, and sets up cyclic enumerators over them. GetImageTiles serves tiles from a preload list
 * or downloads them from the next image set, and keeps the tiles it returns in toFreeLater until
 * the next call frees them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using LitJson;
using UnityEngine;

namespace ObdaRo
{
    // Image Pool that requests its content from the Online JSON API called "imgList"
    public class ImgPool_SMEM_CMEM_ATFO_VISE_Online : ImgPool_SMEM_CMEM_ATFO_VISE
    {
        /// <summary>
        /// The position in this array is the difficulty index, and each name is also the key looked
        /// up under "ids" and "tileLblsOK" in the JSON response.
        /// </summary>
        static string[]/*!*/ SMEM_DIFFICULTY_NAMES = new string[] { "easy", "medium", "hard", "crazy" };
        /// <summary>
        /// VISE shares the same array instance, so it also gets four difficulties.
        /// </summary>
        static string[]/*!*/ VISE_DIFFICULTY_NAMES = SMEM_DIFFICULTY_NAMES;
        /// <summary>
        /// Eight names, so an ATFO pool gets eight entries in perDifficultyData.
        /// </summary>
        static String[]/*!*/ ATFO_DIFFICULTY_NAMES = new string[] { "D1", "D2", "D3", "D4", "D5", "D6", "D7", "D8" };

        /// <summary>
        /// Holds, for one difficulty, the image sets split by label status, each list with its own
        /// cyclic enumerator, plus the preload tile lists that GetImageTiles reuses across calls.
        /// The with-labels lists stay null when the module cannot have tile labels.
        /// </summary>
        private class PerDifficultyData
        {
            private ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> allImgs = new ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE>();
            /// <summary>
            /// The enumerators stay null until PrepareEnumerators finds a non-empty list;
            /// GetImageTiles reads a null enumerator as too few images.
            /// </summary>
            private IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> allImgsEnum = null;
            private ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> imgsWithLabels = null;
            private IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> imgsWithLabelsEnum = null;
            private ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> imgsWithoutLabels = new ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE>();
            private IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> imgsWithoutLabelsEnum = null;
            private List<ImgTile> allPreloadedTiles = new List<ImgTile>();
            private List<ImgTile> preloadedTileWithLabels = null;
            private List<ImgTile> preloadedTileWithoutLabels = new List<ImgTile>();

            /// <summary>
            /// Returns the stored enumerator itself, so advancing it in GetImageTiles moves the
            /// cycle for later calls too. Null for an empty category, for WithCompleteLabels when
            /// labels are not possible, and for unknown statuses.
            /// </summary>
            public IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> GetImgSetSrc(ImageLabelStatus labelStatus)
            {
                switch (labelStatus)
                {
                    case ImageLabelStatus.All:                  return this.allImgsEnum;
                    case ImageLabelStatus.WithCompleteLabels:   return this.imgsWithLabelsEnum;
                    case ImageLabelStatus.WithoutCompleteLabels:return this.imgsWithoutLabelsEnum;
                    default:                                    return null;
                };
            }
            /// <summary>
            /// Returns the live stored list, which GetImageTiles fills and clears in place; null
            /// for WithCompleteLabels when the module cannot have labels.
            /// </summary>
            public List<ImgTile> GetPreloadList(ImageLabelStatus labelStatus)
            {
                switch (labelStatus)
                {
                    case ImageLabelStatus.All: return this.allPreloadedTiles;
                    case ImageLabelStatus.WithCompleteLabels: return this.preloadedTileWithLabels;
                    case ImageLabelStatus.WithoutCompleteLabels: return this.preloadedTileWithoutLabels;
                    default: return null;
                };
            }

            /// <summary>
            /// Each set goes into allImgs and into exactly one label list; callers pass false
            /// whenever imgsWithLabels is null, because Add on that list would fail.
            /// </summary>
            public void AddToLists(ImgSet_SMEM_CMEM_ATFO_VISE/*!*/ ToAdd, bool ImgSetHasCompleteTileLabels)
            {
                this.allImgs.Add(ToAdd);
                if (ImgSetHasCompleteTileLabels) { this.imgsWithLabels.Add(ToAdd); }
                else { this.imgsWithoutLabels.Add(ToAdd); }
            }
            /// <summary>
            /// Each list is shuffled on its own, so the order in allImgs is independent of the
            /// order in the label lists; null and empty lists are skipped.
            /// </summary>
            public void ShuffleAllLists()
            {
                allImgs.MultiListShuffle();
                if (this.imgsWithoutLabels.Count > 0) { this.imgsWithoutLabels.MultiListShuffle(); }
                if ((this.imgsWithLabels != null) && (this.imgsWithLabels.Count > 0)) { this.imgsWithLabels.MultiListShuffle(); }
            }
            /// <summary>
            /// Called once per difficulty, after all sets are added and shuffled; a list that is
            /// empty at this point keeps a null enumerator.
            /// </summary>
            public void PrepareEnumerators()
            {
                if (this.allImgs.Count > 0) { this.allImgsEnum = this.allImgs.GetCyclicEnumerator(); }
                if (this.imgsWithoutLabels.Count > 0) { this.imgsWithoutLabelsEnum = this.imgsWithoutLabels.GetCyclicEnumerator(); }
                if ((this.imgsWithLabels != null) && (this.imgsWithLabels.Count > 0)) { this.imgsWithLabelsEnum = this.imgsWithLabels.GetCyclicEnumerator(); }
            }

            /// <summary>
            /// The flag decides whether the with-labels lists exist at all.
            /// </summary>
            public PerDifficultyData(bool trainingCanHaveTileLabels)
            {
                if (trainingCanHaveTileLabels)
                {
                    this.imgsWithLabels = new ListWithCyclicEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE>();
                    this.preloadedTileWithLabels = new List<ImgTile>();
                } else
                {
                    this.imgsWithLabels = null;
                    this.preloadedTileWithLabels = null;
                }
            }
        }
        /// <summary>
        /// Indexed by the difficulty index from the name arrays.
        /// </summary>
        private PerDifficultyData[] perDifficultyData; // num is 4 for SMEM, CMEM, 8 for ATFO
        /// <summary>
        /// Tiles handed to the last success callback. They are freed only at the start of the next
        /// GetImageTiles call, so the consumer can still use them until then.
        /// </summary>
        private List<ImgTile> toFreeLater;

        /// <summary>
        /// True when the stored preload list for this difficulty and status holds fewer tiles than
        /// requested; patLanguage plays no part.
        /// </summary>
        public bool DownloadNeededForGetImageTiles(int numTilesToGet, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage)
        {
            return (this.perDifficultyData[difficultyIdx].GetPreloadList(labelStatus).Count < numTilesToGet);
        }

        /// <summary>
        /// Coroutine. If the preload list holds enough tiles, the first numTilesToGet are returned
        /// and the rest are freed. Otherwise the next image set downloads the tiles. After
        /// successCallback, a positive numTilesToPreload refills a short preload list from the
        /// following set. Example: 5 preloaded tiles and a request for 3 returns tiles 0 to 2 and
        /// frees tiles 3 and 4. The list is then cleared, and 5 new tiles are preloaded.
        /// </summary>
        public IEnumerator GetImageTiles(int numTilesToGet, int numTilesToPreload, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage, Action<List<ImgTile>> successCallback, Action tooFewImagesCallback)
        {
            // Releases the tiles from the previous call first, which ends their lifetime before
            // new ones are handed out.
            foreach (ImgTile/*!*/ freeMe in this.toFreeLater)
            {
                yield return freeMe.FreeDownloadedImage();
            }
            this.toFreeLater.Clear();

            PerDifficultyData/*!*/ diffiData = perDifficultyData[difficultyIdx];
            // Download and return the number of requested tiles
            List<ImgTile>/*!*/ resultList = new List<ImgTile>();
            List<ImgTile>/*!*/ relevantPreloads = diffiData.GetPreloadList(labelStatus);
            // A request for 0 tiles always takes this branch, even with an empty preload list.
            if (relevantPreloads.Count >= numTilesToGet)
            {
                // preload covers request (tiles have same instance source in toFreeLater list, so use shallow copy here, since they only have to retain lifetime until their export to a file...)
                for (int cpyIdx = 0; cpyIdx < numTilesToGet; ++cpyIdx)
                {
                    resultList.Add(relevantPreloads[cpyIdx]);
                    toFreeLater.Add(relevantPreloads[cpyIdx]);
                }
                // free rest
                for (int cpyIdx = numTilesToGet; cpyIdx < relevantPreloads.Count; ++cpyIdx)
                {
                    yield return relevantPreloads[cpyIdx].FreeDownloadedImage();
                }
                // After this clear, the re-preload check below sees zero tiles on this path, so
                // any positive numTilesToPreload triggers a refill.
                relevantPreloads.Clear();
            } else
            {
                IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> anImgSetSrc = diffiData.GetImgSetSrc(labelStatus);
                // No set exists for this category, so neither successCallback nor the preload step
                // runs.
                if (anImgSetSrc == null) { tooFewImagesCallback.Invoke(); yield break; } // FreeImages later!
                // The set used is Current, and then the enumerator advances, so the next download
                // request uses the following set in the cycle.
                ImgSet_SMEM_CMEM_ATFO_VISE/*!*/ anImgSet = anImgSetSrc.Current;
                anImgSetSrc.MoveNext();
                yield return anImgSet.DownloadTiles(numTilesToGet, resultList, patLanguage);
                this.toFreeLater.AddRange(resultList); // new strategy: do not immediately free because of possible race condition with image loader... new: free later on
                // Drops the set's tile order, so a later download from the same set starts with a
                // fresh shuffle.
                anImgSet.ResetDownloads(); // if requested again, start over...
            }
            successCallback(resultList);

            // Maybe re-preload...
            if (numTilesToPreload > 0)
            {
                // On the preload path the list was just cleared, so this early exit happens only
                // after a direct download with the preloads still sufficient.
                if (relevantPreloads.Count >= numTilesToPreload) {
                    // Everything OK, Don't do anything;
                    yield break;
                }

                // else: preload is needed
                // Free previous preload's tiles
                foreach (ImgTile ditchMe in relevantPreloads)
                {
                    yield return ditchMe.FreeDownloadedImage();
                }
                relevantPreloads.Clear();

                // Now really preload...
                IEnumerator<ImgSet_SMEM_CMEM_ATFO_VISE> anImgSetSrc = diffiData.GetImgSetSrc(labelStatus);
                // Takes the set after the one just used for the request, so preloaded tiles come
                // from a different image than the returned ones whenever the cycle has more than
                // one set.
                ImgSet_SMEM_CMEM_ATFO_VISE/*!*/ anImgSet = anImgSetSrc.Current;
                anImgSetSrc.MoveNext();
                // Downloaded tiles go straight into the stored preload list and not into
                // toFreeLater; they are freed when served or replaced.
                yield return anImgSet.DownloadTiles(numTilesToPreload, relevantPreloads, patLanguage);
                anImgSet.ResetDownloads(); // if requested again, start over...
            }
        }

        /// <summary>
        /// CMEM is mapped to SMEM, so both share the four SMEM difficulty names. areaIndices lists
        /// the areas created per id: one for SMEM and ATFO, two for VISE.
        /// </summary>
        private ImgPool_SMEM_CMEM_ATFO_VISE_Online(String/*!*/ jsonInput, GlobalConst.HA_TrainModule trainModule)
        {
            if (trainModule == GlobalConst.HA_TrainModule.CMEM) { trainModule = GlobalConst.HA_TrainModule.SMEM; }
            bool trainingCanHaveTileLabels;
            string[] diffiNames;
            int[] areaIndices;
            switch (trainModule)
            {
                case GlobalConst.HA_TrainModule.ATFO:
                    // ATFO gets information from the same set
                    diffiNames = ATFO_DIFFICULTY_NAMES;
                    trainingCanHaveTileLabels = true;
                    areaIndices = new int[] { 0 };
                    break;
                case GlobalConst.HA_TrainModule.SMEM:
                    // SMEM gets information from the same set
                    diffiNames = SMEM_DIFFICULTY_NAMES;
                    trainingCanHaveTileLabels = true;
                    areaIndices = new int[] { 0 };
                    break;
                case GlobalConst.HA_TrainModule.VISE:
                    // VISE img pool params
                    diffiNames = VISE_DIFFICULTY_NAMES;
                    trainingCanHaveTileLabels = false;
                    // Each VISE id therefore yields two image sets, one for area 0 and one for
                    // area 1.
                    areaIndices = new int[] { 0, 1 };
                    break;
                default: throw new NotImplementedException();
            }

            this.toFreeLater = new List<ImgTile>();
            // Made before parsing, so that an answer that is not JSON leaves a pool with no images,
            // whose tile requests report too few images.
            this.perDifficultyData = new PerDifficultyData[diffiNames.Length];
            for (int diffiIdx = 0; diffiIdx < diffiNames.Length; ++diffiIdx)
            {
                this.perDifficultyData[diffiIdx] = new PerDifficultyData(trainingCanHaveTileLabels);
            }

            JsonData/*!*/ idsBJSON = null;
            try
            {
                idsBJSON = JsonMapper.ToObject(jsonInput);
            }
            catch (Exception e)
            {
                Debug.LogError("error: DeJSON failed, retrying: " + e.Message);
                // Leaves every enumerator null, so each tile request from this pool calls
                // tooFewImagesCallback.
                return;
            }
            // When false, each difficulty's lists are shuffled after filling; when true, the
            // server's order is kept.
            bool doKeepListOrdering = (bool)idsBJSON["doKeepListOrdering"];

            // Take the per-difficulty key values (string[]) and store the according values (id list) in this.ids => leave original API and make it comprehensible in the iPool
            int difficultyIdx = 0;
            foreach (String diffiName in diffiNames)
            {
                // Expected shape: ids.<name> is an array of id strings, and tileLblsOK.<name> is a
                // bool array running parallel to it by index.
                JsonData/*!*/ difficultIDs = idsBJSON["ids"][diffiName];
                JsonData/*!*/ tileLblsOKarr = idsBJSON["tileLblsOK"][diffiName];

                PerDifficultyData diffiData = this.perDifficultyData[difficultyIdx];

                for (int idIdx = 0; idIdx < difficultIDs.Count; ++idIdx)
                {
                    foreach (int areaIdx in areaIndices)
                    {
                        // Because of the short-circuit &&, tileLblsOKarr is never indexed for
                        // VISE, and every VISE set goes into the without-labels list.
                        diffiData.AddToLists(
                            new ImgSet_SMEM_CMEM_ATFO_VISE(
                                (string)difficultIDs[idIdx],
                                trainModule,
                                difficultyIdx,
                                areaIdx),
                            (trainingCanHaveTileLabels && ((bool)tileLblsOKarr[idIdx] == true))
                        );
                    }
                }
                if (!doKeepListOrdering) { diffiData.ShuffleAllLists(); }
                diffiData.PrepareEnumerators();
                // Keeps the index in step with the order of diffiNames, which is the order the
                // sets store as their difficulty.
                difficultyIdx++;
            }
        }

        /// <summary>
        /// Coroutine. It changes param.trainModule from CMEM to SMEM in place, so the caller sees
        /// that change. It throws for any module other than SMEM, ATFO or VISE, before any request
        /// is sent.
        /// </summary>
        public static IEnumerator BuildImagePool(BuildImagePoolParams_SMEM_CMEM_ATFO_VISE/*!*/ param, GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE request, Action<ImgPool_SMEM_CMEM_ATFO_VISE> callback)
        {
            if (param.trainModule == GlobalConst.HA_TrainModule.CMEM) { param.trainModule = GlobalConst.HA_TrainModule.SMEM; }
            if (param.trainModule != GlobalConst.HA_TrainModule.SMEM &&
                param.trainModule != GlobalConst.HA_TrainModule.ATFO &&
                param.trainModule != GlobalConst.HA_TrainModule.VISE)
            {
                throw new Exception("unsupported train module " + param.trainModule.ToString());
            }

            // Region is always sent empty.
            request.region = String.Empty;
            request.clientVer = ClientVer.v;
            request.training = param.trainModule.ToString();

            HA_User/*!*/ hauser = param.user;
            // Language and child flag come from the patient when there is one; otherwise the
            // system locale is used and child is false.
            if (hauser.patient != null)
            {
                request.lang = hauser.patient.speech;
                request.child = hauser.patient.isChild();
            }
            else
            {
                request.lang = GlobalConst.GetSystemUnityLocale();
                request.child = false;
            }
            // An email equal to the user id's JSON value is sent as an empty string.
            if (hauser.userEmail == hauser.userID.ToJsonValue())
            {
                // dummy email generated from user ID
                request.usrEmail = String.Empty;
            }
            else
            {
                request.usrEmail = hauser.userEmail;
            }

            request.contentCats = new List<string>();
            int themeIdx = 0;
            // themeChoice is read as a string of '0' and '1' characters; a '1' at position i adds
            // theme name i. For example, "0101" adds names 1 and 3, and an empty string adds none.
            String patThemes = (hauser.patient != null) ? hauser.patient.themeChoice : String.Empty; // e.g. 000000011010000
            for (int arrIdx = 0; arrIdx < patThemes.Length; ++arrIdx)
            {
                if (patThemes[arrIdx] == '1')
                {
                    request.contentCats.Add(GlobalConst.API_SERVER_THEME_NAMES[themeIdx]);
                }
                ++themeIdx;
            }

            // Null lists become empty lists, so the request always serializes both as arrays.
            request.requiredFreeTextImageProps = ((param.requiredFreeTextImageProps == null) ?
                new List<string>() : param.requiredFreeTextImageProps);
            request.disallowedFreeTextImageProps = ((param.disallowedFreeTextImageProps == null) ?
                new List<string>() : param.disallowedFreeTextImageProps);
            
            yield return null; // wait one frame before sending request
            
            WWW/*!*/ www;
            Boolean wwwFailed;
            // Retries every 2 seconds without limit until the request returns no error, rebuilding
            // the body and headers on each attempt.
            do
            {
                byte[]/*!*/ reqPostData = System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(request));
                Dictionary<String, String>/*!*/ headers = new Dictionary<String, String>();
                headers.Add("Content-Type", "application/json");
                www = new WWW(APIServerAddrs.ImageServer() + "api/imgList", reqPostData, headers);
                yield return www;
                wwwFailed = !String.IsNullOrEmpty(www.error);
                if (wwwFailed)
                {
                    Debug.LogError("error: WWW(/api/imgList) failed, retrying: " + www.error);
                    yield return new WaitForSeconds(2);
                }
            } while (wwwFailed);

            // A response body that is not JSON still yields a pool, one with no image sets.
            callback(new ImgPool_SMEM_CMEM_ATFO_VISE_Online(www.text, param.trainModule)); // created object is in return param; returned via CB
        }
    }

    /// <summary>
    /// Serialized by JsonMapper into the imgList POST body, so the field names are the JSON keys.
    /// </summary>
    [Serializable]
    public class GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE
    {
        // yeah, whatever; currently not in use on the server (could even contain more auth'ing, such as ID, for future security add-ons)
        public string/*!*/ at;
        public string/*!*/ clientVer; // max. 10 chars
        public string/*!*/ training; // max. 16 chars
        public string/*!*/ lang; // max. 30 chars: BCP 47, RFC 5646, or LCID int-in-dec
        public string/*!*/ region;
        public string/*!*/ usrEmail;
        public Boolean/*!*/ child;
        public List<String>/*!*/ contentCats;
        public List<String>/*!*/ requiredFreeTextImageProps;
        public List<String>/*!*/ disallowedFreeTextImageProps;
    }

    // Parameters for building an imgpool (war nur ein struct in ATFO, daher jetzt seperate Datei. Weitere Flags (e.g., region:="de")
    public class BuildImagePoolParams_SMEM_CMEM_ATFO_VISE
    {
        /// <summary>
        /// Must not be null; its patient may be null.
        /// </summary>
        public HA_User/*!*/ user;
        public GlobalConst.HA_TrainModule trainModule;
        /// <summary>
        /// Either list may be null; BuildImagePool sends empty lists instead.
        /// </summary>
        public List<String> requiredFreeTextImageProps, disallowedFreeTextImageProps;
    }
}
