namespace L10N
{
    /// <summary>
    /// An argument named in the text, with the marks of its option block ("1-" for "[1-]").
    /// </summary>
    public class Parameter
    {
        public Parameter(MadlibArg a_value)
        {
            Value = a_value;
            Options = a_value.GetOptionBlock().Trim('[', ']');
        }

        public MadlibArg Value { get; private set; }
        public string Options { get; private set; }

        public bool HasOptions
        {
            get { return Options.Length > 0; }
        }
    }
}
