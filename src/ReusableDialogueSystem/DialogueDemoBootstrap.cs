/*
 * Wires a DialogueRunner, a DialogueView, a DefaultDialogueGameState and a DialogueDatabase
 * together and starts one demo dialogue. Awake fills missing references, then makes sure the
 * database holds the start dialogue, building an in-memory fallback if it does not.
 * PlayDemoDialogue repeats both steps before calling runner.Play, so it also works from the
 * context menu. The same game-state component serves the runner as both condition checker and
 * effect executor.
 */
using UnityEngine;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// Runner-only запуск демо, если сцена не использует DialogueViewAutoBootstrap.
    /// </summary>
    public sealed class DialogueDemoBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Any of these may be left empty. ResolveReferences fills them from this GameObject, from
        /// the runner, or from the scene.
        /// </summary>
        [Header("Scene References")]
        public DialogueDatabase database;
        public DialogueView view;
        public DefaultDialogueGameState gameState;
        public DialogueRunner runner;

        [Header("Demo")]
        public string startDialogueId = "demo_promise_scene";
        public bool playOnStart = true;

        /// <summary>
        /// ResolveReferences must run first, because it can take the database from runner.database,
        /// and EnsureDemoDatabase then inspects that database.
        /// </summary>
        private void Awake()
        {
            ResolveReferences();
            EnsureDemoDatabase();
        }

        /// <summary>
        /// Playing in Start rather than Awake lets the other components in the scene finish their
        /// own Awake first.
        /// </summary>
        private void Start()
        {
            if (playOnStart)
                PlayDemoDialogue();
        }

        [ContextMenu("Play Demo Dialogue")]
        public void PlayDemoDialogue()
        {
            // Both steps are repeated here because the context menu can call this method in edit
            // mode, where Awake has not run.
            ResolveReferences();
            EnsureDemoDatabase();

            // After the two calls above, runner and database are normally filled, so this check
            // mostly catches a scene that has no DialogueView.
            if (runner == null || database == null || view == null)
            {
                Debug.LogError("[DialogueDemoBootstrap] Demo is not configured. Use Tools/Reusable Dialogue System/Create Full Demo.", this);
                return;
            }

            runner.database = database;
            runner.Play(startDialogueId);
        }

        /// <summary>
        /// Each reference is resolved in order: an explicit field first, then a component on this
        /// GameObject, then a newly added component. The view is only searched for in the scene and
        /// is never created.
        /// </summary>
        private void ResolveReferences()
        {
            if (runner == null)
                runner = GetComponent<DialogueRunner>();

            if (runner == null)
                runner = gameObject.AddComponent<DialogueRunner>();

            // A database set on this component takes priority. The runner's database is adopted
            // only when this field is empty.
            if (database == null && runner.database != null)
                database = runner.database;

            if (gameState == null)
                gameState = GetComponent<DefaultDialogueGameState>();

            if (gameState == null)
                gameState = gameObject.AddComponent<DefaultDialogueGameState>();

            if (view == null)
                view = FindFirstObjectByTypeSafe<DialogueView>();

            // These assignments overwrite the runner's fields on every call. On the Awake pass,
            // database may still be null here; EnsureDemoDatabase then replaces it and updates the
            // runner again.
            runner.database = database;
            runner.viewComponent = view;
            runner.conditionCheckerComponent = gameState;
            runner.effectExecutorComponent = gameState;
        }

        /// <summary>
        /// Если кто-то удалил или забыл перетащить готовую базу, демо не должно молча показывать Missing script.
        /// Готовая сцена создаёт persistent-ассет, но этот fallback спасает старые/повреждённые сцены.
        /// </summary>
        private void EnsureDemoDatabase()
        {
            // There are two failure cases. The graph lookup runs only when a database exists, so
            // GetDialogue is never called on null. If the assigned database lacks startDialogueId,
            // it is replaced entirely by the fallback, not extended.
            bool missingDatabase = database == null;
            bool missingDemoGraph = !missingDatabase && database.GetDialogue(startDialogueId) == null;
            if (!missingDatabase && !missingDemoGraph)
                return;

            string reason = missingDatabase
                ? "database reference is missing"
                : "dialogue id was not found in the assigned database: " + startDialogueId;

            Debug.LogWarning(
                "[DialogueDemoBootstrap] Demo database fallback was created because " + reason + ". " +
                "Rebuild the scene via Tools/Reusable Dialogue System/Create Full Demo to create persistent assets.",
                this);

            // Once the fallback holds a graph with startDialogueId, later calls find it and return
            // early.
            database = CreateRuntimeFallbackDatabase(startDialogueId);
            if (runner != null)
                runner.database = database;
        }

        /// <summary>
        /// Builds a DialogueDatabase in memory with CreateInstance; it is not saved as an asset. It
        /// holds three characters, five emotion profiles and one branching graph whose speakerId
        /// and emotionId values refer to those ids.
        /// </summary>
        private static DialogueDatabase CreateRuntimeFallbackDatabase(string dialogueId)
        {
            DialogueDatabase db = ScriptableObject.CreateInstance<DialogueDatabase>();
            db.name = "RuntimeFallback_DemoDialogueDatabase";

            db.characters.Add(new CharacterProfile
            {
                id = "marta",
                displayName = "Марта",
                nameColor = new Color(1f, 0.87f, 0.58f, 1f),
                basePitch = 1.05f,
                pitchRandom = 0.06f,
                volume = 0.45f,
                playEveryNCharacters = 1
            });
            db.characters.Add(new CharacterProfile
            {
                id = "bandit",
                displayName = "Разбойник",
                nameColor = new Color(1f, 0.48f, 0.42f, 1f),
                basePitch = 0.82f,
                pitchRandom = 0.08f,
                volume = 0.55f,
                playEveryNCharacters = 1
            });
            db.characters.Add(new CharacterProfile
            {
                id = "king",
                displayName = "Король",
                nameColor = new Color(0.75f, 0.82f, 1f, 1f),
                basePitch = 0.68f,
                pitchRandom = 0.01f,
                volume = 0.65f,
                playEveryNCharacters = 2
            });

            db.emotions.Add(new EmotionProfile { id = "normal", charactersPerSecond = 52f, commaPause = 0.12f, dotPause = 0.10f, questionPause = 0.28f, exclamationPause = 0.18f, ellipsisPause = 0.24f, bubbleWobbleAmount = 0.85f, bubblePunchScale = 1.001f });
            db.emotions.Add(new EmotionProfile { id = "worried", charactersPerSecond = 20f, commaPause = 0.08f, dotPause = 0.12f, questionPause = 0.18f, exclamationPause = 0.10f, ellipsisPause = 0.85f, voicePitchMultiplier = 0.96f, voiceVolumeMultiplier = 0.82f, bubbleWobbleAmount = 0.9f, bubblePunchScale = 1.001f, bubbleShakeAmount = 0f });
            db.emotions.Add(new EmotionProfile { id = "angry", charactersPerSecond = 68f, commaPause = 0.06f, dotPause = 0.12f, questionPause = 0.12f, exclamationPause = 0.08f, ellipsisPause = 0.28f, voicePitchMultiplier = 0.86f, voiceVolumeMultiplier = 1.25f, bubbleWobbleAmount = 1.1f, bubblePunchScale = 1.001f, bubbleShakeAmount = 0f });
            db.emotions.Add(new EmotionProfile { id = "sad", charactersPerSecond = 36f, commaPause = 0.28f, dotPause = 0.30f, questionPause = 0.52f, exclamationPause = 0.25f, ellipsisPause = 0.70f, voicePitchMultiplier = 0.78f, voiceVolumeMultiplier = 0.55f, bubbleWobbleAmount = 0.25f, bubblePunchScale = 1.001f });
            db.emotions.Add(new EmotionProfile { id = "royal", charactersPerSecond = 34f, commaPause = 0.24f, dotPause = 0.36f, questionPause = 0.45f, exclamationPause = 0.10f, ellipsisPause = 0.65f, voicePitchMultiplier = 0.62f, voiceVolumeMultiplier = 1.10f, bubbleWobbleAmount = 0.12f, bubblePunchScale = 1.001f });

            // A blank dialogueId falls back to the default id. startNodeId must match the id of
            // the first node added below.
            DialogueGraph graph = new DialogueGraph
            {
                id = string.IsNullOrWhiteSpace(dialogueId) ? "demo_promise_scene" : dialogueId,
                startNodeId = "intro"
            };

            // Nodes are chained through nextNodeId. The text uses inline markup that
            // DialogueMarkupParser turns into pause tokens and tag tokens.
            graph.nodes.Add(new DialogueNode
            {
                id = "intro",
                speakerId = "marta",
                emotionId = "normal",
                text = "Приветствую, ваша милость. [pause:0.25]Я Марта, староста деревни.",
                nextNodeId = "intro_hunger"
            });

            graph.nodes.Add(new DialogueNode
            {
                id = "intro_hunger",
                speakerId = "marta",
                emotionId = "worried",
                text = "Наше поселение голодает из-за непомерных налогов. [pause:0.35]Картошку гнилую, [pause:0.20]и то забрали.",
                nextNodeId = "intro_revolt"
            });

            graph.nodes.Add(new DialogueNode
            {
                id = "intro_revolt",
                speakerId = "marta",
                emotionId = "worried",
                text = "Мы слышали, что вы подняли восстание. [pause:0.25]Пообещайте нам земли, [color:promise]и мы пойдём за вами.[/color]",
                nextNodeId = "choice"
            });

            // This node has no nextNodeId; it branches through its two choices instead. Each
            // choice carries set_flag and add_resource effects of the kinds that
            // DefaultDialogueGameState.Execute handles.
            DialogueNode choiceNode = new DialogueNode
            {
                id = "choice",
                speakerId = "marta",
                emotionId = "normal",
                text = "Что вы решите?"
            };
            choiceNode.choices.Add(new DialogueChoice { text = "Взять обещание", nextNodeId = "promise_taken", effects = { new DialogueEffect { type = "set_flag", key = "village_promised", boolValue = true }, new DialogueEffect { type = "add_resource", key = "promises", intValue = 1 } } });
            choiceNode.choices.Add(new DialogueChoice { text = "Ограбить деревню", nextNodeId = "village_robbed", effects = { new DialogueEffect { type = "set_flag", key = "village_robbed", boolValue = true }, new DialogueEffect { type = "add_resource", key = "food", intValue = 3 } } });
            graph.nodes.Add(choiceNode);

            graph.nodes.Add(new DialogueNode { id = "promise_taken", speakerId = "marta", emotionId = "angry", text = "[fast][loud][big]Короля на вилы![/big][/loud][/fast]", nextNodeId = "bandit_after_promise" });
            graph.nodes.Add(new DialogueNode { id = "bandit_after_promise", speakerId = "bandit", emotionId = "normal", text = "Слышали? [pause:0.2]За землю, в бой.", nextNodeId = "king_memory" });
            graph.nodes.Add(new DialogueNode { id = "village_robbed", speakerId = "marta", emotionId = "angry", text = "[loud][big]Что вы делаете?![/big][/loud]", nextNodeId = "bandit_after_robbery" });
            graph.nodes.Add(new DialogueNode { id = "bandit_after_robbery", speakerId = "bandit", emotionId = "angry", text = "[fast]Не стой. Бери зерно, и уходим.[/fast]", nextNodeId = "king_memory" });
            // Both branches meet again here: promise_taken and village_robbed each reach
            // king_memory through their bandit node.
            graph.nodes.Add(new DialogueNode { id = "king_memory", speakerId = "king", emotionId = "royal", text = "[slow]Каждое твоё решение...[/slow] [pause:0.45][big][color:danger]вернётся армией.[/color][/big]", nextNodeId = "finish" });
            // Has neither nextNodeId nor choices. It is the last node on both branches.
            graph.nodes.Add(new DialogueNode { id = "finish", speakerId = "marta", emotionId = "normal", text = "Деревня запомнит этот день." });

            db.dialogues.Add(graph);
            return db;
        }

        /// <summary>
        /// Returns the first DialogueView-type object that Unity finds in the loaded scenes, or
        /// null. It never creates one.
        /// </summary>
        private static T FindFirstObjectByTypeSafe<T>() where T : Object
        {
            return FindFirstObjectByType<T>();
        }
    }
}
