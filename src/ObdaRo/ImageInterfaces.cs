using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObdaRo
{
    /// <summary>Which image sets of a pool a request draws from, by whether every tile has a label.</summary>
    public enum ImageLabelStatus
    {
        All,
        WithCompleteLabels,
        WithoutCompleteLabels,
        // ATFO's image-image mode names these; they change only how labels are printed, so the pool
        // draws from all image sets for them.
        WithoutText = All,
        SwitchBetweenImageOrText = All
    }

    /// <summary>One image of the image server; ImgSet_Base implements it.</summary>
    public interface IImgSet
    {
        int GetDifficultyIdx();
        string GetId();
        IEnumerator setImgDifficulty(int newDiffiIdx, HA_User user, Action doneCallback);
        IEnumerator markImgAsCritical(string comment);
        IEnumerator doNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, int tileIdx, Action requestFinished);
    }

    /// <summary>One tile of an image, downloaded on demand; ImgTileOnline implements it.</summary>
    public interface ImgTile
    {
        Sprite GetSprite();
        string GetLabel();
        IImgSet GetParent();
        IEnumerator DoNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, Action requestFinished);
        IEnumerator Download();
        IEnumerator FreeDownloadedImage();
    }

    /// <summary>The tiles showing one aphasia word; ImgTilesForWordOnline implements it.</summary>
    public interface ImgTilesForWord
    {
        int GetImgTileCount();
        IEnumerator GetImageTiles(int numTilesToGet, Action<List<ImgTile>> successCallback);
    }

    /// <summary>The images for the aphasia words of an APHA session; ImgPool_APHAOnline implements it.</summary>
    public interface ImgPool_APHA
    {
        ImgTilesForWord forWord(string aphasiaWord);
        bool hasImgsForWord(string aphasiaWord);
    }

    /// <summary>The images of a SMEM, CMEM, ATFO or VISE session per difficulty; ImgPool_SMEM_CMEM_ATFO_VISE_Online implements it.</summary>
    public interface ImgPool_SMEM_CMEM_ATFO_VISE
    {
        bool DownloadNeededForGetImageTiles(int numTilesToGet, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage);
        IEnumerator GetImageTiles(int numTilesToGet, int numTilesToPreload, int difficultyIdx, ImageLabelStatus labelStatus, string patLanguage, Action<List<ImgTile>> successCallback, Action tooFewImagesCallback);
    }

    /// <summary>
    /// A list whose cyclic enumerator starts on the first element (callers read Current before
    /// MoveNext) and wraps around for ever.
    /// </summary>
    public class ListWithCyclicEnumerator<T> : List<T>
    {
        public IEnumerator<T> GetCyclicEnumerator()
        {
            var cyclic = Cycle();
            cyclic.MoveNext();
            return cyclic;
        }

        private IEnumerator<T> Cycle()
        {
            while (true)
                for (int i = 0; i < Count; i++)
                    yield return this[i];
        }
    }
}
