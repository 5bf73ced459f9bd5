/*
 * Plays a DialogueGraph from the database as a coroutine, node by node: it shows each line through
 * the view, runs the node's effects, offers only the choices whose conditions pass, and then
 * follows the chosen or default next id. The adapters are assigned as MonoBehaviours and cast to
 * their interfaces. A missing checker lets every choice through, and a missing executor skips
 * effects. Only one dialogue runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ReusableDialogueSystem
{
    public sealed class DialogueRunner : MonoBehaviour
    {
        [Header("Data")]
        public DialogueDatabase database;

        [Header("Adapters")]
        public MonoBehaviour viewComponent;
        public MonoBehaviour conditionCheckerComponent;
        public MonoBehaviour effectExecutorComponent;

        public bool IsPlaying => _activeRoutine != null;
        public string CurrentDialogueId => _currentDialogueId;

        /// <summary>
        /// Receives the id of the dialogue that finished, whether it reached its end or broke off
        /// early; StopCurrent and a restart through Play do not raise it.
        /// </summary>
        public event Action<string> DialogueCompleted;

        private IDialogueView _view;
        private IConditionChecker _conditions;
        private IEffectExecutor _effects;
        private Coroutine _activeRoutine;
        private string _currentDialogueId;

        private void Awake()
        {
            // Errors are not logged here because adapters may be assigned after Awake; Play
            // resolves again, with logging, while the view is still null.
            ResolveAdapters(logErrors: false);
        }

        private void ResolveAdapters(bool logErrors = true)
        {
            _view = viewComponent as IDialogueView;
            _conditions = conditionCheckerComponent as IConditionChecker;
            _effects = effectExecutorComponent as IEffectExecutor;

            if (logErrors && _view == null)
                Debug.LogError("[DialogueRunner] viewComponent must implement IDialogueView.", this);
        }

        public void Play(string dialogueId)
        {
            if (_view == null) ResolveAdapters();
            // The earlier run is cut off without raising DialogueCompleted, and its id is
            // overwritten by the new one.
            if (_activeRoutine != null) StopCoroutine(_activeRoutine);
            _currentDialogueId = dialogueId;
            Coroutine routine = StartCoroutine(Run(dialogueId));
            // Run can end inside StartCoroutine; it has then cleared the id, and nothing plays.
            _activeRoutine = _currentDialogueId != null ? routine : null;
        }

        public void StopCurrent()
        {
            if (_activeRoutine != null)
            {
                StopCoroutine(_activeRoutine);
                _activeRoutine = null;
            }

            _currentDialogueId = null;
            if (_view != null) _view.Hide();
        }

        private IEnumerator Run(string dialogueId)
        {
            DialogueGraph graph = database != null ? database.GetDialogue(dialogueId) : null;
            if (database == null)
                Debug.LogError("[DialogueRunner] Missing DialogueDatabase.", this);
            else if (graph == null)
                Debug.LogError($"[DialogueRunner] Dialogue not found: {dialogueId}", this);

            // A blank startNodeId starts at the first node; a missing or empty graph gives null
            // and ends at once.
            string nextNodeId = graph == null ? null : string.IsNullOrWhiteSpace(graph.startNodeId) ? (graph.nodes.Count > 0 ? graph.nodes[0].id : null) : graph.startNodeId;
            // Caps a run at 1000 nodes, so a graph whose ids loop back forever ends with an error.
            int guard = 0;

            while (!string.IsNullOrWhiteSpace(nextNodeId))
            {
                if (++guard > 1000)
                {
                    Debug.LogError("[DialogueRunner] Infinite dialogue loop protection triggered.", this);
                    break;
                }

                DialogueNode node = graph.GetNode(nextNodeId);
                if (node == null)
                {
                    Debug.LogWarning($"[DialogueRunner] Node not found: {nextNodeId}. Dialogue finished.", this);
                    break;
                }

                CharacterProfile speaker = database.GetCharacter(node.speakerId);
                // Tries the node's emotion, then "normal"; both may be missing, and the view then
                // receives null.
                EmotionProfile emotion = database.GetEmotion(node.emotionId) ?? database.GetEmotion("normal");

                yield return _view.ShowLine(node, speaker, emotion);
                ExecuteEffects(node.effects);

                // Choices are filtered only after the node's effects have run, so this node's
                // effects can change which choices appear.
                List<DialogueChoice> availableChoices = FilterChoices(node.choices);
                if (availableChoices.Count > 0)
                {
                    int selectedIndex = -1;
                    // The view reports the pick through the callback; if it never calls it,
                    // selectedIndex stays -1 and the dialogue ends with a warning.
                    yield return _view.ShowChoices(availableChoices, index => selectedIndex = index);

                    if (selectedIndex < 0 || selectedIndex >= availableChoices.Count)
                    {
                        Debug.LogWarning("[DialogueRunner] Invalid choice selection. Dialogue finished.", this);
                        break;
                    }

                    DialogueChoice selected = availableChoices[selectedIndex];
                    ExecuteEffects(selected.effects);
                    nextNodeId = selected.nextNodeId;
                }
                else
                {
                    // Without available choices, the node's nextNodeId is followed; a blank id
                    // ends the loop normally.
                    nextNodeId = node.nextNodeId;
                }
            }

            // Reached on every exit, so normal ends, early breaks and a missing dialogue all hide
            // the view and raise DialogueCompleted.
            if (_view != null) _view.Hide();
            _activeRoutine = null;
            // State is cleared before the event fires, so a handler can call Play to chain another
            // dialogue without its id being wiped afterwards.
            string completedId = _currentDialogueId;
            _currentDialogueId = null;
            DialogueCompleted?.Invoke(completedId);
        }

        private List<DialogueChoice> FilterChoices(List<DialogueChoice> choices)
        {
            var result = new List<DialogueChoice>();
            if (choices == null) return result;

            foreach (var choice in choices)
            {
                if (choice == null) continue;
                bool allOk = true;
                if (choice.conditions != null)
                {
                    foreach (var condition in choice.conditions)
                    {
                        // With no checker assigned, every condition counts as met; null conditions
                        // are passed to Check unchanged.
                        if (_conditions != null && !_conditions.Check(condition))
                        {
                            allOk = false;
                            break;
                        }
                    }
                }
                if (allOk) result.Add(choice);
            }

            return result;
        }

        private void ExecuteEffects(List<DialogueEffect> effects)
        {
            if (effects == null || _effects == null) return;

            foreach (var effect in effects)
            {
                if (effect == null) continue;
                _effects.Execute(effect);
            }
        }
    }
}
