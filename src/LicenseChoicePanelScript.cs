using UnityEngine;
using UnityEngine.UI;

public class LicenseChoicePanelScript : MonoBehaviour
{
    public Text moduleDescriptionText;
    public Text clickText;
    public Text alreadyPaidText;
    public Image checkImage;

	[SerializeField]
	private Sprite greenCheck;
	[SerializeField]
	private Sprite redCheck;
	public GlobalConst.HA_ModuleGroups licenseGroup;


	// property PanelIsChecked --------------------------------------------------------------------
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="T:licenseChoicePanelScript"/>
	/// panel is checked. 
	/// </summary>
	/// <value><c>true</c> if is checked; otherwise, <c>false</c>.</value>
	public bool PanelIsChecked
	{
		// Reads as checked only when the check image is active in the hierarchy and shows the
		// green sprite; an inactive panel is never checked.
		get
		{
			return ( checkImage.gameObject.activeInHierarchy && ( checkImage.sprite == greenCheck ) );
		}
		// Setting does not activate the check image, so a set value only reads back true once that
		// image is active.
		set
		{
			if ( value )
			{
				this.checkImage.sprite = greenCheck;
				// The click hint names the action a click would perform, the opposite of the
				// current state.
				this.clickText.text = TextParser.Instance.GetValue( "Click to uncheck", -1 );
			}
			else
			{
				this.checkImage.sprite = redCheck;
				this.clickText.text = TextParser.Instance.GetValue( "Click to check", -1 );
			}
		}
	}
}
