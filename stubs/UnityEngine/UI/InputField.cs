// Stands in for the Unity engine's UI: InputField, the legacy text input (typed text is set through text).
namespace UnityEngine.UI
{
    public class InputField : TextInputField<Text, Text>
    {
        protected override void ShowOnLabel(Text label, string shown) { label.text = shown; }
    }
}
