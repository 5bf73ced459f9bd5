/*
 * Sets up the main menu. Bind deactivates leftover text and ornament objects under the root, wires
 * the five buttons (four raise bus requests, quit calls Application.Quit), hides two bottom icons
 * and writes fixed labels. Refresh rewrites the labels and enables Continue only when a save
 * exists, so it must follow Bind, which assigns the buttons it reads.
 */
using KingdomOfPromisesV2.Core;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class MainMenuScreen : ScreenBase
    {
        private Button startButton;
        private Button continueButton;
        private Button chronicleButton;
        private Button settingsButton;
        private Button quitButton;

        protected override void Bind(Transform root)
        {
            // Cleanup runs before the buttons are looked up; the button names don't end in
            // TopOrnament, so the ornament sweep leaves them active.
            CleanupOldMainMenuDecor(root);

            startButton = Required<Button>(root, "StartButton");
            startButton.onClick.AddListener(() => Bus.RequestStartNewGame());

            continueButton = Required<Button>(root, "ContinueButton");
            continueButton.onClick.AddListener(() => Bus.RequestContinueGame());

            chronicleButton = Required<Button>(root, "ChronicleButton");
            chronicleButton.onClick.AddListener(() => Bus.RequestChronicle());

            settingsButton = Required<Button>(root, "SettingsButton");
            settingsButton.onClick.AddListener(() => Bus.RequestSettings());

            quitButton = Required<Button>(root, "QuitButton");
            quitButton.onClick.AddListener(QuitGame);

            HideIfExists(root, "BottomCodexIcon");
            HideIfExists(root, "BottomSettingsIcon");
            ApplyCleanButtonLabels();
        }

        public override void Refresh()
        {
            ApplyCleanButtonLabels();

            // Read on every refresh, so Continue follows the save state; with no save it stays
            // visible but cannot be clicked.
            bool hasSave = KopV2SaveSystem.HasSave();
            continueButton.interactable = hasSave;
            SetButtonText(continueButton, "ПРОДОЛЖИТЬ");

            // Chronicle is re-enabled on each refresh whatever its earlier state, and both labels
            // repeat what ApplyCleanButtonLabels just wrote.
            chronicleButton.interactable = true;
            SetButtonText(chronicleButton, "ХРОНИКА");
        }

        private void ApplyCleanButtonLabels()
        {
            SetButtonText(startButton, "НОВАЯ ИГРА");
            SetButtonText(continueButton, "ПРОДОЛЖИТЬ");
            SetButtonText(chronicleButton, "ХРОНИКА");
            SetButtonText(settingsButton, "НАСТРОЙКИ");
            SetButtonText(quitButton, "ВЫХОД");
        }

        private void QuitGame()
        {
            // Application.Quit is ignored when running inside the Unity Editor, so this button
            // does nothing there.
            Application.Quit();
        }

        private void CleanupOldMainMenuDecor(Transform root)
        {
            // Visible text cleanup. These checks are safe: if an object is missing, nothing happens.
            HideIfExists(root, "CrestText");
            HideIfExists(root, "TitleText");
            HideIfExists(root, "SubtitleText");
            HideIfExists(root, "FooterText");
            HideIfExists(root, "VersionText");
            HideIfExists(root, "CastlePlaceholderText");

            // Super-safe cleanup for Unity's old top decorative diamonds/crosses.
            HideAllTopOrnaments(root);

            // Older exact prefab names, kept as a second safety layer.
            HideIfExists(root, "OuterGoldBorderTopOrnament");
        }

        private void HideIfExists(Transform root, string objectName)
        {
            Transform found = FindDeep(root, objectName);
            if (found != null)
            {
                found.gameObject.SetActive(false);
            }
        }

        private void HideAllTopOrnaments(Transform root)
        {
            if (root == null)
            {
                return;
            }

            // Passing true includes inactive descendants, and the array also holds root itself.
            // Any transform whose name ends with the suffix is deactivated, e.g.
            // OuterGoldBorderTopOrnament, which the exact-name call in CleanupOldMainMenuDecor
            // also targets.
            Transform[] allTransforms = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < allTransforms.Length; i++)
            {
                Transform item = allTransforms[i];
                if (item != null && item.name.EndsWith("TopOrnament"))
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        private void SetButtonText(Button button, string value)
        {
            if (button == null)
            {
                return;
            }

            // Takes the first Text on the button or its inactive children; a button without one
            // keeps its existing look.
            Text text = button.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
