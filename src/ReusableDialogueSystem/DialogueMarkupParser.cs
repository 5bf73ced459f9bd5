/*
 * Turns dialogue strings with bracket tags into a flat list of tokens and, from that list, into
 * TextMeshPro rich text. Parse scans character by character, buffering plain text and flushing it
 * as a Text token whenever a complete [...] tag begins. ParseTag then classifies each tag as an
 * end, pause, event or start tag. ToRichText keeps only Text, start and end tokens and maps color,
 * big and small to rich-text tags; pauses, events and any other tags disappear from its output.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace ReusableDialogueSystem
{
    public enum DialogueTokenType
    {
        Text,
        Pause,
        TagStart,
        TagEnd,
        Event
    }

    /// <summary>
    /// Which fields are filled depends on type. Text carries text. Pause carries seconds in
    /// numberValue. TagStart carries name and an optional value. TagEnd carries name. Event carries
    /// the event name in value.
    /// </summary>
    public readonly struct DialogueToken
    {
        public readonly DialogueTokenType type;
        public readonly string text;
        public readonly string name;
        public readonly string value;
        public readonly float numberValue;

        private DialogueToken(DialogueTokenType type, string text, string name, string value, float numberValue)
        {
            this.type = type;
            this.text = text;
            this.name = name;
            this.value = value;
            this.numberValue = numberValue;
        }

        public static DialogueToken Text(string text) => new DialogueToken(DialogueTokenType.Text, text, null, null, 0f);
        public static DialogueToken Pause(float seconds) => new DialogueToken(DialogueTokenType.Pause, null, "pause", null, seconds);
        public static DialogueToken TagStart(string name, string value = null) => new DialogueToken(DialogueTokenType.TagStart, null, name, value, 0f);
        public static DialogueToken TagEnd(string name) => new DialogueToken(DialogueTokenType.TagEnd, null, name, null, 0f);
        public static DialogueToken Event(string eventName) => new DialogueToken(DialogueTokenType.Event, null, "event", eventName, 0f);
    }

    public static class DialogueMarkupParser
    {
        /// <summary>
        /// Разбирает разметку диалога:
        /// Привет! [pause:0.5] Как дела?
        /// [color:danger]опасно[/color]
        /// [big]крик[/big] [small]шёпот[/small]
        /// [fast]быстро[/fast] [slow]медленно[/slow]
        /// [event:trigger_cutscene]
        /// </summary>
        public static List<DialogueToken> Parse(string raw)
        {
            List<DialogueToken> result = new List<DialogueToken>();
            if (string.IsNullOrEmpty(raw))
                return result;

            StringBuilder buffer = new StringBuilder();

            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];

                // A '[' with no later ']' is kept as plain text, so "a [b" becomes one Text token.
                // Nested brackets are not tracked: "[x[y]" yields the tag "x[y".
                if (c == '[')
                {
                    int close = raw.IndexOf(']', i + 1);
                    if (close >= 0)
                    {
                        FlushBuffer(buffer, result);
                        // "[]" gives an empty tag that ParseTag ignores, so the brackets vanish
                        // without leaving a token.
                        string rawTag = raw.Substring(i + 1, close - i - 1).Trim();
                        ParseTag(rawTag, result);
                        // Moves to the ']', and the loop's i++ then resumes after it.
                        i = close;
                        continue;
                    }
                }

                buffer.Append(c);
            }

            FlushBuffer(buffer, result);
            return result;
        }

        public static string ToRichText(string raw)
        {
            StringBuilder output = new StringBuilder();
            List<DialogueToken> tokens = Parse(raw);

            foreach (DialogueToken token in tokens)
            {
                switch (token.type)
                {
                    case DialogueTokenType.Text:
                        output.Append(token.text);
                        break;
                    case DialogueTokenType.TagStart:
                        AppendRichStart(output, token.name, token.value);
                        break;
                    case DialogueTokenType.TagEnd:
                        AppendRichEnd(output, token.name);
                        break;
                }
            }

            return output.ToString();
        }

        private static void ParseTag(string tag, List<DialogueToken> result)
        {
            if (string.IsNullOrWhiteSpace(tag))
                return;

            // Closing tags are trimmed and lowercased. For example, "[/ Color ]" becomes "/ Color"
            // after Parse trims it, then TagEnd("color").
            if (tag.StartsWith("/", System.StringComparison.Ordinal))
            {
                result.Add(DialogueToken.TagEnd(tag.Substring(1).Trim().ToLowerInvariant()));
                return;
            }

            string key = tag;
            string value = null;
            // Splits at the first colon only, so "[color:#AA:BB]" gives key "color" and value
            // "#AA:BB". Keys are lowercased; values keep their case.
            int separator = tag.IndexOf(':');
            if (separator >= 0)
            {
                key = tag.Substring(0, separator).Trim();
                value = tag.Substring(separator + 1).Trim();
            }

            key = key.ToLowerInvariant();
            if (key == "pause")
            {
                float pause;
                // The value is read with the invariant culture, so a decimal point is required.
                // Negative values clamp to 0: "[pause:-1]" gives Pause(0). "[pause]" has a null
                // value, fails to parse, and only logs a warning.
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out pause))
                    result.Add(DialogueToken.Pause(Mathf.Max(0f, pause)));
                else
                    Debug.LogWarning($"[DialogueMarkupParser] Invalid pause tag value: [{tag}]");
                return;
            }

            if (key == "event")
            {
                // "[event]" without a colon produces an Event token whose value is null.
                result.Add(DialogueToken.Event(value));
                return;
            }

            // Unrecognised keys such as fast, slow or loud still become TagStart tokens, for
            // consumers of the token list to interpret.
            result.Add(DialogueToken.TagStart(key, value));
        }

        private static void FlushBuffer(StringBuilder buffer, List<DialogueToken> result)
        {
            if (buffer.Length <= 0)
                return;

            result.Add(DialogueToken.Text(buffer.ToString()));
            // Setting Length to 0 empties the buffer so it can be reused for the next run of text.
            buffer.Length = 0;
        }

        /// <summary>
        /// Only color, big and small produce output. Nesting and balance are not checked, and big
        /// and small share the single closing tag &lt;/size&gt;.
        /// </summary>
        public static void AppendRichStart(StringBuilder output, string tagName, string value)
        {
            switch (tagName)
            {
                case "color":
                    output.Append("<color=" + ResolveColor(value) + ">");
                    break;
                case "big":
                    output.Append("<size=130%>");
                    break;
                case "small":
                    output.Append("<size=75%>");
                    break;
                default:
                    // Прочие теги не превращаются в rich text.
                    break;
            }
        }

        public static void AppendRichEnd(StringBuilder output, string tagName)
        {
            switch (tagName)
            {
                case "color":
                    output.Append("</color>");
                    break;
                case "big":
                case "small":
                    output.Append("</size>");
                    break;
            }
        }

        /// <summary>
        /// Known names map to fixed hex colors. A value starting with '#' is passed through
        /// unchanged and unchecked. Anything else, including a blank value, becomes white.
        /// </summary>
        private static string ResolveColor(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "#FFFFFF";

            switch (name.Trim().ToLowerInvariant())
            {
                case "danger": return "#FF6060";
                case "good": return "#75E681";
                case "info": return "#70B7FF";
                case "gold": return "#FFD35A";
                case "promise": return "#8ED9FF";
                default:
                    if (name.StartsWith("#", System.StringComparison.Ordinal))
                        return name;
                    return "#FFFFFF";
            }
        }
    }
}
