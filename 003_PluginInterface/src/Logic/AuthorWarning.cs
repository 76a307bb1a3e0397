using System;

namespace Logic
{
    /// <summary>
    /// Why the last check of an author gave nothing.
    /// </summary>
    public enum AuthorWarningType
    {
        /// <summary> the page was not downloaded </summary>
        UnknownStatus,
        /// <summary> no parser recognised the page </summary>
        NotParserType,
        /// <summary> several parsers recognised the page </summary>
        MultipleParserType,
        /// <summary> the stored parser returned nothing </summary>
        ParserNotWork,
        /// <summary> the stored parser is not loaded </summary>
        PluginNotFound
    }

    [Serializable]
    public class AuthorWarning
    {
        public AuthorWarningType Type { get; set; }

        public string Warning { get; set; }
    }
}
