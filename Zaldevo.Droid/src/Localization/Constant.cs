namespace Core.Localization
{
    /// <summary>
    /// Keys the head's views use when they ask the text provider for a text.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// Namespace key of the head's texts; the text provider reads them all from Texts.resx.
        /// </summary>
        public const string Localization_Namespace = "Zaldevo.Droid";
    }
}
