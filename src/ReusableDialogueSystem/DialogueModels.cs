/*
 * Serializable model for a branching dialogue: a graph of nodes linked by string ids, where each
 * node carries a speaker, text, an emotion id, an optional next node, choices and effects.
 * Conditions and effects are generic records whose type and value fields are read by whatever
 * checker or executor DialogueRunner is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ReusableDialogueSystem
{
    [Serializable]
    public sealed class DialogueGraph
    {
        public string id;
        public string startNodeId;
        public List<DialogueNode> nodes = new List<DialogueNode>();

        /// <summary>
        /// The first node with this id, or null.
        /// </summary>
        public DialogueNode GetNode(string nodeId)
        {
            // Ids are not required to be unique; when they repeat, the earlier node shadows the
            // later ones.
            return nodes.Find(n => n != null && n.id == nodeId);
        }
    }

    [Serializable]
    public sealed class DialogueNode
    {
        public string id;
        public string speakerId;
        [TextArea(2, 8)]
        public string text;
        public string nextNodeId;
        /// <summary>
        /// DialogueRunner falls back to the "normal" emotion when this id has no match in the
        /// database.
        /// </summary>
        public string emotionId = "normal";
        public List<DialogueChoice> choices = new List<DialogueChoice>();
        public List<DialogueEffect> effects = new List<DialogueEffect>();
    }

    [Serializable]
    public sealed class DialogueChoice
    {
        public string text;
        public string nextNodeId;
        public List<DialogueCondition> conditions = new List<DialogueCondition>();
        public List<DialogueEffect> effects = new List<DialogueEffect>();
    }

    [Serializable]
    public sealed class DialogueCondition
    {
        public string type;
        public string key;
        public string stringValue;
        public int intValue;
        public bool boolValue;
    }

    [Serializable]
    public sealed class DialogueEffect
    {
        public string type;
        public string key;
        public string stringValue;
        public int intValue;
        public bool boolValue;
    }
}
