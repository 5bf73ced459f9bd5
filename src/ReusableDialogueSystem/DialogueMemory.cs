/*
 * Holds in-memory dialogue progress: seen dialogue ids, boolean flags, integer resources and
 * per-NPC talk counts. Every setter ignores blank keys, and blank or missing keys read back as
 * false or 0.
 */
using System.Collections.Generic;

namespace ReusableDialogueSystem
{
    public sealed class DialogueMemory
    {
        private readonly HashSet<string> _seenDialogues = new HashSet<string>();
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> _resources = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _npcTalkCount = new Dictionary<string, int>();

        public bool HasSeen(string dialogueId)
        {
            return _seenDialogues.Contains(dialogueId);
        }

        public void MarkSeen(string dialogueId)
        {
            if (!string.IsNullOrWhiteSpace(dialogueId))
                _seenDialogues.Add(dialogueId);
        }

        public bool GetFlag(string key)
        {
            // A key that was never set reads as false, so SetFlag(key, false) and no call at all
            // look the same to callers.
            return !string.IsNullOrWhiteSpace(key) && _flags.TryGetValue(key, out bool value) && value;
        }

        public void SetFlag(string key, bool value)
        {
            if (!string.IsNullOrWhiteSpace(key))
                _flags[key] = value;
        }

        public int GetResource(string key)
        {
            if (string.IsNullOrWhiteSpace(key) || !_resources.TryGetValue(key, out int value))
                return 0;
            return value;
        }

        public void AddResource(string key, int delta)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            // Missing keys start from 0, so AddResource("gold", 5) followed by AddResource("gold",
            // -8) leaves -3; the total is not clamped.
            _resources[key] = GetResource(key) + delta;
        }

        public int GetTalkCount(string npcId)
        {
            if (string.IsNullOrWhiteSpace(npcId) || !_npcTalkCount.TryGetValue(npcId, out int value))
                return 0;
            return value;
        }

        public void AddTalkCount(string npcId)
        {
            if (string.IsNullOrWhiteSpace(npcId)) return;
            // Starts from 0 for an NPC not seen before, so the first call stores 1.
            _npcTalkCount[npcId] = GetTalkCount(npcId) + 1;
        }
    }
}
