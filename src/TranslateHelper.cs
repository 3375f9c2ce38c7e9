namespace ComputerUsageTracker
{
    /// <summary>
    /// Looks up the text shown on the screens. English is the built-in language, so the text is
    /// given back as it is.
    /// </summary>
    public static class TranslateHelper
    {
        public static string Translate(string text)
        {
            return text;
        }
    }
}
