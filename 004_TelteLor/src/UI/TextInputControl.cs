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
    }
}
