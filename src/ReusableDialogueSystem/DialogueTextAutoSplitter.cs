/*
 * Breaks long dialogue text into pages that each fit a character and line budget. It first splits
 * at blank lines and packs whole paragraphs together. A paragraph too large on its own is split by
 * its manual line breaks, then by sentence, then by word, and each level packs its pieces greedily
 * until the next one would not fit. Text inside square brackets counts as zero width, and line
 * counts are estimated from character counts rather than measured from a font.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ReusableDialogueSystem
{
    public static class DialogueTextAutoSplitter
    {
        public static List<string> Split(string rawText, int maxVisibleCharacters, int maxVisibleLines)
        {
            var result = new List<string>();

            // Blank input still yields one empty page, so callers always get at least one entry.
            if (string.IsNullOrWhiteSpace(rawText))
            {
                result.Add(string.Empty);
                return result;
            }

            // Floors the limits at 20 characters and 1 line, so zero or negative settings are
            // raised.
            int maxChars = Math.Max(20, maxVisibleCharacters);
            int maxLines = Math.Max(1, maxVisibleLines);
            string normalized = rawText.Replace("\r\n", "\n").Replace('\r', '\n').Trim();

            var candidate = new StringBuilder();

            foreach (string rawBlock in SplitByBlankLines(normalized))
            {
                string block = rawBlock.Trim();
                if (block.Length == 0) continue;

                // Paragraphs that fit are merged into the pending page. An oversized paragraph
                // first flushes that page, and its own pieces are added as separate pages rather
                // than being merged with their neighbours.
                if (Fits(block, maxChars, maxLines))
                {
                    TryAppend(result, candidate, block, maxChars, maxLines);
                    continue;
                }

                Flush(result, candidate);

                foreach (string part in SplitLargeBlock(block, maxChars, maxLines))
                    AddIfNotEmpty(result, part);
            }

            Flush(result, candidate);
            if (result.Count == 0) result.Add(normalized);
            return result;
        }

        private static IEnumerable<string> SplitByBlankLines(string text)
        {
            int start = 0;
            // Each "\n\n" pair ends a block and both newlines are dropped; a third newline stays
            // at the start of the next block, where Split trims it. For example, "A\n\nB" gives
            // "A" and "B".
            for (int i = 0; i < text.Length - 1; i++)
            {
                if (text[i] == '\n' && text[i + 1] == '\n')
                {
                    yield return text.Substring(start, i - start);
                    i++;
                    start = i + 1;
                }
            }

            yield return text.Substring(start);
        }

        private static IEnumerable<string> SplitLargeBlock(string block, int maxChars, int maxLines)
        {
            // Manual line breaks survive inside a page: lines are joined with "\n" while the
            // joined text fits, and a line too large on its own flushes the pending lines and is
            // then split by sentence and word.
            string[] manualLines = block.Split('\n');
            if (manualLines.Length > 1)
            {
                var lineCandidate = new StringBuilder();
                foreach (string rawLine in manualLines)
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0) continue;

                    if (!Fits(line, maxChars, maxLines))
                    {
                        string flushed = lineCandidate.ToString().Trim();
                        if (flushed.Length > 0) yield return flushed;
                        lineCandidate.Length = 0;
                        foreach (string part in SplitSentenceOrWords(line, maxChars, maxLines))
                            yield return part;
                        continue;
                    }

                    string withLine = lineCandidate.Length == 0 ? line : lineCandidate + "\n" + line;
                    if (Fits(withLine, maxChars, maxLines))
                    {
                        if (lineCandidate.Length > 0) lineCandidate.Append('\n');
                        lineCandidate.Append(line);
                    }
                    else
                    {
                        string flushed = lineCandidate.ToString().Trim();
                        if (flushed.Length > 0) yield return flushed;
                        lineCandidate.Length = 0;
                        lineCandidate.Append(line);
                    }
                }

                string remainder = lineCandidate.ToString().Trim();
                if (remainder.Length > 0) yield return remainder;
                yield break;
            }

            foreach (string part in SplitSentenceOrWords(block, maxChars, maxLines))
                yield return part;
        }

        private static IEnumerable<string> SplitSentenceOrWords(string text, int maxChars, int maxLines)
        {
            List<string> sentences = SplitBySentencePunctuation(text);
            var candidate = new StringBuilder();

            foreach (string rawSentence in sentences)
            {
                string sentence = rawSentence.Trim();
                if (sentence.Length == 0) continue;

                if (Fits(sentence, maxChars, maxLines))
                {
                    // Sentences are rejoined with a single space, because Trim removed the space
                    // that followed the punctuation.
                    string withSentence = candidate.Length == 0 ? sentence : candidate + " " + sentence;
                    if (Fits(withSentence, maxChars, maxLines))
                    {
                        if (candidate.Length > 0) candidate.Append(' ');
                        candidate.Append(sentence);
                    }
                    else
                    {
                        string flushed = candidate.ToString().Trim();
                        if (flushed.Length > 0) yield return flushed;
                        candidate.Length = 0;
                        candidate.Append(sentence);
                    }
                }
                else
                {
                    string flushed = candidate.ToString().Trim();
                    if (flushed.Length > 0) yield return flushed;
                    candidate.Length = 0;

                    foreach (string part in SplitByWords(sentence, maxChars, maxLines))
                        yield return part;
                }
            }

            string last = candidate.ToString().Trim();
            if (last.Length > 0) yield return last;
        }

        private static List<string> SplitBySentencePunctuation(string text)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            bool inTag = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // Punctuation between '[' and ']' does not end a sentence, so a '.' inside a
                // bracketed tag stays part of it.
                if (c == '[') inTag = true;
                current.Append(c);

                if (c == ']') inTag = false;

                if (!inTag && IsSentenceEnd(c))
                {
                    // A run of following dots joins the sentence, so "Wait..." and "?.." each stay
                    // one piece.
                    while (i + 1 < text.Length && text[i + 1] == '.') { i++; current.Append(text[i]); }
                    result.Add(current.ToString());
                    current.Length = 0;
                }
            }

            if (current.Length > 0) result.Add(current.ToString());
            return result;
        }

        private static IEnumerable<string> SplitByWords(string text, int maxChars, int maxLines)
        {
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var candidate = new StringBuilder();

            foreach (string word in words)
            {
                string next = candidate.Length == 0 ? word : candidate + " " + word;
                // A word is always accepted into an empty page, even when it alone is too long, so
                // every word lands somewhere and no empty page is produced.
                if (Fits(next, maxChars, maxLines) || candidate.Length == 0)
                {
                    if (candidate.Length > 0) candidate.Append(' ');
                    candidate.Append(word);
                }
                else
                {
                    string flushed = candidate.ToString().Trim();
                    if (flushed.Length > 0) yield return flushed;
                    candidate.Length = 0;
                    candidate.Append(word);
                }
            }

            string last = candidate.ToString().Trim();
            if (last.Length > 0) yield return last;
        }

        private static bool IsSentenceEnd(char c)
        {
            return c == '.' || c == '!' || c == '?' || c == '…';
        }

        private static void TryAppend(List<string> output, StringBuilder candidate, string block, int maxChars, int maxLines)
        {
            // Blocks are rejoined with "\n\n", which costs two visible characters and adds lines
            // in Fits: two one-line paragraphs give "A\n\nB", which is three lines.
            string next = candidate.Length == 0 ? block : candidate + "\n\n" + block;
            if (Fits(next, maxChars, maxLines))
            {
                if (candidate.Length > 0) candidate.Append("\n\n");
                candidate.Append(block);
                return;
            }

            Flush(output, candidate);
            candidate.Append(block);
        }

        private static void Flush(List<string> output, StringBuilder candidate)
        {
            string value = candidate.ToString().Trim();
            if (value.Length > 0) output.Add(value);
            candidate.Length = 0;
        }

        private static void AddIfNotEmpty(List<string> output, string text)
        {
            if (!string.IsNullOrWhiteSpace(text)) output.Add(text.Trim());
        }

        /// <summary>
        /// Both tests must hold: visible characters within maxChars, and the larger of the explicit
        /// and estimated line counts within maxLines.
        /// </summary>
        private static bool Fits(string text, int maxChars, int maxLines)
        {
            int visible = CountVisibleCharacters(text);
            int explicitLines = CountExplicitLines(text);
            int wrappedLines = EstimateWrappedLines(text, maxChars, maxLines);
            return visible <= maxChars && Math.Max(explicitLines, wrappedLines) <= maxLines;
        }

        /// <summary>
        /// Brackets and everything between them count as zero, while newlines count as visible, so
        /// "[b]Hi[/b]" counts 2. An unclosed '[' hides the rest of the text from the count.
        /// </summary>
        private static int CountVisibleCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            bool inTag = false;
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '[') inTag = true;
                else if (c == ']') inTag = false;
                else if (!inTag) count++;
            }
            return count;
        }

        private static int CountExplicitLines(string text)
        {
            // Newlines plus one, so a blank line between paragraphs counts as a line.
            if (string.IsNullOrEmpty(text)) return 1;
            int count = 1;
            for (int i = 0; i < text.Length; i++) if (text[i] == '\n') count++;
            return count;
        }

        private static int EstimateWrappedLines(string text, int maxChars, int maxLines)
        {
            // Estimates characters per line as maxChars / maxLines, with a minimum of 18. With 76
            // and 3 that gives 25, so a 60-character line counts as 3 lines and a 76-character
            // line as 4, which fails a 3-line budget even though it is within 76 characters.
            int rough = Math.Max(18, maxChars / Math.Max(1, maxLines));
            string[] lines = text.Split('\n');
            int count = 0;
            // Uses ceiling division on each manual line, and an empty line still counts as one.
            foreach (string line in lines) count += Math.Max(1, (CountVisibleCharacters(line) + rough - 1) / rough);
            return Math.Max(1, count);
        }
    }
}
