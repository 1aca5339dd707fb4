// Stands in for TMPro (TextMesh Pro): TMP_InputField (typed text is set through text).
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : TextInputField<TMP_Text, TextMeshProUGUI>
    {
        protected override void ShowOnLabel(TMP_Text label, string shown) { label.text = shown; }
    }
}
