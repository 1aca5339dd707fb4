using UnityEngine;

/// <summary>
/// The brand's look, shared by every scene.
/// </summary>
public static class HABranding
{
    public static Color mainColor = new Color32(232, 170, 40, 255);
}
