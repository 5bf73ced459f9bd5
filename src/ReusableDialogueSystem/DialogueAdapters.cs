/*
 * Declares the four interfaces a dialogue runner calls to display lines and choices, run effects,
 * read and write boolean flags, and evaluate conditions.
 */
using System;

namespace ReusableDialogueSystem
{
    public interface IDialogueView
    {
        System.Collections.IEnumerator ShowLine(DialogueNode node, CharacterProfile speaker, EmotionProfile emotion);
        /// <summary>
        /// The player's pick is reported through onSelected as an int index, while the returned
        /// enumerator lets a coroutine wait until the display finishes.
        /// </summary>
        System.Collections.IEnumerator ShowChoices(System.Collections.Generic.IReadOnlyList<DialogueChoice> choices, Action<int> onSelected);
        void Hide();
    }

    public interface IEffectExecutor
    {
        void Execute(DialogueEffect effect);
    }

    public interface IGameFlagProvider
    {
        bool GetFlag(string key);
        void SetFlag(string key, bool value);
    }

    public interface IConditionChecker
    {
        bool Check(DialogueCondition condition);
    }
}
