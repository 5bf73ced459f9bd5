/*
 * Builds, once per content object, an in-memory dialogue database for the map's characters and
 * picks which dialogue graph a map point should open. GetOrCreate creates a skin, ten character
 * profiles with generated voice clips and portraits, eleven emotion profiles, and the scripted
 * graphs, then keeps the result in static fields until the content reference changes or ClearCache
 * runs. GetDialogueId maps a point id, its runtime state and the run phase to a graph id, so its
 * ids must match those registered by the Add*Graphs methods. Graph building goes through AddGraph,
 * which keeps the first graph for an id, so the scripted graphs win over the raided fallbacks
 * added last.
 */
using System.Collections.Generic;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Data;
using ReusableDialogueSystem;
using UnityEngine;

namespace KingdomOfPromisesV2.Dialogue
{
    public static class KopV2DialogueDatabaseFactory
    {
        /// <summary>
        /// The content reference the cached database was built from; GetOrCreate compares it by
        /// reference identity, not by value.
        /// </summary>
        private static KopV2ContentDatabase cachedContent;
        /// <summary>
        /// Shared result of the last build, handed out to every caller until the content reference
        /// changes or ClearCache resets it.
        /// </summary>
        private static DialogueDatabase cachedDatabase;

        /// <summary>
        /// Returns the cached database when it exists and was built from this same content
        /// instance; otherwise builds and caches a new one, replacing both static fields.
        /// </summary>
        public static DialogueDatabase GetOrCreate(KopV2ContentDatabase content)
        {
            // The comparison against null uses Unity's overloaded equality, so a destroyed
            // database also counts as missing and is rebuilt. Passing null content twice matches
            // too, because ReferenceEquals(null, null) is true.
            if (cachedDatabase != null && ReferenceEquals(cachedContent, content)) return cachedDatabase;
            cachedContent = content;
            // A fresh ScriptableObject is created on each rebuild, and the previous instance is no
            // longer referenced here.
            cachedDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
            cachedDatabase.name = "KopV2_RuntimeDialogueDatabase";
            // Characters and emotions go in before dialogues, so every speaker and emotion id the
            // graphs use is already registered when the graphs are added.
            cachedDatabase.defaultSkin = CreateSkin();
            AddCharacters(cachedDatabase);
            AddEmotions(cachedDatabase);
            AddDialogues(cachedDatabase, content);
            return cachedDatabase;
        }

        /// <summary>Сбрасывает кэш базы диалогов.</summary>
        public static void ClearCache()
        {
            // Dropping both references makes the next GetOrCreate build new instances even when it
            // gets the same content object.
            cachedContent = null;
            cachedDatabase = null;
        }

        /// <summary>
        /// Picks a graph id from the point, its state and the run phase. Unknown points give an
        /// empty string. For example, point_mine in Act2 with PromiseBrokenState gives prefix
        /// "brum" and returns "brum_act2_broken". The same point with RaidedState returns
        /// "brum_act2_raided", which exists only if AddRaidedFallbackGraphs found that point in the
        /// content.
        /// </summary>
        public static string GetDialogueId(MapPointDefinition point, PointRuntimeState pointState, GameState state)
        {
            if (point == null) return string.Empty;
            // The capital ignores pointState and has only two outcomes, chosen by the phase alone.
            // A null state counts as not Act2 and gets the old king.
            if (point.PointId == "point_capital")
                return state != null && state.Phase == RunPhase.Act2 ? "past_hero_final_act2" : "old_king_final_act1";
            var prefix = PrefixForPoint(point.PointId);
            if (string.IsNullOrEmpty(prefix)) return string.Empty;
            // Act1, a missing game state, or an untouched point all fall back to the first-act
            // graph, whatever the other conditions are.
            if (state == null || state.Phase == RunPhase.Act1 || pointState == PointRuntimeState.BaseState)
                return prefix + "_act1";
            if (pointState == PointRuntimeState.PromiseFulfilledState) return prefix + "_act2_fulfilled";
            if (pointState == PointRuntimeState.PromiseBrokenState) return prefix + "_act2_broken";
            if (pointState == PointRuntimeState.RaidedState) return prefix + "_act2_raided";
            // Any remaining state, such as a phase other than Act1 with a state not listed above,
            // also falls back to the first-act graph.
            return prefix + "_act1";
        }

