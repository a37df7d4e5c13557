/*
 * Pretty-prints a compact JSON string by inserting line breaks and four-space indentation. It
 * tracks only bracket depth and whether it is inside a string literal, so no parsing or validation
 * is done. For example {"a":1} becomes {, then a line holding four spaces and "a": 1, then }.
 * Whitespace already in the input is copied unchanged.
 */
using System;
using System.Linq;
using System.Text;

namespace NorvoNia.DebugLog
{
    class JsonHelper
    {
        private const string INDENT_STRING = "    ";
        public static string FormatJson(string str)
        {
            var indent = 0;
            var quoted = false;
            var sb = new StringBuilder();
            // A single pass over the characters; each case either copies the character as is or
            // also adds layout around it.
            for (var i = 0; i < str.Length; i++)
            {
                var ch = str[i];
                switch (ch)
                {
                    case '{':
                    case '[':
                        sb.Append(ch);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            // Depth goes up before the indent is written, so the contents sit one
                            // level deeper than the bracket.
                            Enumerable.Range(0, ++indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case '}':
                    case ']':
                        if (!quoted)
                        {
                            sb.AppendLine();
                            // A closing bracket with no opening one leaves the indentation at zero.
                            indent = Math.Max(0, indent - 1);
                            Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        bool escaped = false;
                        // Counts the backslashes just before the quote. An odd count, as in \",
                        // marks it escaped and quoted stays as it is; an even count, as in \\",
                        // ends or starts a string.
                        var index = i;
                        while (index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case ':':
                        sb.Append(ch);
                        // Adds a space after a key's colon, but not after colons inside string
                        // values.
                        if (!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        } 
    }
}
