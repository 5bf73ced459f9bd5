/*
 * Checks the dialogue text helpers without a scene: the markup parser's tokens, conversion of
 * markup to TextMesh Pro rich text, text cleaning, page splitting, and the typewriter renderer's
 * page and skip handling. The typewriter test fills in the text info by hand, so its page layout
 * is fixed rather than measured.
 */
using System.Collections.Generic;
using System.Linq;
using ReusableDialogueSystem;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class DialogueTextTests : StandInTest
    {
        [Fact]
        public void ParserSplitsTextPausesTagsAndEvents()
        {
            // Tag names are matched regardless of case and of spaces inside the brackets; a
            // negative pause becomes 0, a pause without a number yields no token, and an unclosed
            // bracket stays as plain text.
            List<DialogueToken> tokens = DialogueMarkupParser.Parse("Привет! [ Pause : 0.5 ]Как [color:danger]дела[/Color]?[event:boom][pause:-1][pause:x] [bad");

            Assert.Equal(
                new[] { "Text:Привет! ", "Pause:0.5", "Text:Как ", "TagStart:color=danger", "Text:дела", "TagEnd:color", "Text:?", "Event:boom", "Pause:0", "Text: [bad" },
                tokens.Select(Describe));
        }

        [Fact]
        public void RichTextKeepsOnlyColourAndSizeTags()
        {
            // Only colour and size tags survive: named colours map to hex values, big and small
            // map to 130% and 75%, a hex colour passes through, an unknown name falls back to
            // white, and fast and pause tags vanish.
            string rich = DialogueMarkupParser.ToRichText("[color:danger]a[/color][big]b[/big][small]c[/small][fast][pause:1]d[/fast][color:#123456]e[/color][color:weird]f[/color]");

            Assert.Equal("<color=#FF6060>a</color><size=130%>b</size><size=75%>c</size>d<color=#123456>e</color><color=#FFFFFF>f</color>", rich);
        }

        [Fact]
        public void CleanerNormalisesPunctuationSpacesAndBlankLines()
        {
            // Curly quotes become straight, a spaced dash becomes a hyphen between single spaces,
            // a non-breaking space becomes a normal one, a run of blank lines shrinks to one and
            // the ends are trimmed; null yields an empty string.
            Assert.Equal("\"Да\" - сказал 'он'\n\nконец строки", DialogueTextCleaner.Clean("  “Да”   —  сказал ‘он’ \r\n\r\n\r\n\r\nконец\u00A0строки  "));
            Assert.Equal("", DialogueTextCleaner.Clean(null));
        }

        [Fact]
        public void SplitterKeepsEveryPageWithinItsLimitsAndLosesNoWord()
        {
            string text = "Король рубит лес и вешает охотников за охоту. Пообещайте охоту без налогов, и мои стрелы найдут ваших врагов раньше, чем они найдут вас! [color:good]Да пребудет с тобой лес.[/color]";

            // With limits 40 and 2 the text needs more than two pages; each page, its colour tags
            // removed, stays within 40 characters, and joining the pages loses no non-space
            // character.
            List<string> pages = DialogueTextAutoSplitter.Split(text, 40, 2);

            Assert.True(pages.Count > 2);
            Assert.All(pages, page => Assert.True(page.Replace("[color:good]", "").Replace("[/color]", "").Length <= 40, page));
            Assert.Equal(text.Replace(" ", ""), string.Concat(pages).Replace(" ", ""));
        }

        [Fact]
        public void SplitterPacksManualLinesAndGivesAnOverlongWordItsOwnPage()
        {
            // Blank input yields a single empty page, and two manual lines that together pass 40
            // characters land on separate pages.
            Assert.Equal(new[] { "" }, DialogueTextAutoSplitter.Split("   ", 76, 3));
            Assert.Equal(new[] { "Ваша милость...", "Я Марта, староста этой деревни." }, DialogueTextAutoSplitter.Split("Ваша милость...\nЯ Марта, староста этой деревни.", 40, 3));

            string word = new string('а', 30);
            // A 30-letter word longer than the 20-character limit gets a page of its own, between
            // the text before and after it.
            Assert.Equal(new[] { "Слово:", word, "конец." }, DialogueTextAutoSplitter.Split("Слово: " + word + " конец.", 20, 1));
        }

        [Fact]
        public void SkipOnTheFirstPageThenOneClickTypesTheSecondPageOnceWithItsPause()
        {
            var body = new GameObject("BodyText").AddComponent<TextMeshProUGUI>();
            TMP_TextInfo info = body.textInfo;
            // Ten visible characters, 0 to 4 on the first page and 5 to 9 on the second, with each
            // page's last index set, so the typewriter sees two pages without any layout pass.
            info.characterCount = 10;
            info.pageCount = 2;
            info.characterInfo = Enumerable.Range(0, 10).Select(i => new TMP_CharacterInfo { pageNumber = i / 5, isVisible = true }).ToArray();
            info.pageInfo = new[] { new TMP_PageInfo { lastCharacterIndex = 4 }, new TMP_PageInfo { lastCharacterIndex = 9 } };
            var typewriter = body.gameObject.AddComponent<TypewriterTextRenderer>();
            typewriter.bodyText = body;
            // The markup puts a one-second pause between the two five-letter halves, at the page
            // boundary.
            typewriter.StartCoroutine(typewriter.Play("ABCDE[pause:1]FGHIJ", null, null));

            Engine.Wait(0.05f);
            // A skip during the first page reveals all of it, 5 characters.
            typewriter.RequestSkip();
            Engine.Wait(0.1f);
            Assert.Equal(5, body.maxVisibleCharacters);

            // A second skip turns to page 2 (pageToDisplay counts from 1) and then waits out the
            // pause, so after 0.9 s still only 5 characters are visible.
            typewriter.RequestSkip();
            Engine.Wait(0.9f);
            Assert.Equal((2, 5), (body.pageToDisplay, body.maxVisibleCharacters));
            var shown = new List<int>();
            for (int i = 0; i < 120 && typewriter.IsPlaying; i++)
            {
                Engine.Step();
                shown.Add(body.maxVisibleCharacters);
            }

            Assert.False(typewriter.IsPlaying);
            // After the pause the second page types one character at a time, each count from 6 to
            // 10 appearing, and no value between 10 and int.MaxValue ever shows.
            Assert.Equal(new[] { 6, 7, 8, 9, 10 }, shown.Where(n => n > 5 && n <= 10).Distinct());
            Assert.DoesNotContain(shown, n => n > 10 && n < int.MaxValue);
        }

        /// <summary>
        /// Formats a token as its type and data, with pause numbers in invariant culture so the
        /// expected strings do not depend on the machine's locale.
        /// </summary>
        private static string Describe(DialogueToken token)
        {
            switch (token.type)
            {
                case DialogueTokenType.Text: return "Text:" + token.text;
                case DialogueTokenType.Pause: return "Pause:" + token.numberValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case DialogueTokenType.TagStart: return "TagStart:" + token.name + (token.value != null ? "=" + token.value : "");
                case DialogueTokenType.TagEnd: return "TagEnd:" + token.name;
                default: return "Event:" + token.value;
            }
        }
    }
}
