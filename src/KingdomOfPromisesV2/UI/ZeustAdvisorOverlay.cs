using System.Collections.Generic;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class ZeustAdvisorOverlay : ScreenBase
    {
        private readonly Queue<PendingMessage> queue = new Queue<PendingMessage>();
        private GameObject panel;
        private Text portraitText;
        private Image portraitImage;
        private Text nameText;
        private Text speechText;
        private Text resultText;
        private Button okButton;
        private Image highlightFrame;
        private RectTransform highlightFrameRect;
        private PendingMessage active;
        private float portraitTimer;
        private bool tongueVisible;

        public event System.Action QueueFinished;

        public bool HasPendingMessages { get { return active != null || queue.Count > 0 || (panel != null && panel.activeSelf); } }

        protected override void Bind(Transform root)
        {
            panel = Required<RectTransform>(root, "ZeustAdvisorPanel").gameObject;
            portraitText = Required<Text>(root, "ZeustPortraitText");
            portraitImage = FindOrCreateZeustPortraitImage(portraitText.transform);
            nameText = Required<Text>(root, "ZeustNameText");
            speechText = Required<Text>(root, "ZeustSpeechText");
            resultText = Required<Text>(root, "ZeustResultText");
            okButton = Required<Button>(root, "ZeustOkButton");
            highlightFrame = Required<Image>(root, "ZeustHighlightFrame");
            highlightFrameRect = highlightFrame.GetComponent<RectTransform>();

            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(Dismiss);
            if (highlightFrame != null) highlightFrame.color = new Color(1f, 0.80f, 0.18f, 0.06f);
            Outline outline = highlightFrame != null ? highlightFrame.GetComponent<Outline>() : null;
            if (outline != null)
            {
                outline.effectColor = new Color(1f, 0.75f, 0.10f, 0.95f);
                outline.effectDistance = new Vector2(3f, -3f);
            }

            HideAdvisor();
        }

        private void Update()
        {
            if (active == null || panel == null || !panel.activeSelf) return;
            UpdatePortrait();
            UpdateHighlight();
            CloseIfHighlightedTargetClicked();
        }

        public void ShowTutorial(ZeustTutorialMessage message)
        {
            if (message == null) return;
            GameState state = StateProvider != null ? StateProvider() : null;
            if (state != null && message.ShowOnlyOnce && state.WasZeustMessageShown(message.MessageId)) return;
            if (state != null && message.ShowOnlyOnce) state.MarkZeustMessageShown(message.MessageId);
            Enqueue(new PendingMessage { MessageId = message.MessageId, Text = message.Text, Result = "", Emotion = message.Emotion, HighlightTargetId = message.HighlightTargetId, CanBeSkipped = message.CanBeSkipped });
        }

        public void ShowReport(ZeustReportData report)
        {
            if (report == null) return;
            ReportText text = BuildReport(report);
            Enqueue(new PendingMessage { MessageId = "report_" + report.ReportType, Text = text.Text, Result = text.Result, Emotion = report.Emotion, HighlightTargetId = report.HighlightTargetId, CanBeSkipped = true });
        }

        public void HideAdvisor()
        {
            active = null;
            queue.Clear();
            if (panel != null) panel.SetActive(false);
            if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
        }

        public void HideOnlyCurrent()
        {
            active = null;
            if (panel != null) panel.SetActive(false);
            if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
        }

        private void Enqueue(PendingMessage message)
        {
            if (panel != null && panel.activeSelf && active != null)
            {
                queue.Enqueue(message);
                return;
            }
            ShowNow(message);
        }

        private void ShowNow(PendingMessage message)
        {
            active = message;
            tongueVisible = false;
            portraitTimer = 0f;
            panel.SetActive(true);
            nameText.text = "Змееуст";
            speechText.text = message.Text;
            resultText.text = string.IsNullOrEmpty(message.Result) ? "" : message.Result;
            okButton.gameObject.SetActive(message.CanBeSkipped);
            SetPortrait(false);
            UpdateHighlight();
        }

        private void Dismiss()
        {
            if (queue.Count > 0)
            {
                ShowNow(queue.Dequeue());
                return;
            }

            HideOnlyCurrent();
            if (QueueFinished != null) QueueFinished();
        }

        private void UpdatePortrait()
        {
            portraitTimer -= Time.unscaledDeltaTime;
            if (portraitTimer > 0f) return;
            portraitTimer = Random.Range(0.4f, 0.7f);

            if (active.Emotion == ZeustEmotion.Warning || active.Emotion == ZeustEmotion.Normal)
            {
                SetPortrait(false);
                return;
            }

            float chance = active.Emotion == ZeustEmotion.Mocking ? 0.70f : 0.38f;
            tongueVisible = Random.value < chance;
            SetPortrait(tongueVisible);
        }

        private void SetPortrait(bool tongue)
        {
            Sprite sprite = ZeustLawArtProvider.GetZeustSprite(tongue);
            if (portraitImage != null)
            {
                portraitImage.sprite = sprite;
                portraitImage.color = sprite != null ? Color.white : Color.clear;
                portraitImage.gameObject.SetActive(sprite != null);
            }
            if (portraitText != null)
            {
                portraitText.gameObject.SetActive(sprite == null);
                portraitText.text = tongue ? "ЗМЕЕУСТ\nzeust_tongue\n:-P" : "ЗМЕЕУСТ\nzeust_normal\n>:)";
            }
        }

        private Image FindOrCreateZeustPortraitImage(Transform textTransform)
        {
            if (textTransform == null || textTransform.parent == null) return null;
            Transform existing = FindDeep(textTransform.parent, "ZeustPortraitImage");
            if (existing != null) return existing.GetComponent<Image>();

            GameObject go = new GameObject("ZeustPortraitImage");
            go.transform.SetParent(textTransform.parent, false);
            RectTransform source = textTransform.GetComponent<RectTransform>();
            RectTransform rect = go.AddComponent<RectTransform>();
            if (source != null)
            {
                rect.anchorMin = source.anchorMin;
                rect.anchorMax = source.anchorMax;
                rect.pivot = source.pivot;
                rect.sizeDelta = new Vector2(Mathf.Max(150f, source.sizeDelta.x), Mathf.Max(150f, source.sizeDelta.y));
                rect.anchoredPosition = source.anchoredPosition;
            }
            else rect.sizeDelta = new Vector2(155f, 155f);

            Image image = go.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.clear;
            image.gameObject.SetActive(false);
            go.transform.SetAsLastSibling();
            return image;
        }

        private void CloseIfHighlightedTargetClicked()
        {
            if (active == null || string.IsNullOrEmpty(active.HighlightTargetId)) return;
            Vector2 pointer;
            if (!TryGetPointerDown(out pointer)) return;
            Transform target = FindTarget(active.HighlightTargetId);
            if (target == null || !target.gameObject.activeInHierarchy) return;
            RectTransform rect = target.GetComponent<RectTransform>();
            if (rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, pointer)) Dismiss();
        }

        private bool TryGetPointerDown(out Vector2 pointerPosition)
        {
            pointerPosition = Vector2.zero;
#if ENABLE_INPUT_SYSTEM
            if (UnityEngine.InputSystem.Mouse.current != null && UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame)
            {
                pointerPosition = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
                return true;
            }
            if (UnityEngine.InputSystem.Touchscreen.current != null && UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press.wasPressedThisFrame)
            {
                pointerPosition = UnityEngine.InputSystem.Touchscreen.current.primaryTouch.position.ReadValue();
                return true;
            }
#endif
            return false;
        }

        private void UpdateHighlight()
        {
            if (highlightFrame == null || active == null || string.IsNullOrEmpty(active.HighlightTargetId))
            {
                if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
                return;
            }

            Transform target = FindTarget(active.HighlightTargetId);
            if (target == null || !target.gameObject.activeInHierarchy)
            {
                highlightFrame.gameObject.SetActive(false);
                return;
            }
            RectTransform rect = target.GetComponent<RectTransform>();
            if (rect == null)
            {
                highlightFrame.gameObject.SetActive(false);
                return;
            }

            highlightFrame.gameObject.SetActive(true);
            highlightFrameRect.position = rect.position;
            highlightFrameRect.sizeDelta = rect.rect.size + new Vector2(22f, 22f);
        }

        private Transform FindTarget(string targetId)
        {
            string[] candidates = TargetNames(targetId);
            Transform root = transform.root;
            for (int i = 0; i < candidates.Length; i++)
            {
                Transform found = FindDeep(root, candidates[i]);
                if (found != null && found.gameObject.activeInHierarchy) return found;
            }
            return null;
        }

        private string[] TargetNames(string targetId)
        {
            switch (targetId)
            {
                case "first_village_node": return new[] { "point_village_Button" };
                case "army_button": return new[] { "ArmyButton" };
                case "law_button": return new[] { "OrdersButton", "ZmeeustOrderPanel" };
                case "active_laws_panel": return new[] { "IntelText", "PointCardPanel" };
                case "rewrite_law_button": return new[] { "LawRewriteButton" };
                default: return new[] { targetId };
            }
        }

        private ReportText BuildReport(ZeustReportData report)
        {
            switch (report.ReportType)
            {
                case ZeustReportType.BattleVictory:
                    return new ReportText(
                        string.IsNullOrEmpty(report.CustomText) ? "Победа, сир.\nВойско получило опыт,\nа мёртвые враги уже не требуют налогов." : report.CustomText,
                        "Итог:\nПотери: " + LossText(report) + "\nОпыт армии: +" + report.XpGained);
                case ZeustReportType.BattleDefeat:
                    return new ReportText("Сир, это была почти победа.\nЕсли не считать того места,\nгде нас начали убивать.\n\nОстатки армии отступают.",
                        "Итог:\nПотери: " + LossText(report) + "\nАрмия отступила.");
                case ZeustReportType.PromiseTaken:
                    return new ReportText(
                        string.IsNullOrEmpty(report.CustomText) ? "Сир, люди поверили вашему слову.\nТеперь у нас есть войска\nи будущая проблема с обещаниями." : report.CustomText,
                        "Получено:\n" + RewardsText(report) + "\nОбещание:\n" + report.PromiseTitle);
                case ZeustReportType.UprisingStarted:
                    return new ReportText(
                        string.IsNullOrEmpty(report.CustomText) ? "Сир, народ услышал ваш зов.\nЧасть пришла с оружием.\nЧасть просто посмотреть,\nкого сегодня будут свергать." : report.CustomText,
                        "К восстанию присоединились:\n" + RewardsText(report));
                case ZeustReportType.RegionRaided:
                    return new ReportText(
                        string.IsNullOrEmpty(report.CustomText) ? "Сир, мы забрали всё полезное.\nМестные, конечно, недовольны,\nно зато армия стала сильнее." : report.CustomText,
                        "Получено:\nОпыт армии: +" + report.XpGained);
                case ZeustReportType.LawAccepted:
                    return new ReportText("Сир, указ подписан.\nПисарь записал.\nПечать поставлена.\nНарод пока не понял,\nно скоро почувствует.", "Активен закон:\n" + report.LawTitle + "\n\nЭффект:\n" + report.LawBuffText);
                case ZeustReportType.LawCanceled:
                    return new ReportText("Сир, указ переписан.\nПисари будут спорить.\nСтража будет злиться.\nА враги станут слабее.\n\nПрекрасная бюрократия.",
                        "Отменён закон:\n" + report.LawTitle + "\n\nСнят баф режима:\n" + report.CancelResultText);
                case ZeustReportType.ArmyUpgraded:
                    return new ReportText("Сир, войска обучены.\nРаньше они просто махали оружием.\nТеперь они делают это с убеждением.",
                        "Улучшение армии применено:\n" + report.UpgradeName + "\n" + report.UpgradeEffectText);
                default:
                    return new ReportText(report.CustomText, report.ResultText);
            }
        }

        private string RewardsText(ZeustReportData report)
        {
            if (report.UnitsJoined == null || report.UnitsJoined.Count == 0) return "Новые воины: нет";
            List<string> parts = new List<string>();
            foreach (UnitReward reward in report.UnitsJoined) parts.Add("+" + reward.Count + " " + reward.DisplayName);
            return string.Join("\n", parts.ToArray());
        }

        private string LossText(ZeustReportData report)
        {
            if (report.UnitsLost == null || report.UnitsLost.Count == 0) return "нет";
            List<string> parts = new List<string>();
            foreach (UnitLoss loss in report.UnitsLost) parts.Add(loss.Count + " " + loss.DisplayName);
            return string.Join(", ", parts.ToArray());
        }

        private class PendingMessage
        {
            public string MessageId;
            public string Text;
            public string Result;
            public ZeustEmotion Emotion;
            public string HighlightTargetId;
            public bool CanBeSkipped;
        }

        private struct ReportText
        {
            public readonly string Text;
            public readonly string Result;
            public ReportText(string text, string result) { Text = text; Result = result; }
        }
    }
}
