// Stand-in for Unity's Input System package: one keyboard and one mouse whose presses the host
// sets from typed commands; "pressed this frame" holds for the frame of the press only. There is
// no touchscreen.
using UnityStandIn;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal int pressedFrame = -1;

        public bool wasPressedThisFrame
        {
            get { return pressedFrame == Engine.FrameCount; }
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Touchscreen
    {
        public static Touchscreen current
        {
            get { return null; }
        }

        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The host's input dispatch stands in for the module.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
