/*
 * Runs the region screen, where the selected map point's dialogue plays and actions are offered
 * once it ends. Bind runs first: it hides the old text panes, finds or builds the dialogue view
 * and controller objects, wires their parts together and subscribes to the runner's completion
 * event. Each Refresh reads the game state, applies the point's backdrop and configures the
 * runner, then starts a new dialogue only when the point, runtime state or phase has changed. The
 * dialogueFinished and dialogueRunning flags are set by StartDialogue and HandleDialogueCompleted
 * and cleared on Show and Hide; they decide which promise, raid and law-rewrite buttons appear.
 * Completion leads either to bus calls or to the order panel, whose two buttons confirm a raid
 * with or without an order.
 */
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Data;
using KingdomOfPromisesV2.Dialogue;
using ReusableDialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    /// <summary>
    /// Fields are filled in Bind and read on every later Refresh, so Bind must have run before Show
    /// or Refresh do anything useful.
    /// </summary>
    public class RegionDialogueScreen : ScreenBase
    {
        private Text regionTitle;
        private UnityEngine.UI.Button lawRewriteButton;
        private UnityEngine.UI.Text lawRewriteButtonText;
        private UnityEngine.UI.Button promiseButton;
        private UnityEngine.UI.Button raidButton;
        private RectTransform promiseButtonRect;
        private RectTransform raidButtonRect;
        /// <summary>
        /// These are captured once in Bind from the authored layout. BindActionButtons can then
        /// move the raid button into the promise slot when it shows alone, and put it back when
        /// both buttons show.
        /// </summary>
        private Vector2 promiseButtonPosition;
        private Vector2 raidButtonPosition;
        private GameObject orderPanel;
        private Text orderText;
        private Text orderIconText;
        private UnityEngine.UI.Image orderIconImage;
        private Image dialogueBackdropImage;
        /// <summary>
        /// This is the baseline captured in Bind before any per-point override.
        /// ApplyDialogueBackdrop always computes size and position from these values, so offsets
        /// from successive points never add up.
        /// </summary>
        private Vector2 dialogueBackdropDefaultSize;
        private Vector2 dialogueBackdropDefaultPosition;
        private UnityEngine.UI.Button acceptOrderButton;
        private UnityEngine.UI.Button declineOrderButton;

        private DialogueView dialogueView;
        private DialogueRunner dialogueRunner;
        private KopV2DialogueGameStateAdapter dialogueAdapter;
        private DialogueDatabase dialogueDatabase;
        /// <summary>
        /// Both flags false means no dialogue has started since the last reset. Running is true
        /// only between Play and completion. Finished is true after completion, or at once when no
        /// dialogue id resolves. Action buttons need finished and not running.
        /// </summary>
        private bool dialogueFinished;
        private bool dialogueRunning;
        /// <summary>
        /// A real key always contains two "|" separators, so an empty key never matches and the
        /// next Refresh starts a dialogue.
        /// </summary>
        private string currentContextKey = "";

        protected override void Bind(Transform root)
        {
            regionTitle = Required<Text>(root, "RegionTitleText");

            // The framed dialogue box replaces the old leader/body text panes.
            Required<Text>(root, "LeaderNameText").gameObject.SetActive(false);
            Required<Text>(root, "DialogueText").gameObject.SetActive(false);
            Required<UnityEngine.UI.Button>(root, "DialogueContinueButton").gameObject.SetActive(false);
            // These placeholders are optional, so they are hidden only when present, unlike the
            // Required lookups above.
            HideIfExists(root, "PortraitPlaceholderText");
            HideIfExists(root, "CharacterPlaceholder");
            HideIfExists(root, "DialogueBackgroundLabel");
            HideIfExists(root, "VillageBackgroundPlaceholderText");
            HideIfExists(root, "DialogueOuterBorderTopOrnament");
            // This catches every descendant whose name ends in "TopOrnament", inactive ones
            // included, so it also covers names not listed above.
            HideAllTopOrnaments(root);
            dialogueBackdropImage = EnsureDialogueBackdrop(root);
            // The authored size and position are stored before any backdrop entry changes them, so
            // overrides are applied relative to the scene's own values.
            if (dialogueBackdropImage != null)
            {
                RectTransform backdropRect = dialogueBackdropImage.GetComponent<RectTransform>();
                if (backdropRect != null)
                {
                    dialogueBackdropDefaultSize = backdropRect.sizeDelta;
                    dialogueBackdropDefaultPosition = backdropRect.anchoredPosition;
                }
            }

            lawRewriteButton = Required<UnityEngine.UI.Button>(root, "LawRewriteButton");
            // This can be null if the button has no Text child; the law-rewrite branch checks for
            // that before setting the label.
            lawRewriteButtonText = lawRewriteButton.GetComponentInChildren<Text>();
            promiseButton = Required<UnityEngine.UI.Button>(root, "PromiseButton");
            raidButton = Required<UnityEngine.UI.Button>(root, "RaidButton");
            promiseButtonRect = promiseButton.GetComponent<RectTransform>();
            raidButtonRect = raidButton.GetComponent<RectTransform>();
            // These are anchored positions in each button's parent space, reused later as the two
            // fixed slots.
            promiseButtonPosition = promiseButtonRect.anchoredPosition;
            raidButtonPosition = raidButtonRect.anchoredPosition;
            orderPanel = Required<RectTransform>(root, "ZmeeustOrderPanel").gameObject;
            orderText = Required<Text>(root, "OrderText");
            // The placeholder text is created first because the icon image is placed as its
            // sibling and copies its rect. If no Text is found, the panel transform is passed, and
            // the image then lands beside the panel.
            orderIconText = FindOrCreateOrderIconText(orderPanel.transform);
            orderIconImage = FindOrCreateOrderIconImage(orderIconText != null ? orderIconText.transform : orderPanel.transform);
            acceptOrderButton = Required<UnityEngine.UI.Button>(root, "OrderAcceptButton");
            declineOrderButton = Required<UnityEngine.UI.Button>(root, "OrderDeclineButton");

            // This must run before the lookups below, because it may create the view root and
            // controller these lookups need.
            EnsureDialogueRuntime(root);
            dialogueView = FindNamedComponent<DialogueView>(root, "RegionDialogueViewRoot");
            dialogueRunner = FindNamedComponent<DialogueRunner>(root, "RegionDialogueController");
            dialogueAdapter = FindNamedComponent<KopV2DialogueGameStateAdapter>(root, "RegionDialogueController");
            // If any part is missing, the view wiring and the completion subscription are both
            // skipped. Most later code checks these fields for null.
            if (dialogueView == null || dialogueRunner == null || dialogueAdapter == null)
            {
                Debug.LogError("[KOP V2 UI] Failed to initialize runtime dialogue objects for region screen.", root.gameObject);
                return;
            }
            BindDialogueView(root);
            // This subscription is removed in OnDestroy; HandleDialogueCompleted drives everything
            // that happens after a dialogue ends.
            dialogueRunner.DialogueCompleted += HandleDialogueCompleted;
        }

        /// <summary>
        /// Removes the handler added in Bind, so the runner stops calling back into a destroyed
        /// screen.
        /// </summary>
        private void OnDestroy()
        {
            if (dialogueRunner != null)
            {
                dialogueRunner.DialogueCompleted -= HandleDialogueCompleted;
            }
        }

        public override void Show()
        {
            // Clearing the key makes the next Refresh restart the dialogue even for the same
            // point, state and phase. The adapter reset and StopCurrent drop whatever was left
            // from the previous visit.
            currentContextKey = "";
            dialogueFinished = false;
            dialogueRunning = false;
            if (dialogueAdapter != null)
            {
                dialogueAdapter.ResetRuntimeState();
            }
            if (dialogueRunner != null)
            {
                dialogueRunner.StopCurrent();
            }
            base.Show();
        }

        /// <summary>
        /// Mirrors Show's reset but keeps currentContextKey; Show clears it on the next visit
        /// anyway.
        /// </summary>
        public override void Hide()
        {
            dialogueRunning = false;
            dialogueFinished = false;
            if (dialogueAdapter != null)
            {
                dialogueAdapter.ResetRuntimeState();
            }
            if (dialogueRunner != null)
            {
                dialogueRunner.StopCurrent();
            }
            base.Hide();
        }

        /// <summary>
        /// Order matters here. The backdrop and runner configuration come before StartDialogue,
        /// because Play needs the database, view and adapter assigned. Buttons are bound after the
        /// flags may have changed. If the selected point is not found, the method returns and
        /// leaves the previous UI untouched.
        /// </summary>
        public override void Refresh()
        {
            GameState state = StateProvider();
            MapPointDefinition point = ContentProvider().GetPoint(state.SelectedPointId);
            if (point == null)
            {
                return;
            }

            ApplyDialogueBackdrop(point);
            ConfigureDialogueSystem();

            PointRuntimeState runtimeState = state.GetPointRuntimeState(point.PointId);
            // For example, point_capital in PromiseFulfilledState during Act2 gives
            // "point_capital|PromiseFulfilledState|Act2". Refreshing with the same values keeps
            // the running dialogue, while any change in runtime state or phase starts a new one.
            string contextKey = point.PointId + "|" + runtimeState + "|" + state.Phase;
            if (contextKey != currentContextKey)
            {
                StartDialogue(point, runtimeState, state, contextKey);
            }

            BindActionButtons(point, runtimeState);
            // Sets the title, and hides promise and raid while a dialogue is still unfinished or
            // running. BindActionButtons gates promise only on dialogueFinished.
            UpdateDialogueView(point, runtimeState);
        }

        /// <summary>
        /// Reuses a backdrop with this name if one exists. Otherwise it creates one under
        /// SceneFrame, inset 10 units on each side, or under root spanning 8%–92% of the width and
        /// 46%–93% of the height. It starts fully transparent and ignores raycasts so clicks reach
        /// the UI above it. As first sibling it draws behind everything else in its parent.
        /// </summary>
        private Image EnsureDialogueBackdrop(Transform root)
        {
            Image existing = FindNamedComponent<Image>(root, "RegionDialogueBackdropImage");
            if (existing != null)
            {
                return existing;
            }

            Transform parent = root;
            Transform sceneFrame = FindDeep(root, "SceneFrame");
            if (sceneFrame != null)
            {
                parent = sceneFrame;
            }

            GameObject backdrop = new GameObject("RegionDialogueBackdropImage");
            backdrop.transform.SetParent(parent, false);
            RectTransform rect = backdrop.AddComponent<RectTransform>();
            if (sceneFrame != null)
            {
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = new Vector2(10f, 10f);
                rect.offsetMax = new Vector2(-10f, -10f);
            }
            else
            {
                rect.anchorMin = new Vector2(0.08f, 0.46f);
                rect.anchorMax = new Vector2(0.92f, 0.93f);
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }

            Image image = backdrop.AddComponent<Image>();
            image.preserveAspect = false;
            image.raycastTarget = false;
            image.color = new Color(1f, 1f, 1f, 0f);
            backdrop.transform.SetAsFirstSibling();
            return image;
        }

        /// <summary>
        /// With no entry or no sprite, the backdrop is hidden and transparent. The size override
        /// applies only when both components are positive: (0, 400) falls back to the default size.
        /// Position is the default plus the offset, so default (0,120) with offset (20,-10) gives
        /// (20,110) on every refresh.
        /// </summary>
        private void ApplyDialogueBackdrop(MapPointDefinition point)
        {
            if (dialogueBackdropImage == null)
            {
                return;
            }

            DialogueArtDatabase.PointBackgroundEntry backgroundEntry =
                point != null ? DialogueArtProvider.GetBackgroundEntry(point.PointId) : null;
            Sprite sprite = backgroundEntry != null ? backgroundEntry.BackgroundSprite : null;
            dialogueBackdropImage.sprite = sprite;
            dialogueBackdropImage.color = sprite != null ? Color.white : new Color(1f, 1f, 1f, 0f);
            dialogueBackdropImage.gameObject.SetActive(sprite != null);
            RectTransform rect = dialogueBackdropImage.GetComponent<RectTransform>();
            if (rect != null)
            {
                bool hasSizeOverride =
                    backgroundEntry != null
                    && backgroundEntry.BackgroundSizeOverride.x > 0f
                    && backgroundEntry.BackgroundSizeOverride.y > 0f;
                rect.sizeDelta = hasSizeOverride ? backgroundEntry.BackgroundSizeOverride : dialogueBackdropDefaultSize;
                rect.anchoredPosition = dialogueBackdropDefaultPosition + (backgroundEntry != null ? backgroundEntry.BackgroundOffset : Vector2.zero);
            }
        }

        /// <summary>
        /// Finds the view parts by name, forces their layout and draw order, links the typewriter,
        /// voice player and bubble animator, then copies every reference into DialogueView. If
        /// either early return fires, the DialogueView fields are left unassigned.
        /// </summary>
        private void BindDialogueView(Transform root)
        {
            CanvasGroup viewRoot = FindNamedComponent<CanvasGroup>(root, "RegionDialogueViewRoot");
            RectTransform bubble = FindNamedComponent<RectTransform>(root, "RegionDialogueBubble");
            if (viewRoot == null || bubble == null)
            {
                Debug.LogError("[KOP V2 UI] Region dialogue view hierarchy is incomplete.", root.gameObject);
                return;
            }

            Image bubbleImage = bubble.GetComponent<Image>();
            Image nameTag = FindNamedComponent<Image>(root, "RegionDialogueSpeakerNameTag");
            Image portrait = FindNamedComponent<Image>(root, "RegionDialoguePortraitImage");
            Image continueHint = FindNamedComponent<Image>(root, "RegionDialogueContinueHint");
            TextMeshProUGUI speakerName = FindNamedComponent<TextMeshProUGUI>(root, "RegionDialogueSpeakerNameText");
            TextMeshProUGUI bodyText = FindNamedComponent<TextMeshProUGUI>(root, "RegionDialogueBodyText");
            TextMeshProUGUI inputHint = FindNamedComponent<TextMeshProUGUI>(root, "RegionDialogueInputHintText");
            RectTransform choiceRoot = FindNamedComponent<RectTransform>(root, "RegionDialogueChoiceRoot");
            if (nameTag == null || portrait == null || continueHint == null || speakerName == null || bodyText == null || inputHint == null || choiceRoot == null)
            {
                Debug.LogError("[KOP V2 UI] Region dialogue view is missing one or more required child objects.", root.gameObject);
                return;
            }

            // These three components and the AudioSource are optional; each one is wired only when
            // it is present.
            DialogueBubbleAnimator bubbleAnimator = bubble.GetComponent<DialogueBubbleAnimator>();
            DialogueVoicePlayer voicePlayer = bodyText.GetComponent<DialogueVoicePlayer>();
            TypewriterTextRenderer typewriter = bodyText.GetComponent<TypewriterTextRenderer>();
            AudioSource bodyAudioSource = bodyText.GetComponent<AudioSource>();

            RectTransform rootRoot = viewRoot.GetComponent<RectTransform>();
            // Layout is forced even on authored hierarchies, so an existing view ends up with the
            // same proportions as a runtime-built one.
            NormalizeDialogueLayout(rootRoot, bubble, nameTag.rectTransform, bodyText.rectTransform, inputHint.rectTransform, choiceRoot, portrait.rectTransform);
            portrait.preserveAspect = true;
            portrait.raycastTarget = false;
            // UI draws in sibling order, and each call acts within that object's own parent. The
            // view root goes above other screen content, the portrait goes behind the bubble, and
            // the choices end up on top.
            viewRoot.transform.SetAsLastSibling();
            portrait.rectTransform.SetAsFirstSibling();
            bubble.SetAsLastSibling();
            choiceRoot.SetAsLastSibling();

            if (voicePlayer != null)
            {
                voicePlayer.audioSource = bodyAudioSource;
            }
            if (bubbleAnimator != null)
            {
                bubbleAnimator.target = bubble;
            }
            if (typewriter != null)
            {
                typewriter.bodyText = bodyText;
                typewriter.voicePlayer = voicePlayer;
                typewriter.bubbleAnimator = bubbleAnimator;
                typewriter.pageContinueHintRoot = continueHint != null ? continueHint.gameObject : null;
            }

            dialogueView.root = viewRoot;
            dialogueView.bubble = bubble;
            dialogueView.bubbleImage = bubbleImage;
            dialogueView.bubbleTailImage = null;
            dialogueView.nameTagImage = nameTag;
            dialogueView.speakerPortraitImage = portrait;
            dialogueView.continueHintImage = continueHint;
            dialogueView.speakerNameText = speakerName;
            dialogueView.bodyText = bodyText;
            dialogueView.inputHintText = inputHint;
            dialogueView.typewriter = typewriter;
            dialogueView.continueHintRoot = continueHint != null ? continueHint.gameObject : null;
            dialogueView.choiceRoot = choiceRoot;
            dialogueView.choiceButtonPrefab = null;
            dialogueView.autoSplitLongText = true;
            dialogueView.maxAutoSplitLines = 3;
            dialogueView.maxAutoSplitVisibleCharacters = 100;
            dialogueView.Hide();
        }

        /// <summary>
        /// Sets each rect to stretch anchors with zero offsets, so it fills an exact fraction of
        /// its parent whatever the scene authored. The bubble, for example, spans 15%–85% of the
        /// view's width and 10%–34% of its height. The name tag, body and input hint fractions are
        /// relative to their own parent, which is the bubble in the runtime-built hierarchy. The
        /// input hint starts at 0.62 here but at 0.6 in CreateRuntimeDialogueView.
        /// </summary>
        private void NormalizeDialogueLayout(RectTransform rootRect, RectTransform bubble, RectTransform nameTag, RectTransform bodyText, RectTransform inputHint, RectTransform choiceRoot, RectTransform portraitRect)
        {
            if (rootRect != null)
            {
                rootRect.anchorMin = Vector2.zero;
                rootRect.anchorMax = Vector2.one;
                rootRect.offsetMin = Vector2.zero;
                rootRect.offsetMax = Vector2.zero;
            }

            if (portraitRect != null)
            {
                portraitRect.anchorMin = new Vector2(0.41f, 0.49f);
                portraitRect.anchorMax = new Vector2(0.59f, 0.85f);
                portraitRect.offsetMin = Vector2.zero;
                portraitRect.offsetMax = Vector2.zero;
            }

            if (bubble != null)
            {
                bubble.anchorMin = new Vector2(0.15f, 0.1f);
                bubble.anchorMax = new Vector2(0.85f, 0.34f);
                bubble.offsetMin = Vector2.zero;
                bubble.offsetMax = Vector2.zero;
            }

            if (nameTag != null)
            {
                nameTag.anchorMin = new Vector2(0.04f, 0.74f);
                nameTag.anchorMax = new Vector2(0.33f, 0.94f);
                nameTag.offsetMin = Vector2.zero;
                nameTag.offsetMax = Vector2.zero;
            }

            if (bodyText != null)
            {
                // Speaker name moved to the floating tag; body text keeps most of the bubble.
                bodyText.anchorMin = new Vector2(0.05f, 0.18f);
                bodyText.anchorMax = new Vector2(0.95f, 0.68f);
                bodyText.offsetMin = Vector2.zero;
                bodyText.offsetMax = Vector2.zero;
            }

            if (inputHint != null)
            {
                inputHint.anchorMin = new Vector2(0.62f, 0.03f);
                inputHint.anchorMax = new Vector2(0.95f, 0.14f);
                inputHint.offsetMin = Vector2.zero;
                inputHint.offsetMax = Vector2.zero;
            }

            if (choiceRoot != null)
            {
                choiceRoot.anchorMin = new Vector2(0.18f, 0.02f);
                choiceRoot.anchorMax = new Vector2(0.82f, 0.14f);
                choiceRoot.offsetMin = Vector2.zero;
                choiceRoot.offsetMax = Vector2.zero;
            }
        }

        /// <summary>
        /// A view root that fails IsDialogueViewObjectUsable is retired and rebuilt; a usable one
        /// is only moved under root. The controller object is created or moved under root in the
        /// same way. The audio bootstrap, adapter and runner components are then added only when
        /// absent, so calling this again is harmless.
        /// </summary>
        private void EnsureDialogueRuntime(Transform root)
        {
            Transform viewRootTransform = FindDeep(root, "RegionDialogueViewRoot");
            if (!IsDialogueViewObjectUsable(viewRootTransform))
            {
                RetireLegacyObject(viewRootTransform);
                CreateRuntimeDialogueView(root);
                // The lookup runs again after creation. It finds the new object because
                // RetireLegacyObject renamed the old subtree.
                viewRootTransform = FindDeep(root, "RegionDialogueViewRoot");
            }
            else if (viewRootTransform.parent != root)
            {
                // Passing false keeps the object's local anchors and offsets instead of preserving
                // its world placement.
                viewRootTransform.SetParent(root, false);
            }

            if (viewRootTransform != null)
            {
                if (viewRootTransform.GetComponent<CanvasGroup>() == null)
                {
                    viewRootTransform.gameObject.AddComponent<CanvasGroup>();
                }
                if (viewRootTransform.GetComponent<DialogueView>() == null)
                {
                    viewRootTransform.gameObject.AddComponent<DialogueView>();
                }
                // As the last sibling under root, the dialogue view draws above the rest of the
                // screen.
                viewRootTransform.SetAsLastSibling();
            }

            Transform controllerTransform = FindDeep(root, "RegionDialogueController");
            if (controllerTransform == null)
            {
                GameObject controllerGo = new GameObject("RegionDialogueController");
                controllerGo.transform.SetParent(root, false);
                controllerTransform = controllerGo.transform;
            }
            else if (controllerTransform.parent != root)
            {
                controllerTransform.SetParent(root, false);
            }

            if (controllerTransform.GetComponent<DialogueAudioListenerBootstrap>() == null)
            {
                controllerTransform.gameObject.AddComponent<DialogueAudioListenerBootstrap>();
            }
            if (controllerTransform.GetComponent<KopV2DialogueGameStateAdapter>() == null)
            {
                controllerTransform.gameObject.AddComponent<KopV2DialogueGameStateAdapter>();
            }
            if (controllerTransform.GetComponent<DialogueRunner>() == null)
            {
                controllerTransform.gameObject.AddComponent<DialogueRunner>();
            }
        }

        /// <summary>
        /// A view counts as usable only with a CanvasGroup, a DialogueView and all eight named
        /// parts under it. If even one is missing, EnsureDialogueRuntime rebuilds the whole view.
        /// </summary>
        private bool IsDialogueViewObjectUsable(Transform viewRoot)
        {
            if (viewRoot == null)
            {
                return false;
            }
            if (viewRoot.GetComponent<CanvasGroup>() == null)
            {
                return false;
            }

            if (viewRoot.GetComponent<DialogueView>() == null)
            {
                return false;
            }

            return FindDeep(viewRoot, "RegionDialoguePortraitImage") != null
                && FindDeep(viewRoot, "RegionDialogueBubble") != null
                && FindDeep(viewRoot, "RegionDialogueSpeakerNameTag") != null
                && FindDeep(viewRoot, "RegionDialogueSpeakerNameText") != null
                && FindDeep(viewRoot, "RegionDialogueBodyText") != null
                && FindDeep(viewRoot, "RegionDialogueContinueHint") != null
                && FindDeep(viewRoot, "RegionDialogueInputHintText") != null
                && FindDeep(viewRoot, "RegionDialogueChoiceRoot") != null;
        }

        private void RetireLegacyObject(Transform target)
        {
            if (target == null)
            {
                return;
            }

            // The rename of the object and every child keeps later FindDeep lookups by the
            // original names from finding the disabled objects again.
            foreach (Transform child in target.GetComponentsInChildren<Transform>(true))
            {
                child.name = child.name + "_LegacyDisabled";
            }
            // Deactivating the root hides the whole renamed subtree without destroying it.
            target.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null when no object has that name, or when the named object itself lacks T.
        /// Children of the match are not searched.
        /// </summary>
        private T FindNamedComponent<T>(Transform root, string name) where T : Component
        {
            Transform target = FindDeep(root, name);
            return target != null ? target.GetComponent<T>() : null;
        }

        /// <summary>
        /// Passing true includes inactive descendants, and GetComponentsInChildren also returns
        /// root itself.
        /// </summary>
        private void HideAllTopOrnaments(Transform root)
        {
            if (root == null)
            {
                return;
            }

            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                Transform child = children[i];
                if (child != null && child.name.EndsWith("TopOrnament"))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Missing objects are skipped silently, which suits optional scene leftovers.
        /// </summary>
        private void HideIfExists(Transform root, string name)
        {
            Transform target = FindDeep(root, name);
            if (target != null)
            {
                target.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the fallback hierarchy. The portrait, bubble and choice root are children of the
        /// view root, and the name tag, body, continue hint and input hint are children of the
        /// bubble. Creation order sets sibling order, so the portrait is drawn behind the bubble.
        /// The anchor fractions match NormalizeDialogueLayout, which re-applies them in Bind.
        /// </summary>
        private void CreateRuntimeDialogueView(Transform parent)
        {
            GameObject viewRootGo = new GameObject("RegionDialogueViewRoot");
            viewRootGo.transform.SetParent(parent, false);
            RectTransform viewRootRect = viewRootGo.AddComponent<RectTransform>();
            viewRootRect.anchorMin = Vector2.zero;
            viewRootRect.anchorMax = Vector2.one;
            viewRootRect.offsetMin = Vector2.zero;
            viewRootRect.offsetMax = Vector2.zero;
            viewRootGo.AddComponent<CanvasGroup>();
            viewRootGo.AddComponent<DialogueView>();

            GameObject portraitGo = CreateUiChild(viewRootGo.transform, "RegionDialoguePortraitImage");
            StretchAnchors(portraitGo, new Vector2(0.41f, 0.49f), new Vector2(0.59f, 0.85f));
            Image portrait = portraitGo.AddComponent<Image>();
            portrait.color = new Color(1f, 1f, 1f, 0f);
            portrait.preserveAspect = true;
            portrait.raycastTarget = false;

            GameObject bubbleGo = CreateUiChild(viewRootGo.transform, "RegionDialogueBubble");
            StretchAnchors(bubbleGo, new Vector2(0.15f, 0.1f), new Vector2(0.85f, 0.34f));
            Image bubbleImage = bubbleGo.AddComponent<Image>();
            bubbleImage.color = new Color(0.96f, 0.89f, 0.74f, 0.98f);
            bubbleImage.raycastTarget = false;
            bubbleGo.AddComponent<DialogueBubbleAnimator>();

            GameObject nameTagGo = CreateUiChild(bubbleGo.transform, "RegionDialogueSpeakerNameTag");
            StretchAnchors(nameTagGo, new Vector2(0.04f, 0.74f), new Vector2(0.33f, 0.94f));
            Image nameTag = nameTagGo.AddComponent<Image>();
            nameTag.color = new Color(0.84f, 0.67f, 0.33f, 1f);
            nameTag.raycastTarget = false;
            // The name text is a fixed 220×42 rect at the default centre anchors, so it sits
            // centred on the tag instead of stretching with it.
            CreateTmpText(nameTagGo.transform, "RegionDialogueSpeakerNameText", "Персонаж", 21f, Vector2.zero, new Vector2(220f, 42f), new Color(0.26f, 0.11f, 0.05f, 1f), TextAlignmentOptions.Center);

            GameObject bodyGo = CreateUiChild(bubbleGo.transform, "RegionDialogueBodyText");
            StretchAnchors(bodyGo, new Vector2(0.05f, 0.18f), new Vector2(0.95f, 0.68f));
            TextMeshProUGUI body = bodyGo.AddComponent<TextMeshProUGUI>();
            body.text = string.Empty;
            body.font = TMP_Settings.defaultFontAsset;
            body.fontSize = 25f;
            body.color = new Color(0.2f, 0.14f, 0.09f, 1f);
            body.alignment = TextAlignmentOptions.TopLeft;
            body.textWrappingMode = TextWrappingModes.Normal;
            body.raycastTarget = false;

            // The voice source is 2D (spatialBlend 0) and does not play on awake. BindDialogueView
            // assigns it to the voice player.
            AudioSource voiceSource = bodyGo.AddComponent<AudioSource>();
            voiceSource.playOnAwake = false;
            voiceSource.spatialBlend = 0f;
            voiceSource.volume = 1f;
            bodyGo.AddComponent<DialogueVoicePlayer>();
            bodyGo.AddComponent<TypewriterTextRenderer>();

            GameObject continueGo = CreateUiChild(bubbleGo.transform, "RegionDialogueContinueHint");
            StretchAnchors(continueGo, new Vector2(0.47f, 0.04f), new Vector2(0.53f, 0.12f));
            // A square hint rotated 45 degrees is drawn as a diamond.
            continueGo.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0f, 0f, 45f);
            Image continueHint = continueGo.AddComponent<Image>();
            continueHint.color = new Color(1f, 0.72f, 0.18f, 0.9f);
            continueHint.raycastTarget = false;

            GameObject inputHintGo = CreateUiChild(bubbleGo.transform, "RegionDialogueInputHintText");
            StretchAnchors(inputHintGo, new Vector2(0.6f, 0.02f), new Vector2(0.95f, 0.14f));
            TextMeshProUGUI inputHint = inputHintGo.AddComponent<TextMeshProUGUI>();
            inputHint.text = "Click / Space / Enter";
            inputHint.font = TMP_Settings.defaultFontAsset;
            inputHint.fontSize = 15f;
            inputHint.color = new Color(0.32f, 0.24f, 0.16f, 0.72f);
            inputHint.alignment = TextAlignmentOptions.BottomRight;
            inputHint.raycastTarget = false;

            GameObject choiceGo = CreateUiChild(viewRootGo.transform, "RegionDialogueChoiceRoot");
            StretchAnchors(choiceGo, new Vector2(0.18f, 0.02f), new Vector2(0.82f, 0.14f));
            // The choice root stacks its children vertically 8 units apart at full width. The
            // ContentSizeFitter sizes its height to their preferred total.
            VerticalLayoutGroup layout = choiceGo.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 8f;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            choiceGo.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        /// <summary>
        /// Adding RectTransform to a fresh GameObject replaces its plain Transform. Passing false
        /// keeps the child's local values relative to the UI parent.
        /// </summary>
        private static GameObject CreateUiChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// Expects the object to have a RectTransform already, as CreateUiChild guarantees. Zero
        /// offsets make the rect exactly the anchor fractions of its parent.
        /// </summary>
        private static void StretchAnchors(GameObject go, Vector2 min, Vector2 max)
        {
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Unlike StretchAnchors, this makes a fixed-size rect placed by anchoredPosition around
        /// the default centre anchors.
        /// </summary>
        private static TextMeshProUGUI CreateTmpText(Transform parent, string name, string value, float size, Vector2 pos, Vector2 rectSize, Color color, TextAlignmentOptions alignment)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = rectSize;
            rect.anchoredPosition = pos;
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.text = value;
            text.font = TMP_Settings.defaultFontAsset;
            text.fontSize = size;
            text.color = color;
            text.alignment = alignment;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// Runs on every Refresh. The database is fetched once per screen and cached, while the
        /// other assignments are simply repeated. The adapter receives the state and content
        /// provider delegates and serves as both the condition checker and the effect executor. The
        /// view's skin is the database's default skin, or null when there is no database.
        /// </summary>
        private void ConfigureDialogueSystem()
        {
            if (dialogueDatabase == null)
            {
                dialogueDatabase = KopV2DialogueDatabaseFactory.GetOrCreate(ContentProvider());
            }

            if (dialogueAdapter != null)
            {
                dialogueAdapter.Configure(StateProvider, ContentProvider);
            }

            if (dialogueRunner != null)
            {
                dialogueRunner.database = dialogueDatabase;
                dialogueRunner.viewComponent = dialogueView;
                dialogueRunner.conditionCheckerComponent = dialogueAdapter;
                dialogueRunner.effectExecutorComponent = dialogueAdapter;
            }

            if (dialogueView != null)
            {
                dialogueView.skin = dialogueDatabase != null ? dialogueDatabase.defaultSkin : null;
                dialogueView.ApplySkin();
            }
        }

        /// <summary>
        /// A pending dialogue id in the state takes precedence over the id the factory picks for
        /// this point. An empty id marks the dialogue finished at once, so the same Refresh shows
        /// the action buttons. dialogueRunning is set before Play, so a completion raised during
        /// Play still leaves the finished state in place.
        /// </summary>
        private void StartDialogue(MapPointDefinition point, PointRuntimeState runtimeState, GameState state, string contextKey)
        {
            currentContextKey = contextKey;
            dialogueFinished = false;
            dialogueRunning = false;
            // Opening a new dialogue closes any order panel left from the previous one.
            orderPanel.SetActive(false);
            if (dialogueAdapter != null)
            {
                dialogueAdapter.ResetRuntimeState();
            }

            string dialogueId = state != null && !string.IsNullOrEmpty(state.PendingDialogueId)
                ? state.PendingDialogueId
                : KopV2DialogueDatabaseFactory.GetDialogueId(point, runtimeState, state);
            if (string.IsNullOrEmpty(dialogueId))
            {
                dialogueFinished = true;
                return;
            }

            dialogueRunning = true;
            dialogueRunner.Play(dialogueId);
        }

        /// <summary>
        /// Ignored while the screen is inactive in the hierarchy. A pending sequence is handed back
        /// through CompleteDialogueSequence. Otherwise the adapter's resolution decides the next
        /// step: Promise confirms a promise with no order, Raid confirms a raid at the capital or
        /// opens the order suggestion elsewhere, and None refreshes the screen to show its buttons.
        /// </summary>
        private void HandleDialogueCompleted(string dialogueId)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            dialogueRunning = false;
            dialogueFinished = true;

            GameState state = StateProvider();
            if (state == null)
            {
                return;
            }

            MapPointDefinition point = ContentProvider().GetPoint(state.SelectedPointId);
            if (point == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(state.PendingDialogueId))
            {
                Bus.CompleteDialogueSequence();
                return;
            }

            // Without an adapter, the resolution counts as None and control falls through to the
            // Refresh path.
            KopV2DialogueResolution resolution = dialogueAdapter != null
                ? dialogueAdapter.PendingResolution
                : KopV2DialogueResolution.None;
            if (resolution == KopV2DialogueResolution.Promise)
            {
                Bus.ConfirmRegionAction(RegionActionType.Promise, "order_none");
                return;
            }
            if (resolution == KopV2DialogueResolution.Raid)
            {
                if (point.PointId == "point_capital")
                {
                    Bus.ConfirmRegionAction(RegionActionType.Raid, "order_none");
                    return;
                }

                ShowOrderSuggestion(point.DefaultOrderId);
                return;
            }

            // With the key unchanged, this Refresh does not restart the dialogue. It rebinds the
            // buttons now that dialogueFinished is true.
            Refresh();
            PointRuntimeState runtimeState = state.GetPointRuntimeState(point.PointId);
            if (!string.IsNullOrEmpty(RewriteLawIdFor(point, runtimeState)))
            {
                // This trigger fires only when RewriteLawIdFor finds a rewritable law for the
                // point's current state.
                Bus.RequestZeustTrigger(ZeustTrigger.FirstLawCancelAvailable);
            }
        }

        /// <summary>
        /// Listeners are cleared first so repeated Refresh calls never stack handlers. At the
        /// capital, the promise button returns to the map and the raid button, in its own slot,
        /// confirms a raid with no order. At a non-capital point in RaidedState, only the raid
        /// button shows, moved into the promise slot, and clicking it opens the order suggestion.
        /// </summary>
        private void BindActionButtons(MapPointDefinition point, PointRuntimeState runtimeState)
        {
            promiseButton.onClick.RemoveAllListeners();
            raidButton.onClick.RemoveAllListeners();
            lawRewriteButton.onClick.RemoveAllListeners();
            acceptOrderButton.onClick.RemoveAllListeners();
            declineOrderButton.onClick.RemoveAllListeners();
            // Every Refresh closes the order panel, including one that runs while the panel is
            // open.
            orderPanel.SetActive(false);
            string rewriteLawId = RewriteLawIdFor(point, runtimeState);
            bool lawRewriteReady = !string.IsNullOrEmpty(rewriteLawId);
            // The rewrite button shows only when a law id exists and the dialogue has ended and is
            // no longer running.
            lawRewriteButton.gameObject.SetActive(lawRewriteReady && dialogueFinished && !dialogueRunning);
            if (lawRewriteReady && dialogueFinished && !dialogueRunning)
            {
                lawRewriteButton.interactable = true;
                lawRewriteButton.transform.SetAsLastSibling();
                Image rewriteImage = lawRewriteButton.GetComponent<Image>();
                if (rewriteImage != null)
                {
                    rewriteImage.raycastTarget = true;
                }
                if (lawRewriteButtonText != null)
                {
                    lawRewriteButtonText.text = "ПЕРЕПИСАТЬ УКАЗ";
                    lawRewriteButtonText.raycastTarget = false;
                }
                // The handler captures this call's rewriteLawId, so a click requests the law
                // computed at bind time.
                lawRewriteButton.onClick.AddListener(delegate { Bus.RequestLawRewrite(rewriteLawId); });
            }

            bool promiseMode = dialogueFinished && point.PointId == "point_capital";
            bool raidMode = dialogueFinished
                && point.PointId != "point_capital"
                && runtimeState == PointRuntimeState.RaidedState;
            promiseButton.gameObject.SetActive(promiseMode);
            raidButton.gameObject.SetActive(promiseMode || raidMode);

            if (promiseMode)
            {
                promiseButton.GetComponentInChildren<Text>().text = PromiseButtonText(point, runtimeState);
                promiseButton.interactable = true;
                promiseButton.onClick.AddListener(delegate { Bus.RequestMap(); });
            }
            if (promiseMode || raidMode)
            {
                if (raidButtonRect != null)
                {
                    // If both buttons show, raid keeps its own slot; if raid shows alone, it takes
                    // the promise slot.
                    raidButtonRect.anchoredPosition = promiseMode ? raidButtonPosition : promiseButtonPosition;
                }
                raidButton.GetComponentInChildren<Text>().text = RaidButtonText(point, runtimeState);
                raidButton.interactable = true;
            }

            if (promiseMode)
            {
                raidButton.onClick.AddListener(delegate { Bus.ConfirmRegionAction(RegionActionType.Raid, "order_none"); });
            }
            else if (raidMode)
            {
                raidButton.onClick.AddListener(delegate { ShowOrderSuggestion(point.DefaultOrderId); });
            }
        }

        private void UpdateDialogueView(MapPointDefinition point, PointRuntimeState runtimeState)
        {
            regionTitle.text = point.Title;
            if (!dialogueFinished || dialogueRunning)
            {
                promiseButton.gameObject.SetActive(false);
                raidButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// An empty string means no rewrite. A law id is returned only in Act2, for a point that is
        /// not in RaidedState, whose default order is neither empty nor "order_none" and has an
        /// active buff. For example, a point with order "order_x" whose buff is active in Act2
        /// returns "order_x", but the same point in RaidedState returns "".
        /// </summary>
        private string RewriteLawIdFor(MapPointDefinition point, PointRuntimeState runtimeState)
        {
            GameState state = StateProvider();
            if (state == null || point == null)
            {
                return "";
            }

            if (state.Phase != RunPhase.Act2)
            {
                return "";
            }

            if (runtimeState == PointRuntimeState.RaidedState)
            {
                return "";
            }

            string lawId = point.DefaultOrderId;
            if (string.IsNullOrEmpty(lawId) || lawId == "order_none")
            {
                return "";
            }

            return state.IsLawBuffActive(lawId) ? lawId : "";
        }

        /// <summary>
        /// Listeners are cleared first because the raid button can open this more than once. An
        /// unknown order id skips the panel and confirms a raid with no order. Otherwise the
        /// dialogue view and action buttons are hidden, and the panel is raised to the top of its
        /// parent. Accept confirms the raid with this order's id; decline confirms it with
        /// "order_none".
        /// </summary>
        private void ShowOrderSuggestion(string orderId)
        {
            acceptOrderButton.onClick.RemoveAllListeners();
            declineOrderButton.onClick.RemoveAllListeners();

            OrderDefinition order = ContentProvider().GetOrder(orderId);
            if (order == null)
            {
                Bus.ConfirmRegionAction(RegionActionType.Raid, "order_none");
                return;
            }

            if (dialogueView != null)
            {
                dialogueView.Hide();
            }

            orderPanel.SetActive(true);
            orderPanel.transform.SetAsLastSibling();
            Bus.RequestZeustTrigger(ZeustTrigger.FirstLawChoiceAvailable);
            promiseButton.gameObject.SetActive(false);
            raidButton.gameObject.SetActive(false);
            lawRewriteButton.gameObject.SetActive(false);
            ApplyOrderIcon(order);
            // The panel text is the title, a blank line, the speaker heading with the speech, a
            // blank line, then the effect line.
            orderText.text = order.Title + "\n\nЗмееуст:\n" + order.ZmeeustSpeech + "\n\nЭффект: " + order.BattleEffectText;
            acceptOrderButton.GetComponentInChildren<UnityEngine.UI.Text>().text = string.IsNullOrEmpty(order.AcceptButtonText)
                ? "ПРИНЯТЬ УКАЗ"
                : order.AcceptButtonText;
            declineOrderButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "БЕЗ УКАЗА";
            acceptOrderButton.onClick.AddListener(delegate { Bus.ConfirmRegionAction(RegionActionType.Raid, order.OrderId); });
            declineOrderButton.onClick.AddListener(delegate { Bus.ConfirmRegionAction(RegionActionType.Raid, "order_none"); });
        }

        /// <summary>
        /// When the law has an icon sprite, the image is shown in white and the placeholder text is
        /// hidden. Without one, the image is cleared and hidden, and the text shows the order's
        /// IconText or "§" when that is empty.
        /// </summary>
        private void ApplyOrderIcon(OrderDefinition order)
        {
            Sprite icon = order != null ? ZeustLawArtProvider.GetLawIcon(order.OrderId) : null;
            if (orderIconImage != null)
            {
                orderIconImage.sprite = icon;
                orderIconImage.color = icon != null ? Color.white : Color.clear;
                orderIconImage.gameObject.SetActive(icon != null);
            }
            if (orderIconText != null)
            {
                orderIconText.gameObject.SetActive(icon == null);
                orderIconText.text = order == null || string.IsNullOrEmpty(order.IconText) ? "§" : order.IconText;
            }
        }

        /// <summary>
        /// Searches the text's parent for an existing image first. A new image copies the text's
        /// anchors, pivot, size and position so it occupies the same spot. Without a source rect,
        /// it falls back to 96×64 at (0,168), the same as the placeholder text. It starts hidden
        /// and clear until ApplyOrderIcon assigns a sprite, and as the last sibling it draws over
        /// the text.
        /// </summary>
        private UnityEngine.UI.Image FindOrCreateOrderIconImage(Transform textTransform)
        {
            if (textTransform == null)
            {
                return null;
            }

            Transform parent = textTransform.parent != null ? textTransform.parent : textTransform;
            Transform existing = FindDeep(parent, "OrderIconImage");
            if (existing != null)
            {
                return existing.GetComponent<UnityEngine.UI.Image>();
            }

            GameObject go = new GameObject("OrderIconImage");
            go.transform.SetParent(parent, false);
            RectTransform src = textTransform.GetComponent<RectTransform>();
            RectTransform rect = go.AddComponent<RectTransform>();
            if (src != null)
            {
                rect.anchorMin = src.anchorMin;
                rect.anchorMax = src.anchorMax;
                rect.pivot = src.pivot;
                rect.sizeDelta = src.sizeDelta;
                rect.anchoredPosition = src.anchoredPosition;
            }
            else
            {
                rect.sizeDelta = new Vector2(96f, 64f);
                rect.anchoredPosition = new Vector2(0f, 168f);
            }

            UnityEngine.UI.Image image = go.AddComponent<UnityEngine.UI.Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.clear;
            image.gameObject.SetActive(false);
            go.transform.SetAsLastSibling();
            return image;
        }

        /// <summary>
        /// An existing placeholder is reused when found. A new one is a 96×64 bold, centred text at
        /// (0,168). If the first built-in font lookup returns null, the second one is used instead.
        /// </summary>
        private Text FindOrCreateOrderIconText(Transform parent)
        {
            Transform existing = FindDeep(parent, "OrderIconPlaceholderText");
            if (existing != null)
            {
                return existing.GetComponent<Text>();
            }

            GameObject go = new GameObject("OrderIconPlaceholderText");
            go.transform.SetParent(parent, false);
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(96f, 64f);
            rect.anchoredPosition = new Vector2(0f, 168f);
            Text text = go.AddComponent<Text>();
            text.text = "§";
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (text.font == null)
            {
                text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            text.fontSize = 36;
            text.fontStyle = FontStyle.Bold;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = new Color(0.95f, 0.86f, 0.7f, 1f);
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// The capital is checked first, so it always gets its own label whatever its state. Other
        /// points get a label for the fulfilled or broken promise state, or the point's
        /// PromiseLabel.
        /// </summary>
        private string PromiseButtonText(MapPointDefinition point, PointRuntimeState state)
        {
            if (point.PointId == "point_capital")
            {
                return "НАЗАД НА КАРТУ";
            }
            if (state == PointRuntimeState.PromiseFulfilledState)
            {
                return "ПОДНЯТЬ ВОССТАНИЕ";
            }
            if (state == PointRuntimeState.PromiseBrokenState)
            {
                return "ВЕРНУТЬ ОТРЯД";
            }
            return point.PromiseLabel;
        }

        /// <summary>
        /// Same precedence as PromiseButtonText: the capital first, then the fulfilled, broken and
        /// raided states. A non-capital point in RaidedState, for example, gets the RaidedState
        /// label, and any other state falls back to the point's RaidLabel.
        /// </summary>
        private string RaidButtonText(MapPointDefinition point, PointRuntimeState state)
        {
            if (point.PointId == "point_capital")
            {
                return "НАЧАТЬ ШТУРМ";
            }
            if (state == PointRuntimeState.PromiseFulfilledState)
            {
                return "НАПАСТЬ НА ГАРНИЗОН";
            }
            if (state == PointRuntimeState.PromiseBrokenState)
            {
                return "ОГРАБИТЬ ОБИЖЕННЫХ";
            }
            if (state == PointRuntimeState.RaidedState)
            {
                return "ЗАЧИСТИТЬ ЛОГОВО";
            }
            return point.RaidLabel;
        }
    }
}