        /// <summary>
        /// Maps a point id to the character prefix used in graph ids, character ids and portrait
        /// file names. Unknown ids return an empty string, which callers treat as no dialogue.
        /// </summary>
        private static string PrefixForPoint(string pointId)
        {
            switch (pointId)
            {
                case "point_village": return "marta";
                case "point_mine": return "brum";
                case "point_monastery": return "abel";
                case "point_forest": return "lisa";
                case "point_fortress": return "roland";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Creates the default skin shared by every dialogue in the database. The colour and size
        /// values are fixed constants passed straight to the skin fields.
        /// </summary>
        private static DialogueUISkin CreateSkin()
        {
            var skin = ScriptableObject.CreateInstance<DialogueUISkin>();
            skin.name = "KopV2_RuntimeDialogueSkin";
            skin.useBubbleTail = false;
            skin.usePortrait = true;
            skin.useInputHint = true;
            skin.bubbleColor = new Color(1f, 0.965f, 0.835f, 0.995f);
            skin.nameTagColor = new Color(0.96f, 0.57f, 0.22f, 0.985f);
            skin.bodyTextColor = new Color(0.35f, 0.27f, 0.17f, 1f);
            skin.speakerNameColorFallback = new Color(0.34f, 0.16f, 0.06f, 1f);
            skin.inputHintColor = new Color(0.50f, 0.38f, 0.24f, 0.52f);
            skin.choiceNormalTextColor = new Color(0.98f, 0.93f, 0.82f, 1f);
            skin.choiceHighlightedTextColor = new Color(1f, 0.98f, 0.9f, 1f);
            // Each text element uses TextMesh Pro's project-wide default font asset, so changing
            // that setting changes all dialogue text.
            skin.bodyFont = TMPro.TMP_Settings.defaultFontAsset;
            skin.speakerNameFont = TMPro.TMP_Settings.defaultFontAsset;
            skin.choiceFont = TMPro.TMP_Settings.defaultFontAsset;
            skin.inputHintFont = TMPro.TMP_Settings.defaultFontAsset;
            skin.bodyFontSize = 25f;
            skin.speakerNameFontSize = 21f;
            skin.choiceFontSize = 20f;
            skin.inputHintFontSize = 15f;
            // Long texts are split and paginated, with at most 3 lines and 100 visible characters
            // per split.
            skin.autoSplitLongText = true;
            skin.maxAutoSplitLines = 3;
            skin.maxAutoSplitVisibleCharacters = 100;
            skin.autoPaginate = true;
            skin.useMaxVisibleCharacters = true;
            // Reveals one character per frame, while spaces appear at once and do not use up that
            // step.
            skin.maxCharactersPerFrame = 1;
            skin.revealSpacesInstantly = true;
            skin.enableLetterPop = false;
            return skin;
        }

        /// <summary>
        /// Registers every speaker id the graphs use. The id string links a node's speakerId to its
        /// profile and is also the prefix for portrait lookups, so renaming an id here means
        /// renaming it in the graphs and the portrait files.
        /// </summary>
        private static void AddCharacters(DialogueDatabase db)
        {
            db.characters.Add(Character("marta", "Марта", new Color(1f, 0.84f, 0.55f), 620f, 520f, 1.08f, 0.045f, 0.48f));
            db.characters.Add(Character("brum", "Брум", new Color(0.28f, 0.12f, 0.04f, 1f), 280f, 220f, 0.72f, 0.035f, 0.55f));
            db.characters.Add(Character("abel", "Авель", new Color(0.92f, 0.86f, 0.62f), 420f, 320f, 0.84f, 0.020f, 0.48f));
            db.characters.Add(Character("lisa", "Лиса", new Color(0.68f, 1f, 0.58f), 690f, 560f, 1.16f, 0.080f, 0.45f));
            db.characters.Add(Character("roland", "Роланд", new Color(0.32f, 0.10f, 0.18f, 1f), 430f, 330f, 0.95f, 0.025f, 0.50f));
            db.characters.Add(Character("old_king", "Старый король", new Color(0.34f, 0.15f, 0.04f, 1f), 220f, 165f, 0.62f, 0.010f, 0.58f));
            db.characters.Add(Character("past_hero", "Прошлый герой", new Color(0.36f, 0.12f, 0.05f, 1f), 260f, 200f, 0.74f, 0.018f, 0.55f));
            db.characters.Add(Character("player", "Принц", new Color(0.7f, 0.84f, 1f), 420f, 320f, 0.88f, 0.025f, 0.48f));
            db.characters.Add(Character("bandit", "Разбойник", new Color(1f, 0.55f, 0.45f, 1f), 360f, 280f, 0.82f, 0.050f, 0.48f));
            db.characters.Add(Character("narrator", "Рассказчик", new Color(0.92f, 0.88f, 0.8f, 1f), 360f, 280f, 0.92f, 0.030f, 0.36f));
        }

        /// <summary>
        /// Builds a profile with three generated voice clips. Vowel and consonant clips use their
        /// own frequencies, and the letter clip uses their average. For Marta, (620 + 520) * 0.5 =
        /// 570. The other clip arguments are the same for every character.
        /// </summary>
        private static CharacterProfile Character(string id, string displayName, Color nameColor, float vowelHz, float consonantHz, float basePitch, float pitchRandom, float volume)
        {
            // portraitTint and hidePortraitWhenMissing set here are only initial values, because
            // ConfigurePortraitStates runs right after and overwrites them.
            var profile = new CharacterProfile
            {
                id = id,
                displayName = displayName,
                nameColor = nameColor,
                portraitTint = new Color(0.22f, 0.14f, 0.08f, 0.92f),
                hidePortraitWhenMissing = false,
                vowelSounds = new[] { KopV2DialogueVoiceFactory.GetClip(vowelHz, 0.028f, 0.7f) },
                consonantSounds = new[] { KopV2DialogueVoiceFactory.GetClip(consonantHz, 0.020f, 0.55f) },
                letterSounds = new[] { KopV2DialogueVoiceFactory.GetClip((vowelHz + consonantHz) * 0.5f, 0.022f, 0.6f) },
                basePitch = basePitch,
                pitchRandom = pitchRandom,
                volume = volume,
                playEveryNCharacters = 1,
                skipSpaces = true,
                skipPunctuation = true
            };
            ConfigurePortraitStates(profile);
            return profile;
        }

        /// <summary>
        /// Fills the portrait fields and named portrait states for a character. Three base sprites
        /// (default, angry, act2) are resolved first, and every other state falls back to one of
        /// them.
        /// </summary>
        private static void ConfigurePortraitStates(CharacterProfile character)
        {
            if (character == null || string.IsNullOrWhiteSpace(character.id)) return;
            // DialogueArtProvider is asked first. Only when it yields null is the Resources folder
            // searched, using the listed alternative name suffixes in order.
            Sprite defaultSprite = DialogueArtProvider.GetPortrait(character.id, DialoguePortraitKind.Act1Default) ?? LoadPortrait(character.id, "normal", "base", "default");
            Sprite angrySprite = DialogueArtProvider.GetPortrait(character.id, DialoguePortraitKind.Act1Angry) ?? LoadPortrait(character.id, "angry", "rage", "battlecry");
            Sprite act2Sprite = DialogueArtProvider.GetPortrait(character.id, DialoguePortraitKind.Act2) ?? LoadPortrait(character.id, "act2", "stage2", "second", "greedy", "rich");
            // Angry and act2 portraits fall back to the default sprite, so one default image is
            // enough for a character to show a face in every state.
            if (angrySprite == null) angrySprite = defaultSprite;
            if (act2Sprite == null) act2Sprite = defaultSprite;
            character.portraitSprite = defaultSprite;
            // A found sprite is shown untinted. Without one, the dim tint from Character stays,
            // and hidePortraitWhenMissing is turned on either way.
            character.portraitTint = defaultSprite != null ? Color.white : character.portraitTint;
            character.hidePortraitWhenMissing = true;

            // Each derived state tries a file named after the state itself, then its base sprite.
            // For example, battlecry tries "<id>_battlecry", then angry, which may itself already
            // be default. When the default is null, every state whose chain ends at default is
            // skipped by AddPortraitState.
            AddPortraitState(character, "normal", defaultSprite);
            AddPortraitState(character, "desperate", LoadPortrait(character.id, "desperate") ?? defaultSprite);
            AddPortraitState(character, "tired", LoadPortrait(character.id, "tired") ?? defaultSprite);
            AddPortraitState(character, "angry", angrySprite);
            AddPortraitState(character, "battlecry", LoadPortrait(character.id, "battlecry") ?? angrySprite);
            AddPortraitState(character, "fanatic", LoadPortrait(character.id, "fanatic") ?? angrySprite);
            AddPortraitState(character, "act2", act2Sprite);
            AddPortraitState(character, "greedy", LoadPortrait(character.id, "greedy") ?? act2Sprite);
            AddPortraitState(character, "sly", LoadPortrait(character.id, "sly") ?? act2Sprite);
            AddPortraitState(character, "noble", LoadPortrait(character.id, "noble") ?? act2Sprite);
            AddPortraitState(character, "royal", LoadPortrait(character.id, "royal") ?? act2Sprite);
            AddPortraitState(character, "cold", LoadPortrait(character.id, "cold") ?? angrySprite);
        }

        /// <summary>
        /// Adds a portrait state only when the id is non-blank and a sprite exists, so a character
        /// with no art at all ends up with an empty portraitStates list.
        /// </summary>
        private static void AddPortraitState(CharacterProfile character, string stateId, Sprite sprite)
        {
            if (character == null || string.IsNullOrWhiteSpace(stateId) || sprite == null) return;
            character.portraitStates.Add(new CharacterPortraitState { id = stateId, sprite = sprite, tint = Color.white });
        }

        /// <summary>
        /// Tries each suffix in the given order and returns the first sprite found. Blank suffixes
        /// are skipped, and null is returned when nothing matches or the character id is blank.
        /// </summary>
        private static Sprite LoadPortrait(string characterId, params string[] states)
        {
            if (string.IsNullOrWhiteSpace(characterId) || states == null) return null;
            for (int i = 0; i < states.Length; i++)
            {
                string state = states[i];
                if (string.IsNullOrWhiteSpace(state)) continue;
                // For each suffix the KopV2 folder is tried before the plain Portraits folder.
                // With ("marta", "normal", "base") the order is KopV2/Portraits/marta_normal,
                // Portraits/marta_normal, KopV2/Portraits/marta_base, Portraits/marta_base.
                Sprite portrait = LoadPortraitAtPath("KopV2/Portraits/" + characterId + "_" + state);
                if (portrait != null) return portrait;
                portrait = LoadPortraitAtPath("Portraits/" + characterId + "_" + state);
                if (portrait != null) return portrait;
            }
            return null;
        }

        /// <summary>
        /// Loads a resource path as a Sprite first, and if that fails, as a Texture2D wrapped into
        /// a new sprite, so portraits can be imported as either asset type.
        /// </summary>
        private static Sprite LoadPortraitAtPath(string resourcePath)
        {
            Sprite sprite = Resources.Load<Sprite>(resourcePath);
            if (sprite != null) return sprite;
            Texture2D texture = Resources.Load<Texture2D>(resourcePath);
            if (texture == null) return null;
            // The generated sprite covers the whole texture, with its pivot at the bottom centre
            // and 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0f), 100f);
        }

        /// <summary>
        /// Registers the emotion ids the graphs and portrait states use. The arguments are, in
        /// order, characters per second, pauses after comma, dot, question and exclamation, then
        /// voice pitch and volume multipliers.
        /// </summary>
        private static void AddEmotions(DialogueDatabase db)
        {
            db.emotions.Add(Emotion("normal", 52f, .12f, .12f, .24f, .18f, 1.00f, 1.00f));
            db.emotions.Add(Emotion("desperate", 47f, .16f, .18f, .30f, .20f, .96f, .95f));
            db.emotions.Add(Emotion("angry", 70f, .06f, .10f, .12f, .08f, .90f, 1.25f));
            db.emotions.Add(Emotion("battlecry", 82f, .04f, .08f, .08f, .04f, .98f, 1.45f));
            db.emotions.Add(Emotion("tired", 35f, .25f, .32f, .45f, .30f, .72f, .72f));
            db.emotions.Add(Emotion("greedy", 44f, .14f, .18f, .20f, .12f, .82f, 1.05f));
            db.emotions.Add(Emotion("fanatic", 64f, .08f, .12f, .15f, .06f, .78f, 1.18f));
            db.emotions.Add(Emotion("sly", 58f, .10f, .14f, .18f, .10f, 1.08f, .92f));
            db.emotions.Add(Emotion("noble", 42f, .16f, .20f, .26f, .12f, .92f, 1.05f));
            db.emotions.Add(Emotion("royal", 34f, .22f, .34f, .45f, .12f, .62f, 1.10f));
            db.emotions.Add(Emotion("cold", 39f, .18f, .26f, .28f, .14f, .72f, .95f));
        }

        /// <summary>
        /// Maps the positional values onto an EmotionProfile. The bubble wobble, punch and shake
        /// values are the same for every emotion.
        /// </summary>
        private static EmotionProfile Emotion(string id, float cps, float comma, float dot, float question, float exclamation, float pitch, float volume)
        {
            // The ellipsis pause is the longer of the dot and question pauses. For "normal",
            // Max(0.12, 0.24) = 0.24; for "angry", Max(0.10, 0.12) = 0.12.
            return new EmotionProfile { id = id, charactersPerSecond = cps, commaPause = comma, dotPause = dot, questionPause = question, exclamationPause = exclamation, ellipsisPause = Mathf.Max(dot, question), voicePitchMultiplier = pitch, voiceVolumeMultiplier = volume, bubbleWobbleAmount = 0.45f, bubblePunchScale = 1f + 0.001f, bubbleShakeAmount = 0f };
        }

        /// <summary>
        /// Scripted graphs are added before the raided fallbacks. Because AddGraph keeps the first
        /// graph for an id, a scripted graph with a raided id would win.
        /// </summary>
        private static void AddDialogues(DialogueDatabase db, KopV2ContentDatabase content)
        {
            AddMartaGraphs(db);
            AddBrumGraphs(db);
            AddAbelGraphs(db);
            AddLisaGraphs(db);
            AddRolandGraphs(db);
            AddFinalGraphs(db);
            AddRaidedFallbackGraphs(db, content);
        }

        /// <summary>
        /// Creates a one-line "&lt;prefix&gt;_act2_raided" graph for each content point that has a
        /// character prefix, so GetDialogueId's raided id can resolve. Null content or a null point
        /// list adds nothing.
        /// </summary>
        private static void AddRaidedFallbackGraphs(DialogueDatabase db, KopV2ContentDatabase content)
        {
            if (content == null || content.Points == null) return;
            for (int i = 0; i < content.Points.Count; i++)
            {
                MapPointDefinition point = content.Points[i];
                // The capital is skipped here, although PrefixForPoint would also reject it with
                // an empty prefix.
                if (point == null || point.PointId == "point_capital") continue;
                string prefix = PrefixForPoint(point.PointId);
                if (string.IsNullOrEmpty(prefix)) continue;
                // A blank or missing RaidedDialogue on the point is replaced by a built-in line.
                // Otherwise the point's own text is used as is.
                string raidedText = string.IsNullOrWhiteSpace(point.RaidedDialogue)
                    ? "После грабежа здесь осталась только сила. Теперь это место живёт по разбойничьим правилам."
                    : point.RaidedDialogue;
                var graph = new DialogueGraph { id = prefix + "_act2_raided", startNodeId = "start" };
                // The single node has no next id and no choices, so the graph ends after the
                // bandit speaks, whichever character owned the point.
                graph.nodes.Add(Node("start", "bandit", "angry", raidedText, null));
                AddGraph(db, graph);
            }
        }

        /// <summary>
        /// The one way graphs enter the database. It ignores a null database or graph and blank
        /// ids.
        /// </summary>
        private static void AddGraph(DialogueDatabase db, DialogueGraph graph)
        {
            if (db == null || graph == null || string.IsNullOrWhiteSpace(graph.id)) return;
            // Existing ids are left untouched, so the first graph registered under an id is kept.
            // If two content points share a prefix, only the first point's raided text is used.
            if (db.GetDialogue(graph.id) != null) return;
            db.dialogues.Add(graph);
        }

        /// <summary>
        /// Joins the given lines into one text with newline separators. T("a", "b") gives "a\nb",
        /// and a single argument is returned unchanged.
        /// </summary>
        private static string T(params string[] lines) { return string.Join("\n", lines); }

        /// <summary>
        /// A node without a next id ends the graph unless choices are added to it later, which is
        /// how each choice node below is built.
        /// </summary>
        private static DialogueNode Node(string id, string speaker, string emotion, string text, string next = null)
        {
            return new DialogueNode { id = id, speakerId = speaker, emotionId = emotion, text = text, nextNodeId = next };
        }

        /// <summary>
        /// Effects are copied into the choice's list in the given order.
        /// </summary>
        private static DialogueChoice Choice(string text, string next, params DialogueEffect[] effects)
        {
            var choice = new DialogueChoice { text = text, nextNodeId = next };
            if (effects != null) choice.effects.AddRange(effects);
            return choice;
        }

        /// <summary>
        /// Packs an effect into its generic fields. Unused fields keep their defaults, so
        /// Effect("add_unit", "peasant_militia", 3) carries intValue 3, boolValue false and an
        /// empty stringValue.
        /// </summary>
        private static DialogueEffect Effect(string type, string key = "", int intValue = 0, bool boolValue = false, string stringValue = "")
        {
            return new DialogueEffect { type = type, key = key, intValue = intValue, boolValue = boolValue, stringValue = stringValue };
        }

        /// <summary>Эффект диалога: передаёт результат встречи.</summary>
        private static DialogueEffect KopAction(KopV2DialogueResolution resolution)
        {
            // The enum value's name becomes the key, so KopV2DialogueResolution.Promise gives key
            // "Promise" with type "kop_action".
            return Effect("kop_action", resolution.ToString());
        }

        /// <summary>
        /// Each character method registers three graphs: act1, act2_fulfilled and act2_broken,
        /// matching GetDialogueId's suffixes. Every graph starts at "start", follows a chain of
        /// next ids to a node named "choice", and each choice jumps to a final node with no next
        /// id.
        /// </summary>
        private static void AddMartaGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "marta_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "marta", "desperate", T("Ваша милость...", "Я Марта, староста этой деревни."), "hunger"));
            g.nodes.Add(Node("hunger", "marta", "desperate", "Люди голодают.", "tax"));
            g.nodes.Add(Node("tax", "marta", "angry", T("Королевские сборщики податей выгребли всё,", "даже гнилую картошку забрали."), "rumor"));
            g.nodes.Add(Node("rumor", "marta", "desperate", "Говорят, вы идёте против короля.", "ask"));
            g.nodes.Add(Node("ask", "marta", "desperate", T("Пообещайте нам землю,", "и мы пойдём за вами."), "choice"));
            var choice = Node("choice", "marta", "normal", "Что вы решите?");
            // Each choice's first effect is the kop_action resolution. The rest set a flag with
            // boolValue true, add units with the count in intValue, or add a resource amount.
            choice.choices.Add(Choice("Взять обещание", "promise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "promise_marta_taken", 0, true), Effect("add_unit", "peasant_militia", 3)));
            choice.choices.Add(Choice("Ограбить деревню", "rob", KopAction(KopV2DialogueResolution.Raid), Effect("set_flag", "village_robbed", 0, true), Effect("add_resource", "food", 3)));
            g.nodes.Add(choice);
            g.nodes.Add(Node("promise", "marta", "battlecry", "[fast][loud][big]Короля на вилы![/big][/loud][/fast]"));
            g.nodes.Add(Node("rob", "marta", "angry", "[loud][big]Что вы делаете?![/big][/loud]"));
            AddGraph(db, g);

            // In the fulfilled-promise graph both options still carry the Promise or Raid
            // resolution. The second option starts a battle, keyed by a string, instead of
            // granting units.
            var f = new DialogueGraph { id = "marta_act2_fulfilled", startNodeId = "start" };
            f.nodes.Add(Node("start", "marta", "greedy", "Опять восстание?", "no"));
            f.nodes.Add(Node("no", "marta", "greedy", T("Нет.", "Я своё уже получила."), "mine"));
            f.nodes.Add(Node("mine", "marta", "greedy", T("Земля моя.", "Амбар мой.", "Люди потерпят."), "leave"));
            f.nodes.Add(Node("leave", "marta", "greedy", T("Уходите,", "пока я не позвала стражу."), "choice"));
            var choice2 = Node("choice", "marta", "greedy", "Что сделаете?");
            choice2.choices.Add(Choice("Поднять восстание", "revolt", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "marta_rich_oppressor", 0, true)));
            choice2.choices.Add(Choice("Напасть на Марту", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "marta_guards")));
            f.nodes.Add(choice2);
            f.nodes.Add(Node("revolt", "player", "angry", T("Народ берётся за оружие.", "Прогоним тиранов.")));
            f.nodes.Add(Node("attack", "player", "cold", "Нам нужен твой амбар."));
            AddGraph(db, f);

            // The broken-promise graph opens with the player speaking, then the character offers
            // to join. Its choice node is named "choice" like the others.
            var b = new DialogueGraph { id = "marta_act2_broken", startNodeId = "start" };
            b.nodes.Add(Node("start", "player", "noble", "Мы свергнем короля-тирана.", "curse"));
            b.nodes.Add(Node("curse", "marta", "angry", T("Король, мудак.", "Слов не держит."), "ally"));
            b.nodes.Add(Node("ally", "marta", "battlecry", T("Мы поможем тебе свергнуть его.", "Скажите только слово,", "и вилы снова выйдут на дорогу."), "choice"));
            var choice3 = Node("choice", "marta", "angry", "Мы заодно?");
            choice3.choices.Add(Choice("Поднять деревню", "raise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "marta_allied", 0, true), Effect("add_unit", "peasant_militia", 4)));
            choice3.choices.Add(Choice("Напасть на Марту", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "marta_village")));
            b.nodes.Add(choice3);
            b.nodes.Add(Node("raise", "marta", "battlecry", "Вилы снова выйдут на дорогу."));
            b.nodes.Add(Node("attack", "marta", "desperate", T("Что вы делаете?!", "Мы же заодно!")));
            AddGraph(db, b);
        }

        /// <summary>
        /// Same three-graph layout as Marta's. The fulfilled graph adds a character reply after
        /// each option, so those branches are two nodes long.
        /// </summary>
        private static void AddBrumGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "brum_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "brum", "tired", T("Ну вот и вы.", "Очередной человек с большим делом и чистыми руками."), "name"));
            g.nodes.Add(Node("name", "brum", "tired", "Я Брум.", "grave"));
            g.nodes.Add(Node("grave", "brum", "tired", T("Эти люди копают королю железо,", "серебро и собственные могилы."), "mine"));
            g.nodes.Add(Node("mine", "brum", "tired", "Шахта ест людей быстрее, чем корона платит.", "ask"));
            g.nodes.Add(Node("ask", "brum", "desperate", T("Пообещайте нам право на руду и свободный труд,", "и мои лопаты пойдут за вами."), "choice"));
            var choice = Node("choice", "brum", "normal", "Что вы решите?");
            choice.choices.Add(Choice("Взять обещание", "promise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "promise_brum_taken", 0, true), Effect("add_unit", "miner_militia", 3)));
            choice.choices.Add(Choice("Ограбить шахту", "rob", KopAction(KopV2DialogueResolution.Raid), Effect("set_flag", "mine_robbed", 0, true), Effect("add_resource", "ore", 3)));
            g.nodes.Add(choice);
            g.nodes.Add(Node("promise", "brum", "battlecry", T("Кирки вверх.", "Сегодня копаем не вниз,", "а в сторону трона.")));
            g.nodes.Add(Node("rob", "brum", "angry", "Значит, пришли закопать нас!"));
            AddGraph(db, g);

            var f = new DialogueGraph { id = "brum_act2_fulfilled", startNodeId = "start" };
            f.nodes.Add(Node("start", "brum", "greedy", "Восстание?", "got"));
            f.nodes.Add(Node("got", "brum", "greedy", T("Я уже восстал.", "И получил шахту."), "mine"));
            f.nodes.Add(Node("mine", "brum", "greedy", T("Печать моя.", "Руда моя."), "leave"));
            f.nodes.Add(Node("leave", "brum", "greedy", "Идите дальше.", "choice"));
            var choice2 = Node("choice", "brum", "greedy", "Что сделаете?");
            choice2.choices.Add(Choice("Поднять рабочих", "revolt", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "brum_mine_owner", 0, true)));
            choice2.choices.Add(Choice("Напасть за металл", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "brum_mine")));
            f.nodes.Add(choice2);
            // The player's line chains to Brum's reply through "brum_reply", which must match the
            // id of the node added on the next line.
            f.nodes.Add(Node("revolt", "player", "angry", T("Рабочие снова берутся за кирки.", "Свергнем тирана."), "brum_reply"));
            f.nodes.Add(Node("brum_reply", "brum", "greedy", T("Рабочие берутся за кирки каждый день.", "Разница только в том,", "кто считает руду.")));
            f.nodes.Add(Node("attack", "player", "cold", "Нам нужен металл.", "brum_attack"));
            f.nodes.Add(Node("brum_attack", "brum", "angry", "Тогда придётся взять его вместе с кровью."));
            AddGraph(db, f);

            var b = new DialogueGraph { id = "brum_act2_broken", startNodeId = "start" };
            b.nodes.Add(Node("start", "player", "noble", "Мы свергнем короля-тирана.", "promise"));
            b.nodes.Add(Node("promise", "brum", "angry", T("Король обещал.", "Но не выполнил."), "earth"));
            b.nodes.Add(Node("earth", "brum", "tired", "Оставил нас в земле.", "strike"));
            b.nodes.Add(Node("strike", "brum", "angry", T("Но если трон снова треснет,", "я ударю первым."), "choice"));
            var choice3 = Node("choice", "brum", "angry", "Кирки за нас?");
            choice3.choices.Add(Choice("Взять шахтёров", "ally", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "brum_allied", 0, true), Effect("add_unit", "miners", 3)));
            choice3.choices.Add(Choice("Напасть на Брума", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "brum_workers")));
            b.nodes.Add(choice3);
            b.nodes.Add(Node("ally", "brum", "battlecry", "Трон треснет от первого удара."));
            b.nodes.Add(Node("attack", "brum", "desperate", T("Мы же копали тебе дорогу к трону.", "А ты решил закопать нас обратно?")));
            AddGraph(db, b);
        }

