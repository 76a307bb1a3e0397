using System.Windows.Markup;
using System.Xml.Resolvers;

namespace HTMLConverter
{
    /// <summary>
    /// Types of tokens produced when reading HTML input
    /// </summary>
    internal enum HtmlTokenType
    {
        /// <summary>
        /// The comment on each member gives the input characters or construct that produce that
        /// token.
        /// </summary>
        OpeningTagStart, // '<'
        ClosingTagStart, // '</'
        TagEnd, // '>'
        EmptyTagEnd, // '/>'
        EqualSign, // '='
        Name, // XML Name as defined by XML 1.0 Section 2.3
        Atom, // XML AttVal not covered by 'Name' token type
        Text, // Any text between tags
        Comment, // Comment block
        /// <summary>
        /// Marks the end of input, so a reader loop can stop on it without a separate end check.
        /// </summary>
        EOF, // End of html input
    }
}
