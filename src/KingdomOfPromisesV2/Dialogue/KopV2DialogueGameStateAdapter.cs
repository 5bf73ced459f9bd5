/*
 * Answers dialogue conditions and applies dialogue effects for the dialogue system. Flag and
 * resource conditions read the local DialogueMemory, while phase, law and point conditions read
 * the GameState from the provider given to Configure. Most effects write to that memory, but
 * "kop_action" and "start_battle" set PendingResolution for the caller to read once the dialogue
 * ends. ResetRuntimeState clears both the resolution and the memory. Until Configure is called,
 * every game-state condition returns false.
 */
using System;
using KingdomOfPromisesV2.Data;
using ReusableDialogueSystem;
using UnityEngine;

namespace KingdomOfPromisesV2.Dialogue
{
    public sealed class KopV2DialogueGameStateAdapter : MonoBehaviour, IConditionChecker, IEffectExecutor
    {
        private Func<GameState> stateProvider;
        private Func<KopV2ContentDatabase> contentProvider;

        public DialogueMemory memory = new DialogueMemory();

        public KopV2DialogueResolution PendingResolution { get; private set; }

        public void Configure(Func<GameState> gameStateProvider, Func<KopV2ContentDatabase> gameContentProvider)
        {
            stateProvider = gameStateProvider;
            contentProvider = gameContentProvider;
        }

        public void ResetRuntimeState()
        {
            PendingResolution = KopV2DialogueResolution.None;
            memory = new DialogueMemory();
        }

        /// <summary>
        /// A null condition or a blank type counts as met. An unrecognised type logs a warning and
        /// counts as not met.
        /// </summary>
        public bool Check(DialogueCondition condition)
        {
            if (condition == null || string.IsNullOrWhiteSpace(condition.type))
            {
                return true;
            }

            GameState state = stateProvider != null ? stateProvider() : null;
            switch (condition.type)
            {
                case "flag":
                case "flag_is_true":
                    return memory.GetFlag(condition.key);
                case "flag_is_false":
                    return !memory.GetFlag(condition.key);
                case "resource_gte":
                    return memory.GetResource(condition.key) >= condition.intValue;
                case "phase_is":
                    // Matches when the key equals the name of the current phase, ignoring case.
                    return state != null && string.Equals(state.Phase.ToString(), condition.key, StringComparison.OrdinalIgnoreCase);
                case "law_active":
                    return state != null && state.IsLawBuffActive(condition.key);
                case "point_state_is":
                    if (state == null || string.IsNullOrWhiteSpace(condition.key))
                    {
                        return false;
                    }

                    // Tests the runtime state of the currently selected point, not of a point
                    // named in the key. The key is compared with that state's name, ignoring case.
                    return string.Equals(state.GetPointRuntimeState(state.SelectedPointId).ToString(), condition.key, StringComparison.OrdinalIgnoreCase);
                default:
                    Debug.LogWarning($"[KOP Dialogue] Unknown condition type: {condition.type}", this);
                    return false;
            }
        }

        public void Execute(DialogueEffect effect)
        {
            // A null effect or a blank type is ignored silently.
            if (effect == null || string.IsNullOrWhiteSpace(effect.type))
            {
                return;
            }

            switch (effect.type)
            {
                case "kop_action":
                    // Each later action overwrites any earlier pending resolution, and a key that
                    // cannot be parsed resets it to None.
                    PendingResolution = ParseResolution(effect.key);
                    break;
                case "set_flag":
                    memory.SetFlag(effect.key, effect.boolValue);
                    break;
                case "add_resource":
                    memory.AddResource(effect.key, effect.intValue);
                    break;
                case "add_unit":
                    // Ignores the key and adds to the "queued_units" resource, so a "resource_gte"
                    // condition on that key can test the total.
                    memory.AddResource("queued_units", effect.intValue);
                    break;
                case "start_battle":
                    PendingResolution = KopV2DialogueResolution.Raid;
                    break;
                case "debug_log":
                    Debug.Log($"[KOP Dialogue] {effect.stringValue}", this);
                    break;
                case "close_dialogue":
                    // Does nothing here.
                    break;
                default:
                    Debug.LogWarning($"[KOP Dialogue] Unknown effect type: {effect.type}", this);
                    break;
            }
        }

        private static KopV2DialogueResolution ParseResolution(string rawValue)
        {
            // Parses the enum name ignoring case. Enum.TryParse also accepts numeric strings.
            return Enum.TryParse(rawValue, true, out KopV2DialogueResolution parsed)
                ? parsed
                : KopV2DialogueResolution.None;
        }
    }
}
