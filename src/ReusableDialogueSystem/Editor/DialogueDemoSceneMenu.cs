/*
 * Adds the demo to the open scene from an editor menu command. It first adds an EventSystem using
 * the Input System's UI module, then the canvas tree. The Ui helper makes objects whose rect
 * exactly fills a given anchor box of the parent, and Text adds TextMeshPro text on top of one.
 * Components are linked by assigning their public fields directly, so the runtime classes get no
 * lookups by name.
 */
using TMPro;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace ReusableDialogueSystem.Editor
{
    /// <summary>
    /// Builds the full demo in code: a 1280x720 overlay canvas with the dialogue view and its
    /// typewriter, voice and bubble, the controller that runs the demo conversation, and the demo
    /// menu. The canvas is filled while inactive, so every Awake sees its references set, as when a
    /// saved scene loads.
    /// </summary>
    public static class DialogueDemoSceneMenu
    {
        [MenuItem("Tools/Reusable Dialogue System/Create Full Demo")]
        public static void CreateFullDemo()
        {
            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            // InputSystemUIInputModule routes UI pointer and keyboard events through the Input
            // System package.
            eventSystem.AddComponent<InputSystemUIInputModule>();

            GameObject canvas = Ui("Canvas", null, Vector2.zero, Vector2.one);
            // Deactivated before any component is added. The Canvas and everything under it wait
            // for the SetActive(true) at the end.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.AddComponent<GraphicRaycaster>();

            GameObject viewRoot = Ui("ViewRoot", canvas.transform, Vector2.zero, Vector2.one);
            DialogueView view = viewRoot.AddComponent<DialogueView>();
            view.root = viewRoot.AddComponent<CanvasGroup>();

            // Anchors are fractions of the parent. On the 1280x720 canvas the bubble spans
            // 15%..85% by 10%..34%, which is 896x172.8.
            GameObject bubble = Ui("Bubble", viewRoot.transform, new Vector2(0.15f, 0.1f), new Vector2(0.85f, 0.34f));
            view.bubble = bubble.GetComponent<RectTransform>();
            view.bubbleImage = bubble.AddComponent<Image>();
            DialogueBubbleAnimator bubbleAnimator = bubble.AddComponent<DialogueBubbleAnimator>();

            GameObject nameTag = Ui("NameTag", bubble.transform, new Vector2(0.04f, 0.74f), new Vector2(0.33f, 0.94f));
            view.nameTagImage = nameTag.AddComponent<Image>();
            view.speakerNameText = Text(nameTag.transform, "SpeakerNameText", Vector2.zero, Vector2.one);

            view.bodyText = Text(bubble.transform, "BodyText", new Vector2(0.05f, 0.18f), new Vector2(0.95f, 0.68f));
            // The voice player, its AudioSource and the typewriter share the body text object, and
            // the typewriter is given the text, the voice and the bubble animator.
            DialogueVoicePlayer voicePlayer = view.bodyText.gameObject.AddComponent<DialogueVoicePlayer>();
            voicePlayer.audioSource = view.bodyText.gameObject.AddComponent<AudioSource>();
            // Turned off so the source makes no sound when the canvas becomes active.
            voicePlayer.audioSource.playOnAwake = false;
            view.typewriter = view.bodyText.gameObject.AddComponent<TypewriterTextRenderer>();
            view.typewriter.bodyText = view.bodyText;
            view.typewriter.voicePlayer = voicePlayer;
            view.typewriter.bubbleAnimator = bubbleAnimator;

            GameObject continueHint = Ui("ContinueHint", bubble.transform, new Vector2(0.47f, 0.04f), new Vector2(0.53f, 0.12f));
            view.continueHintImage = continueHint.AddComponent<Image>();
            view.continueHintRoot = continueHint;
            view.inputHintText = Text(bubble.transform, "InputHintText", new Vector2(0.6f, 0.02f), new Vector2(0.95f, 0.14f));
            view.inputHintText.text = "Click / Space / Enter";

            GameObject choiceRoot = Ui("ChoiceRoot", viewRoot.transform, new Vector2(0.18f, 0.36f), new Vector2(0.82f, 0.6f));
            // Child control and force-expand width make every choice the full width of the choice
            // area.
            VerticalLayoutGroup choiceLayout = choiceRoot.AddComponent<VerticalLayoutGroup>();
            choiceLayout.childControlWidth = true;
            choiceLayout.childForceExpandWidth = true;
            view.choiceRoot = choiceRoot.GetComponent<RectTransform>();

            // A plain object with no RectTransform, parented with worldPositionStays false so it
            // keeps local defaults under the canvas.
            GameObject controller = new GameObject("DemoController");
            controller.transform.SetParent(canvas.transform, false);
            DialogueRunner runner = controller.AddComponent<DialogueRunner>();
            controller.AddComponent<DialogueDemoBootstrap>();
            controller.AddComponent<DialogueAudioListenerBootstrap>();

            GameObject menu = Ui("DemoMenu", canvas.transform, new Vector2(0.02f, 0.7f), new Vector2(0.3f, 0.98f));
            DialogueDemoMenu demoMenu = menu.AddComponent<DialogueDemoMenu>();
            demoMenu.runner = runner;
            demoMenu.buttonRoot = menu.GetComponent<RectTransform>();
            menu.AddComponent<VerticalLayoutGroup>().childControlWidth = true;
            // The only menu entry. It ties one button caption to a dialogue id and character id
            // that the runner receives.
            demoMenu.entries.Add(new DialogueDemoMenu.Entry { buttonText = "Марта: обещание", dialogueId = "demo_promise_scene", characterId = "marta", actLabel = "Акт I" });

            canvas.SetActive(true);
        }

        /// <summary>
        /// The RectTransform is added before parenting. Zero offsets make the rect match the anchor
        /// box exactly, whatever the parent's size.
        /// </summary>
        private static GameObject Ui(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax)
        {
            var go = new GameObject(name);
            RectTransform rect = go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return go;
        }

        private static TextMeshProUGUI Text(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax)
        {
            TextMeshProUGUI text = Ui(name, parent, anchorMin, anchorMax).AddComponent<TextMeshProUGUI>();
            // Not a raycast target, so text never intercepts clicks meant for buttons.
            text.raycastTarget = false;
            return text;
        }
    }
}
