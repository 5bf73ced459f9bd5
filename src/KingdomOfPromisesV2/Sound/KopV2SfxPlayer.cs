/*
 * MonoBehaviour component exposing public click, battle and win-or-loss result hooks.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Sound
{
    public class KopV2SfxPlayer : MonoBehaviour
    {
        public void PlayClick() { }
        public void PlayBattle() { }
        public void PlayResult(bool victory) { }
    }
}