        /// <summary>
        /// Abel's graphs follow the same layout. In the fulfilled graph the revolt branch runs
        /// through two reply nodes before ending.
        /// </summary>
        private static void AddAbelGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "abel_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "abel", "normal", "Мир тебе, путник.", "name"));
            g.nodes.Add(Node("name", "abel", "normal", "Я Авель.", "work"));
            g.nodes.Add(Node("work", "abel", "normal", T("Здесь мы лечим раненых, хороним бедных", "и молимся за тех, кто не заслужил молитвы."), "army"));
            g.nodes.Add(Node("army", "abel", "desperate", T("Король забирает наших лекарей в армию.", "Раненые остаются умирать на полу."), "ask"));
            g.nodes.Add(Node("ask", "abel", "normal", T("Пообещайте сделать наш монастырь государственной верой,", "и мы поможем вашему войску."), "choice"));
            var choice = Node("choice", "abel", "normal", "Что вы решите?");
            choice.choices.Add(Choice("Взять обещание", "promise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "promise_abel_taken", 0, true), Effect("add_unit", "monk_healers", 2)));
            choice.choices.Add(Choice("Ограбить монастырь", "rob", KopAction(KopV2DialogueResolution.Raid), Effect("set_flag", "monastery_robbed", 0, true), Effect("add_resource", "medicine", 3)));
            g.nodes.Add(choice);
            g.nodes.Add(Node("promise", "abel", "normal", "Тогда пусть милость идёт рядом с мечом."));
            g.nodes.Add(Node("rob", "abel", "angry", T("Даже королевские сборщики", "сначала стучали в ворота.")));
            AddGraph(db, g);

            var f = new DialogueGraph { id = "abel_act2_fulfilled", startNodeId = "start" };
            f.nodes.Add(Node("start", "abel", "fanatic", "Вы снова зовёте к восстанию?", "no"));
            f.nodes.Add(Node("no", "abel", "fanatic", T("Нет.", "Мы теперь глас народа."), "order"));
            f.nodes.Add(Node("order", "abel", "fanatic", T("А кто против гласа народа,", "тот против святого порядка."), "choice"));
            var choice2 = Node("choice", "abel", "fanatic", "Что сделаете?");
            choice2.choices.Add(Choice("Спорить о свободе", "revolt", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "abel_state_faith", 0, true)));
            choice2.choices.Add(Choice("Напасть за запасы", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "abel_fanatics")));
            f.nodes.Add(choice2);
            f.nodes.Add(Node("revolt", "player", "angry", T("Им нужна не проповедь,", "а свобода."), "abel_reply1"));
            f.nodes.Add(Node("abel_reply1", "abel", "fanatic", T("Свобода без милосердия", "быстро становится новым палачом."), "abel_reply2"));
            f.nodes.Add(Node("abel_reply2", "abel", "fanatic", T("А милосердие без послушания,", "ересь.")));
            f.nodes.Add(Node("attack", "player", "cold", T("Нам не нужна твоя молитва.", "Нам нужны твои запасы."), "abel_attack"));
            f.nodes.Add(Node("abel_attack", "abel", "fanatic", T("Тогда вы тоже еретики.", "[loud]Смерть еретикам![/loud]")));
            AddGraph(db, f);

