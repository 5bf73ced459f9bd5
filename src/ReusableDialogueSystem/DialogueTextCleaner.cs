/*
 * Normalises dialogue text: typographic dashes, curly quotes and special spaces become ASCII, and
 * line endings become "\n". Each line is trimmed and its runs of spaces or tabs are collapsed to
 * one space. Runs of blank lines shrink to a single blank line, and the whole result is trimmed.
 */
using System;
using System.Text.RegularExpressions;

namespace ReusableDialogueSystem
{
    public static class DialogueTextCleaner
    {
        public static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            string value = text
                .Replace('—', '-')
                .Replace('–', '-')
                .Replace('−', '-')
                .Replace('‘', '\'')
                .Replace('’', '\'')
                .Replace('“', '"')
                .Replace('”', '"')
                .Replace('\u00A0', ' ')
                .Replace('\u2007', ' ')
                .Replace('\u202F', ' ')
                .Replace("\r\n", "\n")
                .Replace('\r', '\n');

            string[] lines = value.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = Regex.Replace(lines[i].Trim(), "[ \\t]{2,}", " ");
            }

            value = string.Join("\n", lines);
            // Lines were trimmed first, so whitespace-only lines are empty here and their newlines
            // merge into one run.
            value = Regex.Replace(value, "\\n{3,}", "\n\n");
            return value.Trim();
        }
    }
}
