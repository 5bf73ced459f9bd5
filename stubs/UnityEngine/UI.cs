// Stand-in for Unity's UnityEngine.UI (uGUI): graphics, text, buttons and layout settings, as data
// the host's text screen reads. A button answers a click only while it is active, enabled and
// interactable, and no parent CanvasGroup forbids interaction.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public struct Navigation
    {
        public enum Mode
        {
            None,
            Automatic
        }

        public Mode mode { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint
        }

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, fadeDuration = 0.1f };

        /// <summary>
        /// What a player can use: interactable, active, enabled, and no CanvasGroup above says no.
        /// </summary>
        internal bool Usable
        {
            get
            {
                if (!interactable || !enabled || !gameObject.activeInHierarchy) return false;
                // The climb never stops early: Unity stops at a CanvasGroup that has
                // ignoreParentGroups set, but here every enabled group up to the root can block.
                for (Transform node = transform; node != null; node = node.parent)
                {
                    CanvasGroup group = node.GetComponent<CanvasGroup>();
                    if (group != null && group.enabled && !group.interactable) return false;
                }

                return true;
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// eventData is ignored, so any pointer button clicks, while Unity's Button reacts only to
        /// the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Usable) onClick.Invoke();
        }
    }

    /// <summary>
    /// The host's input dispatch stands in for the raycast.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        public FitMode verticalFit { get; set; }
    }
}
