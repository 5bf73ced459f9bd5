/*
 * Serializable data for one order: its texts, the law title and influence change it carries, and
 * two seal lists, required and decoy, which start empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class OrderDefinition
    {
        public string OrderId;
        public string Title;
        public string Description;
        public string BattleEffectText;

        public string LawTitle;
        public int ZmeeustInfluenceDelta;
        public string IconText;

        public string ZmeeustSpeech;
        public string AcceptButtonText;
        public string CancelResultText;

        public List<SealId> RequiredSeals = new List<SealId>();
        public List<SealId> DecoySeals = new List<SealId>();
    }
}
