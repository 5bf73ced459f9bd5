/*
 * Prepares the intro screen: Bind deactivates leftover text and ornament objects under the root,
 * wires the continue button to the bus's intro-continue request and blanks its label, and Refresh
 * blanks the label again. Hidden objects stay in the hierarchy, because SetActive(false) only
 * stops them rendering and taking input.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class IntroScreen : ScreenBase
    {
        private Button continueButton;

        protected override void Bind(Transform root)
        {
            CleanupOldIntroDecor(root);

            continueButton = Required<Button>(root, "IntroContinueButton");
            continueButton.onClick.AddListener(() => Bus.RequestIntroContinue());
            SetButtonText(continueButton, "");
        }

        public override void Refresh()
        {
            // Refresh writes the same empty label, so the label is blank after each refresh and
            // not only after binding.
            SetButtonText(continueButton, "");
        }

        private void CleanupOldIntroDecor(Transform root)
        {
            HideIfExists(root, "IntroHeaderText");
            HideIfExists(root, "IntroText");
            HideIfExists(root, "IntroRunText");
            HideIfExists(root, "IntroBackgroundPlaceholderText");

            // Super-safe cleanup for Unity's old top decorative diamonds/crosses.
            HideAllTopOrnaments(root);

            // Older exact prefab names, kept as a second safety layer.
            HideIfExists(root, "IntroOuterBorderTopOrnament");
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

            // Passing true includes inactive descendants, and the array also holds root itself, so
            // root is deactivated too if its name ends with the suffix.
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

            // Searches the button and its inactive children and takes the first Text found; a
            // button with none keeps its look.
            Text text = button.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
