/*
 * Runs a seal-placement puzzle for the selected law: three slot buttons each expect one required
 * seal, and up to five seal buttons offer the law's required seals followed by its decoys. Bind
 * finds the widgets, records each seal's start position and attaches a LawSealDragSource. Refresh
 * loads the law from game state and content and resets the puzzle. A seal reaches a slot by
 * select-then-click or by dragging, where the drag source reports the drop through
 * HandleSealDropped; both paths end in TryPlaceSeal. Filling all three slots shows the success
 * panel, whose continue button reports the law to the bus.
 */
using System.Collections.Generic;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace KingdomOfPromisesV2.UI
{
    public class LawRewriteScreen : ScreenBase
    {
        private readonly Button[] slotButtons = new Button[3];
        private readonly Text[] slotTexts = new Text[3];
        private readonly Button[] sealButtons = new Button[5];
        private readonly Text[] sealTexts = new Text[5];
        private readonly RectTransform[] sealRects = new RectTransform[5];
        /// <summary>
        /// Anchored positions are captured once in Bind, and every reset and failed drop snaps a
        /// seal back here, so layout moves made after Bind are not picked up.
        /// </summary>
        private readonly Vector2[] sealStartPositions = new Vector2[5];
        /// <summary>
        /// Holds the seal behind each seal-button index, required seals first and then decoys, and
        /// ResetPuzzle rebuilds it. Its Count, not the array size 5, decides which seal buttons
        /// show.
        /// </summary>
        private readonly List<SealId> sealIds = new List<SealId>();
        private readonly bool[] filledSlots = new bool[3];
        private Text iconText;
        private Image iconImage;
        private Text titleText;
        private Text effectText;
        private Text hintText;
        private Text successText;
        private Button closeButton;
        private Button successContinueButton;
        private GameObject successPanel;
        private OrderDefinition law;
        /// <summary>
        /// -1 means nothing is picked for click placement. It is cleared after a correct placement
        /// and on reset, but kept after a wrong one, so another slot can be tried without
        /// reselecting.
        /// </summary>
        private int selectedSealIndex = -1;
        /// <summary>
        /// True once all three slots are filled; it blocks selecting, dragging and dropping seals
        /// until ResetPuzzle.
        /// </summary>
        private bool completed;

        protected override void Bind(Transform root)
        {
            iconText = Required<Text>(root, "LawRewriteIconText");
            // The icon image lives beside the icon text under the text's parent so it can cover
            // the same spot; without the text, root is passed and its parent is used instead.
            iconImage = FindOrCreateLawRewriteIconImage(iconText != null ? iconText.transform : root);
            titleText = Required<Text>(root, "LawRewriteTitleText");
            effectText = Required<Text>(root, "LawRewriteEffectText");
            hintText = Required<Text>(root, "LawRewriteHintText");
            closeButton = Required<Button>(root, "LawRewriteExitButton");
            successPanel = Required<RectTransform>(root, "LawRewriteSuccessPanel").gameObject;
            successText = Required<Text>(root, "LawRewriteSuccessText");
            successContinueButton = Required<Button>(root, "LawRewriteSuccessContinueButton");

            HideIfExists(root, "LawRewriteBackdropText");

            for (int index = 0; index < 3; index++)
            {
                // A fresh copy per iteration is needed for the closure: a for-loop variable is
                // shared, so capturing index directly would hand every listener 3.
                int slot = index;
                slotButtons[index] = Required<Button>(root, "LawSealSlotButton_" + index);
                slotTexts[index] = Required<Text>(root, "LawSealSlotText_" + index);
                // Makes the button's Image the raycast target and its first child Text not one;
                // the named slot label is also excluded below, in case it is a different Text.
                EnableButtonRaycast(slotButtons[index]);
                if (slotTexts[index] != null)
                {
                    slotTexts[index].raycastTarget = false;
                }

                slotButtons[index].onClick.AddListener(delegate { TryPlaceSelectedSeal(slot); });
            }

            for (int index = 0; index < 5; index++)
            {
                int seal = index;
                sealButtons[index] = Required<Button>(root, "LawSealButton_" + index);
                sealTexts[index] = Required<Text>(root, "LawSealText_" + index);
                EnableButtonRaycast(sealButtons[index]);
                if (sealTexts[index] != null)
                {
                    sealTexts[index].raycastTarget = false;
                }

                sealRects[index] = sealButtons[index].GetComponent<RectTransform>();
                sealStartPositions[index] = sealRects[index].anchoredPosition;
                sealButtons[index].onClick.AddListener(delegate { SelectSeal(seal); });

                // On a repeated Bind the existing drag source is reused rather than stacking a
                // second one; Setup then points it at this screen and seal index.
                LawSealDragSource dragSource = sealButtons[index].gameObject.GetComponent<LawSealDragSource>();
                if (dragSource == null)
                {
                    dragSource = sealButtons[index].gameObject.AddComponent<LawSealDragSource>();
                }

                dragSource.Setup(this, seal);
            }

            closeButton.onClick.AddListener(() => Bus.RequestMap());
            successContinueButton.onClick.AddListener(delegate
            {
                // law stays null until Refresh finds one, and only CompletePuzzle shows this
                // panel, so a law is normally present here.
                if (law != null)
                {
                    Bus.CompleteLawRewrite(law.OrderId);
                }
            });
        }

        /// <summary>
        /// Shows the sprite or the text glyph, never both. With a sprite the image is active and
        /// white and the text is hidden; otherwise the text shows the law's IconText, falling back
        /// to the section sign when there is no law or the text is empty.
        /// </summary>
        private void ApplyLawIcon()
        {
            Sprite icon = law != null ? ZeustLawArtProvider.GetLawIcon(law.OrderId) : null;

            if (iconImage != null)
            {
                iconImage.sprite = icon;
                iconImage.color = icon != null ? Color.white : Color.clear;
                iconImage.gameObject.SetActive(icon != null);
            }

            if (iconText != null)
            {
                iconText.gameObject.SetActive(icon == null);
                iconText.text = law == null ? "§" : law.IconText;
                if (string.IsNullOrEmpty(iconText.text))
                {
                    iconText.text = "§";
                }
            }
        }

        /// <summary>
        /// Returns the first LawRewriteIconImage under the container, or builds one that copies the
        /// text's anchors, pivot, size and position. A new image starts inactive and transparent
        /// and is placed last among siblings so it draws over the text. A found object without an
        /// Image yields null.
        /// </summary>
        private Image FindOrCreateLawRewriteIconImage(Transform textTransform)
        {
            if (textTransform == null)
            {
                return null;
            }

            Transform container = textTransform.parent != null ? textTransform.parent : textTransform;
            Transform existing = FindDeep(container, "LawRewriteIconImage");
            if (existing != null)
            {
                return existing.GetComponent<Image>();
            }

            GameObject imageObject = new GameObject("LawRewriteIconImage");
            imageObject.transform.SetParent(container, false);

            RectTransform textRect = textTransform.GetComponent<RectTransform>();
            RectTransform imageRect = imageObject.AddComponent<RectTransform>();
            if (textRect != null)
            {
                imageRect.anchorMin = textRect.anchorMin;
                imageRect.anchorMax = textRect.anchorMax;
                imageRect.pivot = textRect.pivot;
                imageRect.sizeDelta = textRect.sizeDelta;
                imageRect.anchoredPosition = textRect.anchoredPosition;
            }
            else
            {
                imageRect.sizeDelta = new Vector2(96f, 96f);
                imageRect.anchoredPosition = Vector2.zero;
            }

            Image image = imageObject.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.clear;
            imageObject.SetActive(false);
            imageObject.transform.SetAsLastSibling();
            return image;
        }

        private void EnableButtonRaycast(Button button)
        {
            if (button == null)
            {
                return;
            }

            Image image = button.GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = true;
            }

            Text text = button.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.raycastTarget = false;
            }
        }

        private void HideIfExists(Transform root, string name)
        {
            Transform found = FindDeep(root, name);
            if (found != null)
            {
                found.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Needs Bind first, because it writes to the title and hint texts without null checks.
        /// </summary>
        public override void Refresh()
        {
            GameState state = StateProvider();
            KopV2ContentDatabase content = ContentProvider();
            law = content.GetOrder(state.SelectedLawId);

            // A missing law and the order_none id are treated alike: only the title and hint
            // change, and the slots, seals and success panel keep their previous state.
            if (law == null || law.OrderId == "order_none")
            {
                titleText.text = "Нет активного указа";
                hintText.text = "Указ не выбран.";
                return;
            }

            ResetPuzzle();
        }

        /// <summary>
        /// Expects at least three RequiredSeals, since the slot labels read indexes 0 to 2. For
        /// example, three required plus two decoys fill all five buttons, while three plus one
        /// leaves button 4 hidden with an empty label.
        /// </summary>
        private void ResetPuzzle()
        {
            selectedSealIndex = -1;
            completed = false;
            successPanel.SetActive(false);
            ApplyLawIcon();

            titleText.text = law.Title;
            effectText.text = "Активный баф режима: " + law.BattleEffectText + "\nЗадача: поставь 3 правильные печати.";
            hintText.text = "Перетащи печати на подходящие тени. Без таймера.";

            sealIds.Clear();
            for (int i = 0; i < law.RequiredSeals.Count; i++) sealIds.Add(law.RequiredSeals[i]);
            for (int i = 0; i < law.DecoySeals.Count; i++) sealIds.Add(law.DecoySeals[i]);

            for (int slot = 0; slot < 3; slot++)
            {
                filledSlots[slot] = false;
                slotButtons[slot].interactable = true;
                slotTexts[slot].text = "ТЕНЬ\n" + SealName(law.RequiredSeals[slot]);
            }

            for (int i = 0; i < 5; i++)
            {
                sealButtons[i].gameObject.SetActive(i < sealIds.Count);
                sealButtons[i].interactable = true;
                sealRects[i].anchoredPosition = sealStartPositions[i];
                sealTexts[i].text = i < sealIds.Count ? SealName(sealIds[i]) : "";
            }
        }

        private void SelectSeal(int index)
        {
            if (completed || index < 0 || index >= sealIds.Count || !sealButtons[index].gameObject.activeSelf)
            {
                return;
            }

            selectedSealIndex = index;
            hintText.text = "Выбрана печать: " + SealName(sealIds[index]) + ". Нажми на подходящую тень.";
        }

        private void TryPlaceSelectedSeal(int slot)
        {
            if (selectedSealIndex < 0)
            {
                hintText.text = "Сначала возьми печать снизу.";
                return;
            }

            TryPlaceSeal(selectedSealIndex, slot);
        }

        /// <summary>
        /// Called by LawSealDragSource at drag end with the pointer's screen position. Slots are
        /// tested in index order, and the first one containing the point gets the attempt. The seal
        /// snaps back in every case, which is moot after a correct placement because its button is
        /// hidden.
        /// </summary>
        public void HandleSealDropped(int sealIndex, Vector2 screenPosition)
        {
            if (completed || sealIndex < 0 || sealIndex >= sealIds.Count)
            {
                return;
            }

            for (int slot = 0; slot < slotButtons.Length; slot++)
            {
                RectTransform slotRect = slotButtons[slot].GetComponent<RectTransform>();
                if (RectTransformUtility.RectangleContainsScreenPoint(slotRect, screenPosition))
                {
                    TryPlaceSeal(sealIndex, slot);
                    ResetSealPosition(sealIndex);
                    return;
                }
            }

            ResetSealPosition(sealIndex);
            hintText.text = "Печать вернулась вниз.";
        }

        /// <summary>
        /// Slot range errors share the occupied message. Example: with required seals Boot, Fly and
        /// Hand, dropping Fly (sealIds index 1) on slot 0 compares Fly with Boot and is rejected.
        /// On slot 1 it matches, so slot 1 is locked and seal button 1 is hidden.
        /// </summary>
        private void TryPlaceSeal(int sealIndex, int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= 3 || filledSlots[slotIndex])
            {
                hintText.text = "Это место уже занято.";
                return;
            }

            SealId placed = sealIds[sealIndex];
            SealId required = law.RequiredSeals[slotIndex];

            if (placed != required)
            {
                hintText.text = "Не та печать. Писарь бы заметил.";
                ResetSealPosition(sealIndex);
                return;
            }

            filledSlots[slotIndex] = true;
            slotButtons[slotIndex].interactable = false;
            slotTexts[slotIndex].text = "ПЕЧАТЬ\n" + SealName(placed);
            sealButtons[sealIndex].gameObject.SetActive(false);
            selectedSealIndex = -1;
            hintText.text = "Печать встала на место.";

            if (filledSlots[0] && filledSlots[1] && filledSlots[2])
            {
                CompletePuzzle();
            }
        }

        private void CompletePuzzle()
        {
            // completed stops further seal handling; the bus is told only when the success
            // continue button is pressed.
            completed = true;
            successPanel.SetActive(true);
            successPanel.transform.SetAsLastSibling();
            successText.text = "Указ переписан.\nПечати Змееуста больше не имеют силы.\n\nБаф режима снят:\n" + law.CancelResultText;
        }

        private void ResetSealPosition(int index)
        {
            if (index >= 0 && index < sealRects.Length && sealRects[index] != null)
            {
                sealRects[index].anchoredPosition = sealStartPositions[index];
            }
        }

        public bool CanDragSeal(int index)
        {
            // Checks the button array and its visibility rather than sealIds, so placed seals and
            // a finished puzzle refuse drags.
            return !completed && index >= 0 && index < sealButtons.Length && sealButtons[index].gameObject.activeSelf;
        }

        private string SealName(SealId seal)
        {
            switch (seal)
            {
                case SealId.Pitchfork: return "вилы";
                case SealId.Manure: return "навоз";
                case SealId.Fly: return "муха";
                case SealId.Boot: return "сапог";
                case SealId.Shield: return "щит";
                case SealId.BareFoot: return "босая нога";
                case SealId.Butt: return "зад";
                case SealId.Cross: return "крест";
                case SealId.Hand: return "рука";
                case SealId.Bag: return "мешок";
                case SealId.Arrow: return "стрела";
                case SealId.SoldierAttention: return "солдат";
                default: return seal.ToString();
            }
        }
    }

    /// <summary>
    /// Attached to each seal button by Bind. It moves the button with the pointer and hands the
    /// drop to the screen, which decides placement and snaps the seal back.
    /// </summary>
    public class LawSealDragSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private LawRewriteScreen screen;
        private int sealIndex;
        private RectTransform rect;
        private Vector2 start;

        public void Setup(LawRewriteScreen owner, int index)
        {
            screen = owner;
            sealIndex = index;
            rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                // start is only used to restore the seal when the screen or rect is missing at
                // drag end; normal resets use the screen's own recorded positions.
                start = rect.anchoredPosition;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (screen == null || !screen.CanDragSeal(sealIndex) || rect == null)
            {
                return;
            }

            start = rect.anchoredPosition;
            // Moved last among its siblings so the dragged seal draws above the other seals.
            transform.SetAsLastSibling();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (screen == null || !screen.CanDragSeal(sealIndex) || rect == null)
            {
                return;
            }

            // The pointer's screen position is written straight to the world position with no grab
            // offset, so the seal's pivot follows the pointer.
            rect.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (screen == null || rect == null)
            {
                if (rect != null)
                {
                    rect.anchoredPosition = start;
                }
                return;
            }

            screen.HandleSealDropped(sealIndex, eventData.position);
        }
    }
}
