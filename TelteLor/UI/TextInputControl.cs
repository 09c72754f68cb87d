using UnityEngine;

namespace TelteLor.UI
{
    // Editor text input (no touch keyboard), shown on the TextLabel beside it.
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
            GetComponent<TextLabel>().SetText(s);
        }

        // While enabled, what is typed this frame: characters append, a backspace removes one.
        void Update()
        {
            foreach (char c in Input.inputString)
                SetText(c != '\b' ? text + c : text.Substring(0, System.Math.Max(0, text.Length - 1)));
        }
    }
}
