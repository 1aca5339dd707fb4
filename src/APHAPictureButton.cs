/*
 * HeadAppButton variant that also holds a picture name, its ImgTilesForWord, a download flag and a
 * list of ImgTile entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class APHAPictureButton : HeadAppButton
{
    public string pictureName;
    public ObdaRo.ImgTilesForWord pictures;
    public bool allPicturesDownloadedAlready = false;
    public List<ObdaRo.ImgTile> imgTiles = new List<ObdaRo.ImgTile>();

}
