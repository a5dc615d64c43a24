namespace BeldeLix.Console.Resources.Texts
{
    /// <summary>
    /// Translated texts of one language, found by their id.
    /// </summary>
    public interface IText
    {
        /// <summary>
        /// Text of the id, formatted with the arguments given.
        /// </summary>
        string GetText(string pstrTextId, params object[] pArgs);

        /// <summary>
        /// Language of the texts.
        /// </summary>
        string GetLang();
    }
}
