using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The brand's look, shared by every scene.
/// </summary>
public static class HABranding
{
    public static Color mainColor = new Color32(232, 170, 40, 255);

    /// <summary>The difficulties of a module's startup buttons, in their order (EYEW's street scenes switch on them).</summary>
    public const int DIFFICULTY_EASY = 0;
    public const int DIFFICULTY_MEDIUM = 1;
    public const int DIFFICULTY_HARD = 2;

    /// <summary>The brand's vertical logo (the module choice shows the advert tab beside it).</summary>
    public static string verticalLogoName = "/HeadAppLogoTopDown";

    /// <summary>A selectable shows the brand colour when highlighted or selected.</summary>
    public static void BrandSelectable(Selectable selectable)
    {
        ColorBlock colors = selectable.colors;
        colors.highlightedColor = mainColor;
        colors.selectedColor = mainColor;
        selectable.colors = colors;
    }

    /// <summary>Brands every selectable of the scene, hidden ones too.</summary>
    public static void BrandScene()
    {
        foreach (Selectable selectable in HAExtensionMethods.HAExtensions.FindObjectsOfTypeAll<Selectable>())
        {
            BrandSelectable(selectable);
        }
    }
}
