/*
 * Converts an HTML string into FlowDocument or Section XAML text in one forward pass. HtmlLexer
 * cuts the input into text, tag and comment tokens. Converter turns them into Paragraph and Run
 * elements on an XmlWriter over a StringBuilder. Converter holds the only state: counters of open
 * bold, italic and underline tags, and whether a Paragraph is open. It copies those counters onto
 * each Run as it writes it. Comments and unknown tags write nothing, and tag attributes never
 * reach the output.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace HTMLConverter
{
    /// <summary>
    /// Turns HTML into the XAML of a FlowDocument: paragraphs from p, div, dd, br, headings and
    /// list items; bold, italic and underline; the text of all other tags; script and style dropped.
    /// Needs no WPF type.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Runs of whitespace, and of the control characters that XML 1.0 forbids, collapse to one
        /// space; left in, the forbidden ones would make the writer's default character check
        /// throw.
        /// </summary>
        private static readonly Regex SpaceRegex = new Regex(@"[\s\x00-\x08\x0B\x0C\x0E-\x1F]+");

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            var sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings {OmitXmlDeclaration = true}))
            {
                writer.WriteStartElement(asFlowDocument ? "FlowDocument" : "Section", XamlNamespace);
                // xml:space="preserve" keeps the single spaces at the ends of Runs, such as the
                // one between "Hello " and a following bold "world".
                writer.WriteAttributeString("xml", "space", null, "preserve");
                new Converter(writer).Convert(new HtmlLexer(htmlString));
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        private class Converter
        {
            private readonly XmlWriter _writer;
            /// <summary>
            /// Nesting depth of open b/strong (and h1-h6), i/em and u tags; a Run is styled while
            /// its counter is above zero, so "&lt;b&gt;&lt;b&gt;x&lt;/b&gt;y&lt;/b&gt;" keeps y
            /// bold.
            /// </summary>
            private int _bold;
            private int _italic;
            private int _underline;
            private bool _inParagraph;

            public Converter(XmlWriter writer)
            {
                _writer = writer;
            }

            public void Convert(HtmlLexer lexer)
            {
                for (HtmlTokenType token = lexer.Next(); token != HtmlTokenType.EOF; token = lexer.Next())
                {
                    if (token == HtmlTokenType.Text)
                    {
                        AddText(lexer.Value);
                    }
                    else if (token == HtmlTokenType.OpeningTagStart || token == HtmlTokenType.ClosingTagStart)
                    {
                        // An opening tag counts up and a closing one down; comment tokens fall
                        // through here and are dropped.
                        AddTag(lexer.Value, token == HtmlTokenType.OpeningTagStart ? 1 : -1);
                    }
                }
                // Closes a paragraph still open at the end of input, so the caller's
                // WriteEndElement closes the root element.
                EndParagraph();
            }

            private void AddTag(string name, int step)
            {
                switch (name)
                {
                    case "b":
                    case "strong":
                        // Clamped at zero, so a stray closing tag leaves no debt: in "</b><b>x"
                        // the counter goes 0, 0, 1 and x is bold.
                        _bold = Math.Max(0, _bold + step);
                        break;
                    case "i":
                    case "em":
                        _italic = Math.Max(0, _italic + step);
                        break;
                    case "u":
                        _underline = Math.Max(0, _underline + step);
                        break;
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                        // A heading gets a paragraph of its own and is shown bold; its closing tag
                        // ends that paragraph as well.
                        EndParagraph();
                        _bold = Math.Max(0, _bold + step);
                        break;
                    case "p":
                    case "div":
                    case "dd":
                    case "br":
                    case "li":
                        // Opening and closing tags alike end the paragraph, and the next text
                        // opens a new one, so "a<br>b" gives two Paragraphs.
                        EndParagraph();
                        break;
                }
            }

            private void AddText(string text)
            {
                text = SpaceRegex.Replace(text, " ");
                if (!_inParagraph)
                {
                    // Leading spaces are trimmed only at the start of a paragraph, and
                    // whitespace-only text between blocks opens nothing.
                    text = text.TrimStart();
                    if (text == "")
                    {
                        return;
                    }
                    _writer.WriteStartElement("Paragraph");
                    _inParagraph = true;
                }
                if (text == "")
                {
                    return;
                }
                _writer.WriteStartElement("Run");
                if (_bold > 0) _writer.WriteAttributeString("FontWeight", "Bold");
                if (_italic > 0) _writer.WriteAttributeString("FontStyle", "Italic");
                if (_underline > 0) _writer.WriteAttributeString("TextDecorations", "Underline");
                _writer.WriteString(text);
                _writer.WriteEndElement();
            }

            private void EndParagraph()
            {
                if (_inParagraph)
                {
                    _writer.WriteEndElement();
                    _inParagraph = false;
                }
            }
        }

        /// <summary>
        /// Reads HTML as text, tags (by lower-case name, attributes skipped) and comments.
        /// </summary>
        private class HtmlLexer
        {
            private readonly string _html;
            private int _position;

            public HtmlLexer(string html)
            {
                _html = html ?? "";
            }

            /// <summary>
            /// The decoded text, the tag's name or the comment.
            /// </summary>
            public string Value { get; private set; }

            public HtmlTokenType Next()
            {
                if (_position >= _html.Length)
                {
                    return HtmlTokenType.EOF;
                }
                // A '<' at the very end of the input sees a space here, so it is read as text.
                char next = _position + 1 < _html.Length ? _html[_position + 1] : ' ';
                // A '<' counts as markup only before a letter, '/', '!' or '?', so "a < b" stays
                // one text token.
                if (_html[_position] != '<' || !(char.IsLetter(next) || next == '/' || next == '!' || next == '?'))
                {
                    // The search starts after the current character, so a '<' that was read as
                    // text still moves the position forward.
                    int end = _html.IndexOf('<', _position + 1);
                    end = end < 0 ? _html.Length : end;
                    // Entities are decoded only after the split on '<', so "&lt;b&gt;" becomes the
                    // text "<b>" and never a tag; the writer escapes it again.
                    Value = WebUtility.HtmlDecode(_html.Substring(_position, end - _position));
                    _position = end;
                    return HtmlTokenType.Text;
                }
                if (next == '!' || next == '?')
                {
                    // "<!--" ends at "-->"; any other "<!" or "<?" ends at the next '>'. An
                    // unterminated one runs to the end of the input.
                    string close = string.CompareOrdinal(_html, _position, "<!--", 0, 4) == 0 ? "-->" : ">";
                    int end = _html.IndexOf(close, _position, StringComparison.Ordinal);
                    end = end < 0 ? _html.Length : end + close.Length;
                    Value = _html.Substring(_position, end - _position);
                    _position = end;
                    return HtmlTokenType.Comment;
                }
                int tagEnd = _html.IndexOf('>', _position);
                tagEnd = tagEnd < 0 ? _html.Length : tagEnd + 1;
                // The name is only the letters and digits after '<' or '</' and optional spaces,
                // so "<P class=x>" gives "p".
                Match name = Regex.Match(_html.Substring(_position, tagEnd - _position), @"^</?\s*([A-Za-z0-9]*)");
                Value = name.Groups[1].Value.ToLowerInvariant();
                bool isClosing = next == '/';
                _position = tagEnd;
                if (!isClosing && (Value == "script" || Value == "style"))
                {
                    // Script and style content is skipped up to its closing tag, which then comes
                    // back as the next token.
                    int end = _html.IndexOf("</" + Value, _position, StringComparison.OrdinalIgnoreCase);
                    _position = end < 0 ? _html.Length : end;
                }
                return isClosing ? HtmlTokenType.ClosingTagStart : HtmlTokenType.OpeningTagStart;
            }
        }
    }
}
