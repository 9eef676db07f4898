namespace LormeVexServer.Install
{
    /// <summary>
    /// Helpers for checking generated and typed-in strings.
    /// </summary>
    public static class Generate
    {
        /// <summary>
        /// Returns true if the text contains at least one of the characters of the character set.
        /// </summary>
        /// <param name="text">The text to search.</param>
        /// <param name="charSet">The characters to look for.</param>
        public static bool Contains(string text, string charSet)
        {
            return text.IndexOfAny(charSet.ToCharArray()) >= 0;
        }
    }
}
