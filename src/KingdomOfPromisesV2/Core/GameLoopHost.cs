/*
 * Creates a GameRuntime bound to this component in Start, boots it, then ticks it once per frame.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Core
{
    public class GameLoopHost : MonoBehaviour
    {
        private GameRuntime runtime;

        private void Start()
        {
            runtime = new GameRuntime(this);
            runtime.Boot();
        }

        private void Update()
        {
            if (runtime != null)
                runtime.Tick();
        }
    }
}
