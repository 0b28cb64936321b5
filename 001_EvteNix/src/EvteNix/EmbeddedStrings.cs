namespace EvteNix
{
    /// <summary>
    /// The code's hidden string table. Its contents are not shipped with this build: every lookup
    /// answers an empty string, so GS1 input is always read in its parenthesised form.
    /// </summary>
    internal static class EmbeddedStrings
    {
        public static string Lookup(string table, int key)
        {
            return "";
        }
    }
}
