namespace L10N
{
    /// <summary>
    /// One option of an option block: its text and the marks of its bracket ("1" singular, "-"
    /// negative; none for the option taken when no other fits).
    /// </summary>
    public class OptionData
    {
        public OptionData(string a_text, string a_params)
        {
            Text = a_text ?? string.Empty;
            Params = a_params ?? string.Empty;
        }

        public string Text { get; private set; }
        public string Params { get; private set; }
    }
}
