/*
 * Re-indents a JSON text: it copies quoted strings as they are, breaks lines after opening
 * brackets and commas and before closing brackets, pads colons with spaces, and drops whitespace
 * outside strings. PrettyPrint stores the indent unit in a per-thread field that AppendIndent
 * reads, so calls on separate threads keep their own indent.
 */
using System;
using System.Text;

namespace fastJSON
{
    static class Formatter
    {
        [ThreadStatic]
        static string _indent;

        public static string PrettyPrint(string input)
        {
            return PrettyPrint(input, "   ");
        }
        public static string PrettyPrint(string input, string spaces)
        {
            // AppendIndent reads this field, one per thread, so it is set before any output is built.
            _indent = spaces;
            StringBuilder output = new StringBuilder();
            int tabs = 0;
            int l = input.Length;
            char[] chars = input.ToCharArray();
            for (int i = 0; i < l; ++i)
            {
                char ch = chars[i];

                // Inside a string, a backslash copies the next character unchecked so an escaped
                // quote doesn't end it; an unterminated string moves i past the end and throws
                // IndexOutOfRangeException.
                if (ch == '\"')
                {
                    bool quote = true;
                    while (quote)
                    {
                        output.Append(ch);
                        ch = chars[++i];
                        if (ch == '\\')
                        {
                            output.Append(ch);
                            ch = chars[++i];
                        }
                        else if (ch == '\"')
                            quote = false;
                    }
                }
                // After a string, ch holds the closing quote, which reaches the default case and
                // is appended.
                switch (ch)
                {
                    case '{':
                    case '[':
                        output.Append(ch);
                        output.AppendLine();
                        AppendIndent(output, ++tabs);
                        break;
                    case '}':
                    case ']':
                        output.AppendLine();
                        // Decrementing before indenting puts the closer at its opener's depth;
                        // extra closers drive tabs negative, and AppendIndent then writes nothing.
                        AppendIndent(output, --tabs);
                        output.Append(ch);
                        break;
                    case ',':
                        output.Append(ch);
                        output.AppendLine();
                        AppendIndent(output, tabs);
                        break;
                    case ':':
                        output.Append(" : ");
                        break;
                    default:
                        if (!char.IsWhiteSpace(ch))
                            output.Append(ch);
                        break;
                }
            }
            return output.ToString();
        }

        public static void AppendIndent(StringBuilder sb, int count)
        {
            // A count of zero or less appends nothing.
            for (; count > 0; --count) sb.Append(_indent);
        }
    }
}