            var b = new DialogueGraph { id = "abel_act2_broken", startNodeId = "start" };
            b.nodes.Add(Node("start", "player", "noble", "Мы свергнем короля-тирана.", "abel"));
            b.nodes.Add(Node("abel", "abel", "fanatic", T("Король, богохульник!", "[loud]Смерть еретикам!!![/loud]"), "choice"));
            var choice3 = Node("choice", "abel", "fanatic", "Он поможет?");
            choice3.choices.Add(Choice("Взять фанатиков", "ally", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "abel_allied", 0, true), Effect("add_unit", "zealots", 3)));
            choice3.choices.Add(Choice("Напасть на Авеля", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "abel_monastery")));
            b.nodes.Add(choice3);
            b.nodes.Add(Node("ally", "abel", "fanatic", "Меч очистит дорогу."));
            b.nodes.Add(Node("attack", "abel", "fanatic", T("Ты тоже еретик!", "Смерть.")));
            AddGraph(db, b);
        }

        /// <summary>
        /// Lisa's graphs use the "sly" emotion almost everywhere. Her broken-promise attack branch
        /// continues through a "lost" node before ending.
        /// </summary>
        private static void AddLisaGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "lisa_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "lisa", "sly", "Меня зовут Лиса.", "forest"));
            g.nodes.Add(Node("forest", "lisa", "sly", T("Король рубит лес", "и вешает охотников за охоту."), "ask"));
            g.nodes.Add(Node("ask", "lisa", "sly", T("Пообещайте охоту без налогов,", "и мои стрелы найдут ваших врагов раньше,", "чем они найдут вас."), "choice"));
            var choice = Node("choice", "lisa", "sly", "Что вы решите?");
            choice.choices.Add(Choice("Взять обещание", "promise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "promise_lisa_taken", 0, true), Effect("add_unit", "forest_archers", 3)));
            choice.choices.Add(Choice("Ограбить лес", "rob", KopAction(KopV2DialogueResolution.Raid), Effect("set_flag", "forest_robbed", 0, true), Effect("add_resource", "arrows", 3)));
            g.nodes.Add(choice);
            g.nodes.Add(Node("promise", "lisa", "sly", T("Да пребудет с тобой...", "лес.")));
            g.nodes.Add(Node("rob", "lisa", "angry", T("В лесу воровать можно.", "Но не у меня.")));
            AddGraph(db, g);

            var f = new DialogueGraph { id = "lisa_act2_fulfilled", startNodeId = "start" };
            f.nodes.Add(Node("start", "lisa", "sly", T("Опять тайные встречи", "и восстания?"), "nice"));
            f.nodes.Add(Node("nice", "lisa", "sly", T("Милое дело.", "Но я теперь не прячусь от власти."), "mine"));
            f.nodes.Add(Node("mine", "lisa", "sly", T("Лес мой.", "Секреты мои."), "boring"));
            f.nodes.Add(Node("boring", "lisa", "sly", "А ваши секреты, кстати, скучные.", "choice"));
            var choice2 = Node("choice", "lisa", "sly", "Что сделаете?");
            choice2.choices.Add(Choice("Звать народ", "revolt", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "lisa_network_owner", 0, true)));
            choice2.choices.Add(Choice("Напасть за карты и стрелы", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "lisa_network")));
            f.nodes.Add(choice2);
            f.nodes.Add(Node("revolt", "player", "angry", T("Народ снова берётся за оружие.", "Свергнем тирана."), "lisa_reply"));
            f.nodes.Add(Node("lisa_reply", "lisa", "sly", T("Народ шумный.", "Лес любит тех, кто тише.")));
            f.nodes.Add(Node("attack", "player", "cold", T("Нам не нужны твои секреты.", "Нам нужны твои карты и стрелы."), "lisa_attack"));
            f.nodes.Add(Node("lisa_attack", "lisa", "sly", T("Тогда попробуй взять.", "Только не заблудись в собственном героизме.")));
            AddGraph(db, f);

            var b = new DialogueGraph { id = "lisa_act2_broken", startNodeId = "start" };
            b.nodes.Add(Node("start", "player", "noble", "Мы свергнем короля-тирана.", "lisa1"));
            b.nodes.Add(Node("lisa1", "lisa", "sly", T("Король, мудак и жлоб.", "Вырубил почти весь лес."), "lisa2"));
            b.nodes.Add(Node("lisa2", "lisa", "sly", T("Я помогу тебе.", "Но потом не говори,", "что Лиса ничего не помнит."), "choice"));
            var choice3 = Node("choice", "lisa", "sly", "Довериться Лисе?");
            choice3.choices.Add(Choice("Взять проводников", "ally", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "lisa_allied", 0, true), Effect("add_unit", "forest_archers", 3)));
            choice3.choices.Add(Choice("Напасть на Лису", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "lisa_forest")));
            b.nodes.Add(choice3);
            b.nodes.Add(Node("ally", "lisa", "sly", "Тогда шагай тихо. Лес уже слушает."));
            b.nodes.Add(Node("attack", "lisa", "sly", T("Серьёзно?", "Напасть на проводника в лесу?"), "lost"));
            b.nodes.Add(Node("lost", "lisa", "sly", T("Ну хорошо.", "Заблудись красиво.")));
            AddGraph(db, b);
        }

        /// <summary>
        /// Roland's graphs follow the same three-graph layout, with replies after each
        /// fulfilled-graph option.
        /// </summary>
        private static void AddRolandGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "roland_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "roland", "noble", "Фу.", "ugly"));
            g.nodes.Add(Node("ugly", "roland", "noble", T("Какой некрасивый.", "Это твой помощник?"), "name"));
            g.nodes.Add(Node("name", "roland", "noble", T("Я Роланд.", "Лорд этой крепости."), "ask"));
            g.nodes.Add(Node("ask", "roland", "noble", T("Пообещай мне титул маркиза.", "Только он меня достоин."), "choice"));
            var choice = Node("choice", "roland", "noble", "Что вы решите?");
            choice.choices.Add(Choice("Взять обещание", "promise", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "promise_roland_taken", 0, true), Effect("add_unit", "fortress_guards", 2)));
            choice.choices.Add(Choice("Ограбить крепость", "rob", KopAction(KopV2DialogueResolution.Raid), Effect("set_flag", "fortress_robbed", 0, true), Effect("add_resource", "gold", 3)));
            g.nodes.Add(choice);
            g.nodes.Add(Node("promise", "roland", "noble", T("Прекрасно.", "За нового короля,", "если новый король будет помнить,", "кто помог ему стать новым.")));
            g.nodes.Add(Node("rob", "roland", "angry", T("Фу.", "И ты тоже некрасивый.", "Сдохни.")));
            AddGraph(db, g);

            var f = new DialogueGraph { id = "roland_act2_fulfilled", startNodeId = "start" };
            f.nodes.Add(Node("start", "roland", "noble", T("Восстание?", "Опять?"), "main"));
            f.nodes.Add(Node("main", "roland", "noble", "Я теперь самый главный.", "beauty"));
            f.nodes.Add(Node("beauty", "roland", "noble", T("Тираны приходят и уходят,", "а красота вечна."), "go"));
            f.nodes.Add(Node("go", "roland", "noble", "Гуляй. Иди.", "choice"));
            var choice2 = Node("choice", "roland", "noble", "Что сделаете?");
            choice2.choices.Add(Choice("Поднять людей", "revolt", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "roland_marquis", 0, true)));
            choice2.choices.Add(Choice("Напасть за крепость", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "roland_fortress")));
            f.nodes.Add(choice2);
            f.nodes.Add(Node("revolt", "player", "angry", T("Люди берутся за оружие.", "Мы свергнем новый порядок."), "roland_reply"));
            f.nodes.Add(Node("roland_reply", "roland", "noble", T("Люди всегда берутся за оружие.", "Потом кто-то вроде меня объясняет им,", "где они должны стоять.")));
            f.nodes.Add(Node("attack", "player", "cold", "Нам нужна твоя крепость.", "roland_attack"));
            f.nodes.Add(Node("roland_attack", "roland", "noble", "Варварство."));
            AddGraph(db, f);

            var b = new DialogueGraph { id = "roland_act2_broken", startNodeId = "start" };
            b.nodes.Add(Node("start", "player", "noble", "Мы свергнем короля-тирана.", "roland"));
            b.nodes.Add(Node("roland", "roland", "noble", T("Король, уродец.", "Давай, я помогу его свергнуть."), "choice"));
            var choice3 = Node("choice", "roland", "noble", "Он правда за нас?");
            choice3.choices.Add(Choice("Взять крепость", "ally", KopAction(KopV2DialogueResolution.Promise), Effect("set_flag", "roland_allied", 0, true), Effect("add_unit", "fortress_guards", 3)));
            choice3.choices.Add(Choice("Напасть на Роланда", "attack", KopAction(KopV2DialogueResolution.Raid), Effect("start_battle", "roland_guards")));
            b.nodes.Add(choice3);
            b.nodes.Add(Node("ally", "roland", "noble", "Победа будет выглядеть прекрасно."));
            b.nodes.Add(Node("attack", "roland", "noble", T("Ой, да ладно.", "Мы же заодно.")));
            AddGraph(db, b);
        }

        /// <summary>
        /// Registers the capital graphs. GetDialogueId picks old_king_final_act1 or
        /// past_hero_final_act2 by phase. These graphs have no choice nodes and end at their last
        /// node.
        /// </summary>
        private static void AddFinalGraphs(DialogueDatabase db)
        {
            var g = new DialogueGraph { id = "old_king_final_act1", startNodeId = "start" };
            g.nodes.Add(Node("start", "old_king", "royal", T("О, вот и новый король.", "Выдержит ли твой хребет вес этой короны?"), "promises"));
            g.nodes.Add(Node("promises", "old_king", "royal", T("Я тоже когда-то шёл сюда с обещаниями.", "Хлеба. Земли. Справедливости."), "price"));
            g.nodes.Add(Node("price", "old_king", "royal", T("Потом выяснилось, что хлеб надо отнять,", "землю надо поделить,", "а справедливость надо охранять копьями."), "fight"));
            g.nodes.Add(Node("fight", "old_king", "royal", T("Ну что.", "Иди сюда.", "Проверим, крепок ли твой хребет.")));
            AddGraph(db, g);

            var c = new DialogueGraph { id = "old_king_final_after_act1", startNodeId = "start" };
            c.nodes.Add(Node("start", "player", "cold", "Ваше время кончилось.", "curse"));
            c.nodes.Add(Node("curse", "old_king", "royal", T("Ты станешь таким же, как я.", "Я тебя проклинаю.")));
            AddGraph(db, c);

            // A linear exchange between the past hero and the player. Each node's next id names
            // the following node, ending at "last".
            var h = new DialogueGraph { id = "past_hero_final_act2", startNodeId = "start" };
            h.nodes.Add(Node("start", "past_hero", "tired", "Я знаю этот взгляд.", "look"));
            h.nodes.Add(Node("look", "past_hero", "tired", T("Я тоже так смотрел на короля-тирана.", "Думал, что стоит свергнуть тирана,", "и мир станет идеальным."), "promise"));
            h.nodes.Add(Node("promise", "past_hero", "tired", T("Потом пришли те,", "кому я обещал слишком много."), "power"));
            h.nodes.Add(Node("power", "past_hero", "tired", T("И тогда я понял:", "власть, это не награда."), "rats"));
            h.nodes.Add(Node("rats", "past_hero", "cold", T("Это мешок с крысами,", "который нельзя выпустить."), "player"));
            h.nodes.Add(Node("player", "player", "angry", "Ты сам стал тираном.", "answer1"));
            h.nodes.Add(Node("answer1", "past_hero", "cold", T("Нет.", "Я стал тем,", "кто не дал всему развалиться."), "answer2"));
            h.nodes.Add(Node("answer2", "past_hero", "cold", T("Разница неприятная.", "Поэтому ты её не видишь."), "before"));
            h.nodes.Add(Node("before", "player", "battlecry", T("Вот свергну тебя,", "и настанет миру мир."), "last"));
            h.nodes.Add(Node("last", "past_hero", "tired", T("Конечно.", "Я тоже так говорил.")));
            AddGraph(db, h);
        }
    }
}
