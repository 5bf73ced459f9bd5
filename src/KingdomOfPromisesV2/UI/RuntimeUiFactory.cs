/*
 * Builds the game's screen registry at runtime. It finds a "Screens" object in the scene
 * hierarchy, locates each named screen beneath it, wires each one to the shared event bus and to
 * the state and content providers, and keys it by a short id. A screen that is missing, or has no
 * ScreenBase component, is logged and left out, so callers must tolerate absent keys. Only the
 * ending screen is created when it is absent. ScreenBase holds the injected dependencies, and
 * Construct must run before Show because Construct triggers each subclass's Bind, which resolves
 * its child widgets through Required.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;

namespace KingdomOfPromisesV2.UI
{
    public static class RuntimeUiFactory
    {
        /// <summary>
        /// Returns an empty dictionary if no "Screens" object exists anywhere under sceneRoot;
        /// otherwise each screen is searched for under screensRoot only.
        /// </summary>
        public static Dictionary<string, ScreenBase> Build(Transform sceneRoot, KopV2EventBus bus, Func<GameState> stateProvider, Func<KopV2ContentDatabase> contentProvider)
        {
            var dict = new Dictionary<string, ScreenBase>();
            var screensRoot = FindDeep(sceneRoot, "Screens");
            if (screensRoot == null)
            {
                Debug.LogError("[KOP V2 UI] Не найден объект Screens. Пересобери сцену через Kingdom Of Promises/V2/Create M1 Core Scene.");
                return dict;
            }

            // Each id maps to an object named after it with a "_Screen" suffix, for example "map"
            // to "map_Screen".
            Add(dict, "main_menu", screensRoot, "main_menu_Screen", bus, stateProvider, contentProvider);
            Add(dict, "intro", screensRoot, "intro_Screen", bus, stateProvider, contentProvider);
            Add(dict, "map", screensRoot, "map_Screen", bus, stateProvider, contentProvider);
            Add(dict, "region_dialogue", screensRoot, "region_dialogue_Screen", bus, stateProvider, contentProvider);
            Add(dict, "law_rewrite", screensRoot, "law_rewrite_Screen", bus, stateProvider, contentProvider);
            Add(dict, "army", screensRoot, "army_Screen", bus, stateProvider, contentProvider);
            Add(dict, "battle", screensRoot, "battle_Screen", bus, stateProvider, contentProvider);
            Add(dict, "battle_result", screensRoot, "battle_result_Screen", bus, stateProvider, contentProvider);
            Add(dict, "defeat", screensRoot, "defeat_Screen", bus, stateProvider, contentProvider);
            Add(dict, "coronation", screensRoot, "coronation_Screen", bus, stateProvider, contentProvider);
            Add(dict, "chronicle", screensRoot, "chronicle_Screen", bus, stateProvider, contentProvider);
            Add(dict, "ending", screensRoot, "ending_Screen", bus, stateProvider, contentProvider);
            return dict;
        }

        private static void Add(Dictionary<string, ScreenBase> dict, string id, Transform root, string objectName, KopV2EventBus bus, Func<GameState> stateProvider, Func<KopV2ContentDatabase> contentProvider)
        {
            var child = FindDeep(root, objectName);
            // Only "ending" gets a fallback: a plain full-screen object is built so that this id
            // is still registered in scenes that lack it.
            if (child == null && id == "ending")
                child = CreateRuntimeEndingScreen(root);

            if (child == null)
            {
                Debug.LogError("[KOP V2 UI] Не найден экран " + objectName + ".");
                return;
            }
            var screen = child.GetComponent<ScreenBase>();
            if (screen == null)
            {
                Debug.LogError("[KOP V2 UI] На экране " + objectName + " нет ScreenBase-компонента.");
                return;
            }
            // Construct runs before the screen is stored, so every screen in the dictionary has
            // already bound its widgets.
            screen.Construct(bus, stateProvider, contentProvider);
            // Assigning through the indexer overwrites an existing entry instead of throwing if
            // the same id were added twice.
            dict[id] = screen;
        }

        private static Transform CreateRuntimeEndingScreen(Transform root)
        {
            var screen = new GameObject("ending_Screen");
            screen.transform.SetParent(root, false);
            var rt = screen.AddComponent<RectTransform>();
            // Anchors at 0 and 1 with zero offsets stretch the screen over its whole parent.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            var bg = screen.AddComponent<Image>();
            bg.color = new Color(0.04f, 0.03f, 0.02f, 1f);
            screen.AddComponent<EndingScreen>();
            // The screen starts inactive and stays hidden until Show is called.
            screen.SetActive(false);
            return screen.transform;
        }

        /// <summary>
        /// Depth-first pre-order search that checks root itself first; if several descendants share
        /// the name, the first one in child order wins.
        /// </summary>
        private static Transform FindDeep(Transform root, string name)
        {
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                var found = FindDeep(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public abstract class ScreenBase : MonoBehaviour
    {
        protected KopV2EventBus Bus;
        protected Func<GameState> StateProvider;
        protected Func<KopV2ContentDatabase> ContentProvider;

        public void Construct(KopV2EventBus bus, Func<GameState> stateProvider, Func<KopV2ContentDatabase> contentProvider)
        {
            Bus = bus;
            StateProvider = stateProvider;
            ContentProvider = contentProvider;
            // Bind runs last so subclasses can use Bus and the providers while binding.
            Bind(transform);
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
            // Refresh follows activation, so every Show redraws from the current state.
            Refresh();
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public virtual void Refresh() { }

        protected abstract void Bind(Transform root);

        /// <summary>
        /// Logs with the offending object as context and returns null when either the object or the
        /// component is missing, so callers must check for null.
        /// </summary>
        protected T Required<T>(Transform root, string name) where T : Component
        {
            var tr = FindDeep(root, name);
            if (tr == null)
            {
                Debug.LogError("[KOP V2 UI] Нет объекта '" + name + "' на экране '" + root.name + "'.", root.gameObject);
                return null;
            }
            var c = tr.GetComponent<T>();
            if (c == null)
                Debug.LogError("[KOP V2 UI] На объекте '" + name + "' нет компонента " + typeof(T).Name + ".", tr.gameObject);
            return c;
        }

        protected Transform FindDeep(Transform root, string name)
        {
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                var found = FindDeep(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
