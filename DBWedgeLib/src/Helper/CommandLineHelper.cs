/*
 * Quotes single arguments and splits a command line string into arguments, following a subset of
 * shell rules for spaces, double quotes, backslash-escaped quotes and carets.
 */
using System.Collections.Generic;
using System.Text;

namespace DBWedgeLib.Helper
{
    public static class CommandLineHelper
    {
        /// <summary>
        /// Wraps the value in double quotes and escapes inner quotes with a backslash, so a"b
        /// becomes "a\"b"; a null parameter throws because Replace is called on it.
        /// </summary>
        public static string EscapeParameter(string parameter)
        {
            return "\"" + parameter.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Walks the string once and yields arguments lazily, using flags for being inside quotes,
        /// a pending backslash escape, a pending doubled caret, and whether the current argument
        /// has content.
        /// </summary>
        public static IEnumerable<string> SplitArgs(string commandLine)
        {
            var builder = new StringBuilder();
            bool quoted = false;
            bool escaped = false;
            bool started = false;
            bool allowcaret = false;
            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];
                // Outside quotes, a single caret is dropped unless it is the last character, and a
                // doubled caret gives one literal caret: a^^b gives a^b, and a^b gives ab.
                if (c == '^' && !quoted)
                {
                    if (allowcaret)
                    {
                        builder.Append(c);
                        started = true;
                        escaped = false;
                        allowcaret = false;
                    }
                    else if (i + 1 < commandLine.Length && commandLine[i + 1] == '^')
                    {
                        allowcaret = true;
                    }
                    else if (i + 1 == commandLine.Length)
                    {
                        builder.Append(c);
                        started = true;
                        escaped = false;
                    }
                }
                else if (escaped)
                {
                    builder.Append(c);
                    started = true;
                    escaped = false;
                }
                else if (c == '"')
                {
                    // A quote toggles quoting only at either end of the string or next to a space;
                    // elsewhere, as in a"b, it is kept literally. Setting started means "" still
                    // yields an empty argument.
                    if (i == 0 || i + 1 == commandLine.Length || (i - 1 >= 0 && commandLine[i - 1] == ' ') ||
                        (i + 1 < commandLine.Length && commandLine[i + 1] == ' '))
                    {
                        quoted = !quoted;
                    }
                    else
                    {
                        builder.Append(c);
                    }

                    started = true;
                }
                else if (c == '\\' && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
                {
                    escaped = true;
                }
                else if (c == ' ' && !quoted)
                {
                    // Runs of spaces yield nothing extra, because started stays false until a
                    // character arrives.
                    if (started)
                    {
                        yield return builder.ToString();
                    }

                    builder.Clear();
                    started = false;
                }
                else
                {
                    builder.Append(c);
                    started = true;
                }
            }

            // Emits the final argument; an unclosed quote keeps the rest of the string, spaces
            // included, in it.
            if (started)
            {
                yield return builder.ToString();
            }
        }
    }
}
