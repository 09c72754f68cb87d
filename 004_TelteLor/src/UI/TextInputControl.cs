using UnityEngine;

namespace TelteLor.UI
{
    // The text of an input field in the editor, where no touch keyboard exists; shown on the
    // TextLabel beside it.
    public class TextInputControl : BaseControl
    {
        string text = string.Empty;

        public string GetText()
        {
            return text;
        }

        public void SetText(string s)
        {
            text = s;
            TextLabel label = GetComponent<TextLabel>();
            if (label != null)
                label.SetText(s);
        }
    }
}
