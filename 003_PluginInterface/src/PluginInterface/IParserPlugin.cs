using Logic;

namespace PluginInterface
{
    /// <summary>
    /// Reads the author page of one web library site.
    /// </summary>
    public interface IParserPlugin
    {
        /// <summary>
        /// The author with his texts, or null when the page is not one this parser knows.
        /// </summary>
        Author Parse(string url, string page);

        string GetName();

        /// <summary>
        /// A name fit for a folder of the text cache.
        /// </summary>
        string GetUniqueNameFromAuthor(string authorUrl);

        /// <summary>
        /// A name fit for a file of the text cache.
        /// </summary>
        string GetUniqueNameFromAuthorText(string relativeUrl);

        /// <summary>
        /// The full address of a text.
        /// </summary>
        string CombineTextUrl(string authorUrl, string relativeUrl);
    }
}
