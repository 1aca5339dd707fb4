// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// APHATrainingSceneScript.cs (issue 13): HA_UI_Helpers stops the training's hint animation when a
/// picture is enlarged; this stand-in has no hint running.
/// </summary>
public class APHATrainingSceneScript : MonoBehaviour
{
    public void StopHintAnimation()
    {
    }
}
