/// <summary>
/// The label helpers, in their own part so the rest builds without the localization types.
/// </summary>
public static partial class UIUtils
{
    public static void SetText(LocalizedText a_field, LocalizationText a_text)
    {
        if (a_field != null)
        {
            a_field.m_text = a_text;
            a_field.RefreshText();
        }
    }

    /// <summary>
    /// Sets one madlib argument of the label; with a_refresh false the caller refreshes the text
    /// itself once all arguments are in.
    /// </summary>
    public static void SetMadlibArgs<T>(LocalizedText a_field, string a_key, T a_value, bool a_refresh = true)
    {
        if (a_field == null)
        {
            return;
        }

        a_field.m_madLibs.AddArg(a_key, a_value);
        if (a_refresh)
        {
            a_field.RefreshText();
        }
    }
}
