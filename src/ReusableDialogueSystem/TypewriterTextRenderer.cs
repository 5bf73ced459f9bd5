/*
 * Types dialogue lines into a TextMeshPro label by setting the whole rich text once and then
 * raising maxVisibleCharacters one glyph at a time, so line wrapping is fixed before anything
 * shows. Play is the coroutine entry point. It cleans and parses the line into per-glyph timing
 * data, and RevealWithStableLayout then walks those glyphs. Each glyph waits at a rate taken from
 * the emotion profile and markup tags, drives voice and bubble feedback, and the walk stops at TMP
 * page breaks until another click. RequestSkip only sets a flag that the waits and the reveal loop
 * poll. Every mesh rebuild snapshots the vertices, which the optional letter pop in LateUpdate
 * restores and then displaces each frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ReusableDialogueSystem
{
    public sealed class TypewriterTextRenderer : MonoBehaviour
    {
        public TextMeshProUGUI bodyText;
        public DialogueVoicePlayer voicePlayer;
        public DialogueBubbleAnimator bubbleAnimator;

        [Header("Stable TMP Reveal")]
        [Tooltip("Use TMP maxVisibleCharacters instead of appending text. This is the correct fix for word-jump/reflow.")]
        public bool useMaxVisibleCharacters = true;

        [Tooltip("Use TMP Page overflow and pageToDisplay. Long text is split into pages by TMP bounds, not by custom brittle word measuring.")]
        public bool autoPaginate = true;

        [Tooltip("If true, spaces appear instantly with nearby letters and do not create micro-pauses.")]
        public bool revealSpacesInstantly = true;

        /// <summary>
        /// Counts how many delayed glyphs the inner loop handles before the extra one-frame yield
        /// at the end of each outer pass. Each glyph still waits its own delay, so a higher value
        /// mainly removes that extra frame between letters.
        /// </summary>
        [Tooltip("Maximum visible glyphs revealed per frame. Default 1 is the cleanest non-jumpy flow.")]
        [Range(1, 4)]
        public int maxCharactersPerFrame = 1;

        [Header("AC-like Feel")]
        [Tooltip("0 disables per-letter bubble punch. AC-like default: 0.")]
        [Min(0)]
        public int bubblePunchEveryNVisibleCharacters = 0;

        [Tooltip("AC-like default: false. The bubble should not jump sharply every time a line starts or when the player advances.")]
        public bool punchBubbleOnLineStart = false;

        /// <summary>
        /// Shown by WaitForPageAdvance while it waits for a click at a page break, and hidden again
        /// at the start and end of Play.
        /// </summary>
        [Tooltip("Optional hint object shown after a page finishes while waiting for the next click. Usually the same object as Continue Hint.")]
        public GameObject pageContinueHintRoot;

        [Header("Legacy Compatibility")]
        [Tooltip("Deprecated. Kept only so older scenes do not lose serialized fields.")]
        public bool smoothReveal = true;

        [Tooltip("Deprecated.")]
        [Range(0f, 80f)]
        public float wordWrapSafetyPadding = 12f;

        [Tooltip("Deprecated.")]
        public bool collapseRepeatedSpaces = true;

        [Tooltip("Deprecated. maxVisibleCharacters + TMP Page mode is the real fix.")]
        public bool stableWordWrap = false;

        [Header("Letter Pop")]
        [Tooltip("Off by default. Mesh animation can make text feel noisy and is not needed for stable typewriter.")]
        public bool enableLetterPop = false;

        /// <summary>
        /// The pop lasts this many seconds of unscaled time. Scale and lift follow a sine bounce
        /// that peaks halfway, and settle adds a smaller full-period wobble that fades out by the
        /// end.
        /// </summary>
        [Min(0.01f)]
        public float letterPopDuration = 0.145f;

        [Range(0f, 0.35f)]
        public float letterPopScale = 0.105f;

        [Range(0f, 8f)]
        public float letterPopLiftPixels = 2.2f;

        [Range(0f, 2f)]
        public float letterSettlePixels = 0.35f;

        /// <summary>
        /// Set by RequestSkip and cleared by Play, the page-break wait and the reveal loop once
        /// they act on it. WaitOrSkip only reads it, so a skip made during a wait reaches the loop
        /// as well.
        /// </summary>
        private bool _skipRequested;
        private bool _isPlaying;
        /// <summary>
        /// Counts only non-whitespace letters and drives the bubble punch interval.
        /// </summary>
        private int _visibleCharactersPrinted;
        /// <summary>
        /// Mirrors bodyText.maxVisibleCharacters and doubles as the index of the next TMP character
        /// to reveal. When everything is shown it is set to int.MaxValue / 2, which still exceeds
        /// any character count and leaves room for later increments.
        /// </summary>
        private int _revealedCharacters;
        /// <summary>
        /// Maps a TMP character index to the unscaled time its pop started. It is filled only while
        /// letter pop is enabled and is cleared by Play and RevealAll.
        /// </summary>
        private readonly Dictionary<int, float> _characterRevealTimes = new Dictionary<int, float>();
        /// <summary>
        /// Vertex copy taken by RebuildMesh; it is valid only while _hasCachedMeshInfo is true.
        /// </summary>
        private TMP_MeshInfo[] _cachedMeshInfo;
        private bool _hasCachedMeshInfo;

        /// <summary>
        /// True from the start of Play until FinishPlaying runs, or until Play exits early because
        /// bodyText is missing.
        /// </summary>
        public bool IsPlaying => _isPlaying;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It fills the label
        /// and voice references from the same GameObject, so bubbleAnimator must still be assigned
        /// by hand.
        /// </summary>
        private void Reset()
        {
            bodyText = GetComponent<TextMeshProUGUI>();
            voicePlayer = GetComponent<DialogueVoicePlayer>();
        }

        /// <summary>
        /// LateUpdate runs after coroutines resume each frame, so the pop is applied on top of the
        /// mesh that this frame's reveal step just rebuilt.
        /// </summary>
        private void LateUpdate()
        {
            AnimateVisibleLetters();
        }

        /// <summary>
        /// The flag's meaning depends on the phase. During typing it jumps to the end of the
        /// current page, and at a page break it advances to the next page. A flag left over before
        /// Play is discarded when Play starts.
        /// </summary>
        public void RequestSkip()
        {
            _skipRequested = true;
        }

        /// <summary>
        /// Every per-line field is reset first, so the skip flag, reveal count, pop times and
        /// vertex snapshot from the previous line do not carry over.
        /// </summary>
        public IEnumerator Play(string rawText, CharacterProfile speaker, EmotionProfile emotion)
        {
            _isPlaying = true;
            _skipRequested = false;
            _visibleCharactersPrinted = 0;
            _revealedCharacters = 0;
            _characterRevealTimes.Clear();
            _hasCachedMeshInfo = false;
            SetPageContinueHintVisible(false);

            // Exits without calling FinishPlaying, so nothing is revealed and only IsPlaying is
            // cleared.
            if (bodyText == null)
            {
                Debug.LogError("[TypewriterTextRenderer] Missing bodyText reference.", this);
                _isPlaying = false;
                yield break;
            }

            if (bubbleAnimator != null)
            {
                bubbleAnimator.SetEmotion(emotion);
                bubbleAnimator.SetManualShake(false);
                if (punchBubbleOnLineStart)
                    bubbleAnimator.Punch();
            }

            if (voicePlayer != null)
                voicePlayer.ResetCounter();

            // Null text becomes empty. The glyph list and the rich text both come from this one
            // cleaned string, so the reveal loop advances one TMP character for each glyph it
            // handles.
            string cleaned = DialogueTextCleaner.Clean(rawText ?? string.Empty);
            string richText = DialogueMarkupParser.ToRichText(cleaned);
            List<RevealGlyph> glyphs = BuildRevealGlyphs(cleaned);

            // The full text is laid out here with zero characters shown, which keeps words from
            // jumping to the next line as they are typed.
            PrepareTmpText(richText);

            if (!useMaxVisibleCharacters)
            {
                // Legacy mode is intentionally discouraged, but kept for rollback/debugging.
                bodyText.text = string.Empty;
                // Shows the whole line in one step, with no per-letter timing or voice.
                yield return LegacyAppendMode(cleaned, speaker, emotion);
                FinishPlaying();
                yield break;
            }

            yield return RevealWithStableLayout(glyphs, speaker, emotion);
            FinishPlaying();
        }

        /// <summary>
        /// Page overflow makes TMP split the text into pages by the label's bounds. pageToDisplay
        /// is one-based, so 1 shows the first page. The rebuild fills textInfo with page data
        /// before the first reveal reads it.
        /// </summary>
        private void PrepareTmpText(string richText)
        {
            bodyText.richText = true;
            bodyText.textWrappingMode = TextWrappingModes.Normal;
            bodyText.overflowMode = autoPaginate
                ? TextOverflowModes.Page
                : TextOverflowModes.Overflow;
            bodyText.pageToDisplay = 1;
            bodyText.text = richText ?? string.Empty;
            bodyText.maxVisibleCharacters = 0;
            RebuildMesh();
        }

        private void RebuildMesh()
        {
            bodyText.ForceMeshUpdate();
            // The vertices are snapshotted after every mesh rebuild, so they hold the letters
            // shown now. Letter pop restores from this snapshot every frame, so scaling never
            // builds up from one frame to the next.
            _cachedMeshInfo = bodyText.textInfo != null ? bodyText.textInfo.CopyMeshInfoVertexData() : null;
            _hasCachedMeshInfo = _cachedMeshInfo != null && _cachedMeshInfo.Length > 0;
        }

        /// <summary>
        /// Turns parsed tokens into one entry per character, each carrying the tag state active at
        /// that character. Pause tokens add up into a pending pause that is attached to the next
        /// character and then cleared. Pauses of 0.5 and 0.2 before a letter give it pauseBefore
        /// 0.7, and negative values count as 0. Pauses after the last character have nothing to
        /// attach to and are dropped. Carriage returns are left out.
        /// </summary>
        private List<RevealGlyph> BuildRevealGlyphs(string rawText)
        {
            var result = new List<RevealGlyph>();
            List<DialogueToken> tokens = DialogueMarkupParser.Parse(rawText);

            float speedMultiplier = 1f;
            float volumeMultiplier = 1f;
            float tokenPauseBefore = 0f;
            bool shakeActive = false;

            foreach (DialogueToken token in tokens)
            {
                switch (token.type)
                {
                    case DialogueTokenType.Text:
                        if (string.IsNullOrEmpty(token.text))
                            break;

                        for (int i = 0; i < token.text.Length; i++)
                        {
                            char c = token.text[i];
                            if (c == '\r')
                                continue;

                            result.Add(new RevealGlyph(
                                c,
                                speedMultiplier,
                                volumeMultiplier,
                                tokenPauseBefore,
                                shakeActive));

                            tokenPauseBefore = 0f;
                        }
                        break;

                    case DialogueTokenType.Pause:
                        tokenPauseBefore += Mathf.Max(0f, token.numberValue);
                        break;

                    case DialogueTokenType.TagStart:
                        ApplyTagStart(token, ref speedMultiplier, ref volumeMultiplier, ref shakeActive);
                        break;

                    case DialogueTokenType.TagEnd:
                        ApplyTagEnd(token, ref speedMultiplier, ref volumeMultiplier, ref shakeActive);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Each outer pass handles a pending skip, then a page break, then up to the per-frame
        /// budget of glyphs, and then yields one frame. An empty line returns at once, leaving
        /// FinishPlaying to show everything.
        /// </summary>
        private IEnumerator RevealWithStableLayout(List<RevealGlyph> glyphs, CharacterProfile speaker, EmotionProfile emotion)
        {
            if (glyphs == null || glyphs.Count == 0)
                yield break;

            int glyphIndex = 0;
            while (glyphIndex < glyphs.Count)
            {
                // A skip fills the rest of the shown page. On the last page the reveal ends and
                // FinishPlaying shows the rest. Otherwise glyphIndex moves to the first character
                // after the filled page.
                if (_skipRequested)
                {
                    RevealToEndOfCurrentPage();
                    _skipRequested = false;
                    if (HasMorePagesAfterCurrent())
                    {
                        // Typing goes on from the next page's first glyph, once the page break
                        // below has waited for the click and shown that page.
                        glyphIndex = _revealedCharacters;
                    }
                    else
                    {
                        yield break;
                    }
                }
                // Compares the page of the last shown character with the page of the next one. If
                // page 0 ends at index 57 and 58 characters are shown, current is 0 and next is 1.
                // The page is then completed, the loop waits for a click, and pageToDisplay
                // becomes 2. Both helpers return 0 with pagination off, so this branch never fires
                // in that case.
                int currentPage = GetCurrentPageForVisibleCharacterIndex(_revealedCharacters);
                int nextPage = GetPageForVisibleCharacterIndex(_revealedCharacters);
                if (autoPaginate && _revealedCharacters > 0 && nextPage > currentPage)
                {
                    RevealToEndOfPage(currentPage);
                    yield return WaitForPageAdvance();
                    bodyText.pageToDisplay = Mathf.Max(1, nextPage + 1);
                    // A new page changes which vertices are drawn, so the snapshot is refreshed.
                    RebuildMesh();
                }

                // At least one glyph is handled per pass, even if the inspector value is 0.
                int revealThisFrame = Mathf.Max(1, maxCharactersPerFrame);
                while (revealThisFrame > 0 && glyphIndex < glyphs.Count)
                {
                    RevealGlyph glyph = glyphs[glyphIndex];

                    // The markup pause runs before the character appears; a skip cuts it short.
                    if (glyph.pauseBefore > 0f)
                        yield return WaitOrSkip(glyph.pauseBefore);

                    // Every glyph, whitespace included, raises maxVisibleCharacters by one and
                    // rebuilds the mesh.
                    AdvanceVisibleCharacter();

                    glyphIndex++;

                    bool isWhitespace = char.IsWhiteSpace(glyph.character);

                    // With revealSpacesInstantly on, whitespace neither uses the budget nor waits.
                    // For "a b" at budget 1, the space and b appear together in the pass after a.
                    if (!isWhitespace || !revealSpacesInstantly)
                    {
                        revealThisFrame--;

                        if (!isWhitespace)
                        {
                            _visibleCharactersPrinted++;
                            RegisterLastVisibleCharacterReveal(glyph.shake);
                            if (voicePlayer != null)
                            {
                                // Pitch follows the typing rate, so slow and fast tags also shift
                                // the voice.
                                voicePlayer.PlayCharacter(
                                    glyph.character,
                                    speaker,
                                    emotion,
                                    glyph.volumeMultiplier,
                                    GetRatePitchMultiplier(GetCurrentCps(emotion, glyph.speedMultiplier)));
                            }

                            if (bubbleAnimator != null
                                && bubblePunchEveryNVisibleCharacters > 0
                                && _visibleCharactersPrinted % bubblePunchEveryNVisibleCharacters == 0)
                            {
                                bubbleAnimator.Punch();
                            }
                        }

                        // At the default 40 cps the delay is 0.025 s; with slow (0.52) the rate is
                        // 20.8 cps, about 0.048 s per letter. Any punctuation pause is added after
                        // it.
                        float cps = GetCurrentCps(emotion, glyph.speedMultiplier);
                        float baseDelay = 1f / cps;

                        yield return WaitOrSkip(baseDelay);

                        float punctuationDelay = GetPunctuationPause(glyph.character, emotion);
                        if (punctuationDelay > 0f)
                            yield return WaitOrSkip(punctuationDelay);

                        // Leaves the inner loop so the skip is handled at the top of the next
                        // pass, after the one-frame yield.
                        if (_skipRequested)
                            break;
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// With no emotion the profile rate falls back to 40, and it is never below 1. The tag
        /// multiplier is floored at 0.1 and the result at 1. For example, fast gives 40 × 1.65 = 66
        /// cps.
        /// </summary>
        private float GetCurrentCps(EmotionProfile emotion, float speedMultiplier)
        {
            float profileCps = Mathf.Max(1f, emotion != null ? emotion.charactersPerSecond : 40f);
            return Mathf.Max(1f, profileCps * Mathf.Max(0.1f, speedMultiplier));
        }

        private void AdvanceVisibleCharacter()
        {
            _revealedCharacters++;
            bodyText.maxVisibleCharacters = _revealedCharacters;
            RebuildMesh();
        }

        /// <summary>
        /// Returns the zero-based page of the character at the index, clamped into range. Passed
        /// the reveal count, this is the page of the next character to show.
        /// </summary>
        private int GetPageForVisibleCharacterIndex(int visibleCharacterIndex)
        {
            if (!autoPaginate || bodyText == null || bodyText.textInfo == null)
                return 0;

            TMP_TextInfo textInfo = bodyText.textInfo;
            if (textInfo.characterCount <= 0)
                return 0;

            int safeIndex = Mathf.Clamp(visibleCharacterIndex, 0, textInfo.characterCount - 1);
            return Mathf.Max(0, textInfo.characterInfo[safeIndex].pageNumber);
        }

        /// <summary>
        /// Looks up the index minus one, which is the last shown character. For 0 it clamps to the
        /// first character, so both page helpers agree at the start.
        /// </summary>
        private int GetCurrentPageForVisibleCharacterIndex(int visibleCharacterIndex)
        {
            if (!autoPaginate || bodyText == null || bodyText.textInfo == null)
                return 0;

            int lastVisibleIndex = Mathf.Clamp(visibleCharacterIndex - 1, 0, Mathf.Max(0, bodyText.textInfo.characterCount - 1));
            return Mathf.Max(0, bodyText.textInfo.characterInfo[lastVisibleIndex].pageNumber);
        }

        /// <summary>
        /// pageToDisplay is one-based, so showing page 1 of 3 gives currentPage 0, and 1 &lt; 3 is
        /// true. A pageCount below 1 is treated as 1.
        /// </summary>
        private bool HasMorePagesAfterCurrent()
        {
            if (!autoPaginate || bodyText == null || bodyText.textInfo == null)
                return false;

            int currentPage = Mathf.Max(0, bodyText.pageToDisplay - 1);
            return currentPage + 1 < Mathf.Max(1, bodyText.textInfo.pageCount);
        }

        /// <summary>
        /// Without pagination or page data it reveals everything, like RevealAll but without
        /// clearing pop times or rebuilding the mesh.
        /// </summary>
        private void RevealToEndOfCurrentPage()
        {
            if (!autoPaginate || bodyText == null || bodyText.textInfo == null || bodyText.textInfo.pageCount <= 0)
            {
                bodyText.maxVisibleCharacters = int.MaxValue;
                _revealedCharacters = int.MaxValue / 2;
                return;
            }

            int currentPage = Mathf.Clamp(bodyText.pageToDisplay - 1, 0, bodyText.textInfo.pageCount - 1);
            RevealToEndOfPage(currentPage);
        }

        /// <summary>
        /// Shows up to one past the page's last character index and never lowers the count. If page
        /// 0 ends at index 57, the count becomes 58 unless more is already shown.
        /// </summary>
        private void RevealToEndOfPage(int pageIndex)
        {
            TMP_TextInfo textInfo = bodyText.textInfo;
            if (textInfo == null || textInfo.pageCount <= 0)
            {
                bodyText.maxVisibleCharacters = int.MaxValue;
                _revealedCharacters = int.MaxValue / 2;
                return;
            }

            pageIndex = Mathf.Clamp(pageIndex, 0, textInfo.pageCount - 1);
            int lastIndex = Mathf.Max(textInfo.pageInfo[pageIndex].lastCharacterIndex + 1, _revealedCharacters);
            _revealedCharacters = lastIndex;
            bodyText.maxVisibleCharacters = lastIndex;
            RebuildMesh();
        }

        private IEnumerator WaitForPageAdvance()
        {
            SetPageContinueHintVisible(true);
            // Wait one frame so a skip pressed on the same frame cannot hide the hint
            // or immediately advance without the player seeing the prompt.
            yield return null;
            // Clearing the flag here drops any click made before the prompt appeared, so only a
            // fresh RequestSkip advances the page.
            _skipRequested = false;
            while (!_skipRequested)
                yield return null;
            _skipRequested = false;
            SetPageContinueHintVisible(false);
        }

        private void SetPageContinueHintVisible(bool visible)
        {
            if (pageContinueHintRoot != null)
                pageContinueHintRoot.SetActive(visible);
        }

        /// <summary>
        /// Clearing the pop times stops any running letter pop, and the rebuild leaves the snapshot
        /// matching the full text.
        /// </summary>
        private void RevealAll()
        {
            bodyText.maxVisibleCharacters = int.MaxValue;
            _revealedCharacters = int.MaxValue / 2;
            _characterRevealTimes.Clear();
            RebuildMesh();
        }

        /// <summary>
        /// Runs after both reveal paths; shake off and hint hidden leave the bubble at rest between
        /// lines.
        /// </summary>
        private void FinishPlaying()
        {
            RevealAll();
            SetPageContinueHintVisible(false);

            if (bubbleAnimator != null)
                bubbleAnimator.SetManualShake(false);

            _isPlaying = false;
            _skipRequested = false;
        }

        /// <summary>
        /// Tags scale the running multipliers, so nesting compounds: slow inside fast gives 1.65 ×
        /// 0.52 ≈ 0.858. Unknown tag names change nothing.
        /// </summary>
        private void ApplyTagStart(DialogueToken token, ref float speedMultiplier, ref float volumeMultiplier, ref bool shakeActive)
        {
            switch (token.name)
            {
                case "slow":
                    speedMultiplier *= 0.52f;
                    break;

                case "fast":
                    speedMultiplier *= 1.65f;
                    break;

                case "quiet":
                    volumeMultiplier *= 0.35f;
                    break;

                case "loud":
                    volumeMultiplier *= 1.55f;
                    break;

                case "shake":
                    shakeActive = true;
                    break;
            }
        }

        /// <summary>
        /// Each end tag divides by the factor its start tag multiplied by, which restores the outer
        /// value. Shake is a single on/off, so the first shake end turns it off even inside another
        /// shake.
        /// </summary>
        private void ApplyTagEnd(DialogueToken token, ref float speedMultiplier, ref float volumeMultiplier, ref bool shakeActive)
        {
            switch (token.name)
            {
                case "slow":
                    speedMultiplier /= 0.52f;
                    break;

                case "fast":
                    speedMultiplier /= 1.65f;
                    break;

                case "quiet":
                    volumeMultiplier /= 0.35f;
                    break;

                case "loud":
                    volumeMultiplier /= 1.55f;
                    break;

                case "shake":
                    shakeActive = false;
                    break;
            }
        }

        /// <summary>
        /// Shows the whole line at once with no per-letter timing, voice or punch, then yields a
        /// single frame.
        /// </summary>
        private IEnumerator LegacyAppendMode(string rawText, CharacterProfile speaker, EmotionProfile emotion)
        {
            string richText = DialogueMarkupParser.ToRichText(rawText ?? string.Empty);
            bodyText.text = richText;
            bodyText.maxVisibleCharacters = int.MaxValue;
            yield return null;
        }

        /// <summary>
        /// Walks back from the last shown character to the newest one that renders, since spaces
        /// have no quad to animate. Shaken letters are backdated by 18 percent of the duration, so
        /// with 0.145 s their pop starts about 0.026 s in.
        /// </summary>
        private void RegisterLastVisibleCharacterReveal(bool emphasize)
        {
            if (!enableLetterPop || bodyText == null)
                return;

            TMP_TextInfo textInfo = bodyText.textInfo;
            if (textInfo == null || textInfo.characterCount == 0)
                return;

            for (int i = Mathf.Clamp(_revealedCharacters - 1, 0, textInfo.characterCount - 1); i >= 0; i--)
            {
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                _characterRevealTimes[i] = Time.unscaledTime;
                if (emphasize)
                    _characterRevealTimes[i] -= letterPopDuration * 0.18f;
                break;
            }
        }

        /// <summary>
        /// Each frame starts from the clean snapshot and displaces only letters whose pop is still
        /// running, so effects never accumulate. At default values with t = 0.5, bounce is 0.875
        /// and settle is 0. That gives a scale of about 1.092 and a lift of about 1.93 pixels.
        /// </summary>
        private void AnimateVisibleLetters()
        {
            if (!enableLetterPop || bodyText == null || !_hasCachedMeshInfo || _cachedMeshInfo == null || _cachedMeshInfo.Length == 0)
                return;

            TMP_TextInfo textInfo = bodyText.textInfo;
            if (textInfo == null || textInfo.characterCount == 0)
                return;

            RestoreCachedVertices(textInfo);

            bool changedAnyVertices = false;
            float now = Time.unscaledTime;
            float duration = Mathf.Max(0.01f, letterPopDuration);

            for (int i = 0; i < textInfo.characterCount; i++)
            {
                TMP_CharacterInfo c = textInfo.characterInfo[i];
                if (!c.isVisible || !_characterRevealTimes.TryGetValue(i, out float revealTime))
                    continue;

                float age = now - revealTime;
                // Letters outside their pop window stay at their snapshot position.
                if (age < 0f || age > duration)
                    continue;

                float t = Mathf.Clamp01(age / duration);
                float bounce = Mathf.Sin(t * Mathf.PI) * (1f - t * 0.25f);
                float settle = Mathf.Sin(t * Mathf.PI * 2f) * (1f - t) * letterSettlePixels;
                float scale = 1f + letterPopScale * bounce;
                float lift = letterPopLiftPixels * bounce + settle;

                int materialIndex = c.materialReferenceIndex;
                int vertexIndex = c.vertexIndex;
                Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;
                // Vertices 0 and 2 are opposite corners of the glyph quad, so their midpoint is
                // the quad centre used as the scaling pivot.
                Vector3 center = (vertices[vertexIndex] + vertices[vertexIndex + 2]) * 0.5f;
                Vector3 offset = new Vector3(0f, lift, 0f);

                for (int v = 0; v < 4; v++)
                {
                    int vi = vertexIndex + v;
                    vertices[vi] = (vertices[vi] - center) * scale + center + offset;
                }

                changedAnyVertices = true;
            }

            if (!changedAnyVertices)
                return;

            // Pushes the modified vertex arrays to every mesh, one per material, and only when
            // some letter moved.
            for (int i = 0; i < textInfo.meshInfo.Length; i++)
            {
                textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                bodyText.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
            }
        }

        /// <summary>
        /// Copies the snapshot back into the live vertex arrays and pushes each mesh. Arrays whose
        /// length differs from the snapshot are skipped, not partly copied.
        /// </summary>
        private void RestoreCachedVertices(TMP_TextInfo textInfo)
        {
            int count = Mathf.Min(textInfo.meshInfo.Length, _cachedMeshInfo.Length);
            for (int i = 0; i < count; i++)
            {
                Vector3[] source = _cachedMeshInfo[i].vertices;
                Vector3[] target = textInfo.meshInfo[i].vertices;
                if (source == null || target == null || source.Length != target.Length)
                    continue;

                System.Array.Copy(source, target, source.Length);
                textInfo.meshInfo[i].mesh.vertices = target;
                bodyText.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
            }
        }

        /// <summary>
        /// Maps typing speed to a small pitch shift around 44 cps: 40 cps gives about 0.956 and 66
        /// cps gives 1.015. The result stays within 0.92 to 1.1, so slow text at 20.8 cps clamps to
        /// 0.92.
        /// </summary>
        private static float GetRatePitchMultiplier(float charactersPerSecond)
        {
            float normalized = charactersPerSecond / 44f;
            return Mathf.Clamp(0.965f + ((normalized - 1f) * 0.1f), 0.92f, 1.1f);
        }

        /// <summary>
        /// This pause comes after a character's normal delay. Colon and semicolon reuse the comma
        /// pause, and a null emotion means no punctuation pauses.
        /// </summary>
        private float GetPunctuationPause(char c, EmotionProfile emotion)
        {
            if (emotion == null)
                return 0f;

            switch (c)
            {
                case '.':
                    return emotion.dotPause;
                case ',':
                    return emotion.commaPause;
                case '?':
                    return emotion.questionPause;
                case '!':
                    return emotion.exclamationPause;
                case '…':
                    return emotion.ellipsisPause;
                case ':':
                    return emotion.commaPause;
                case ';':
                    return emotion.commaPause;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Counts unscaled time, so it still runs when timeScale is 0, and any positive wait lasts
        /// at least one frame. At 60 fps a 0.025 s wait takes two frames. A skip ends it early
        /// without clearing the flag, so callers see the skip too.
        /// </summary>
        private IEnumerator WaitOrSkip(float seconds)
        {
            if (seconds <= 0f)
                yield break;

            float elapsed = 0f;
            while (elapsed < seconds)
            {
                if (_skipRequested)
                    yield break;

                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Per-character snapshot of the tag state at that character, plus the pause to wait before
        /// showing it.
        /// </summary>
        private readonly struct RevealGlyph
        {
            public readonly char character;
            public readonly float speedMultiplier;
            public readonly float volumeMultiplier;
            public readonly float pauseBefore;
            public readonly bool shake;

            public RevealGlyph(char character, float speedMultiplier, float volumeMultiplier, float pauseBefore, bool shake)
            {
                this.character = character;
                this.speedMultiplier = speedMultiplier;
                this.volumeMultiplier = volumeMultiplier;
                this.pauseBefore = pauseBefore;
                this.shake = shake;
            }
        }
    }
}
