/*
 * Keeps dialogue flags and integer resources in one DialogueMemory and answers dialogue conditions
 * and effects against it. Check and Execute dispatch on a string type, while GetFlag and SetFlag
 * pass straight through to the same memory. As a result, effects applied by Execute are seen by
 * later Check calls and flag queries.
 */
using UnityEngine;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// Тестовая реализация условий и эффектов диалога.
    /// В реальной игре замени или отключи этот компонент и создай свой мост к игровому состоянию.
    /// </summary>
    public sealed class DefaultDialogueGameState : MonoBehaviour, IConditionChecker, IEffectExecutor, IGameFlagProvider
    {
        public DialogueMemory memory = new DialogueMemory();

        /// <summary>
        /// A null condition or one with a blank type passes, so it never blocks. A type that is not
        /// listed logs a warning and fails.
        /// </summary>
        public bool Check(DialogueCondition condition)
        {
            if (condition == null || string.IsNullOrWhiteSpace(condition.type))
                return true;

            switch (condition.type)
            {
                case "flag_is_true":
                    return memory.GetFlag(condition.key);

                case "flag_is_false":
                    return !memory.GetFlag(condition.key);

                // Passes when the stored amount is at least intValue. For example, with 3 food
                // stored, intValue 3 passes and intValue 4 fails.
                case "resource_gte":
                    return memory.GetResource(condition.key) >= condition.intValue;

                default:
                    Debug.LogWarning($"[DefaultDialogueGameState] Unknown condition type: {condition.type}", this);
                    return false;
            }
        }

        /// <summary>
        /// A null effect or one with a blank type does nothing. An unknown type only logs a warning
        /// and leaves memory unchanged.
        /// </summary>
        public void Execute(DialogueEffect effect)
        {
            if (effect == null || string.IsNullOrWhiteSpace(effect.type))
                return;

            switch (effect.type)
            {
                case "set_flag":
                    memory.SetFlag(effect.key, effect.boolValue);
                    Debug.Log($"[DialogueEffect] set_flag {effect.key} = {effect.boolValue}");
                    break;

                case "add_resource":
                    memory.AddResource(effect.key, effect.intValue);
                    // The total is read back after the add, so the log shows the new sum: 2 stored
                    // plus intValue 1 logs Total = 3.
                    Debug.Log($"[DialogueEffect] add_resource {effect.key} {effect.intValue}. Total = {memory.GetResource(effect.key)}");
                    break;

                case "debug_log":
                    Debug.Log($"[DialogueEffect] {effect.stringValue}");
                    break;

                default:
                    Debug.LogWarning($"[DefaultDialogueGameState] Unknown effect type: {effect.type}", this);
                    break;
            }
        }

        public bool GetFlag(string key)
        {
            return memory.GetFlag(key);
        }

        public void SetFlag(string key, bool value)
        {
            memory.SetFlag(key, value);
        }
    }
}
