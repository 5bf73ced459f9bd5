// The host's part of the Unity stand-in: the one open scene, the lifetime messages (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, deferred Destroy, the frame
// loop that steps the scene, input by object name, and a text screen that stands in for the
// renderer. The screen is a 1280x720 screen-space overlay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Engine
    {
        public const float ScreenWidth = 1280f;
        public const float ScreenHeight = 720f;
        public const float FrameTime = 1f / 60f;

        internal static readonly List<Transform> Roots = new List<Transform>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Action> pendingInput = new List<Action>();
        private static readonly List<Action> pendingEvents = new List<Action>();
        private static readonly List<string> sounds = new List<string>();
        private static readonly List<string> errors = new List<string>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static int FrameCount { get; private set; }

        /// <summary>
        /// Set by Application.Quit.
        /// </summary>
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// Errors and exceptions logged since the last Reset.
        /// </summary>
        public static IReadOnlyList<string> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Closes the scene at once and reads PlayerPrefs again; time keeps running.
        /// </summary>
        public static void Reset()
        {
            foreach (Transform root in Roots.ToArray()) DestroyNow(root.gameObject);
            Roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            pendingInput.Clear();
            pendingEvents.Clear();
            sounds.Clear();
            errors.Clear();
            QuitRequested = false;
            PlayerPrefs.Reload();
        }

        /// <summary>
        /// One frame: Start, the devices' presses, due Invokes, Update, the UI events the presses
        /// cause (the event system's turn), coroutines waiting on a frame, LateUpdate, then the
        /// destructions asked for during the frame.
        /// </summary>
        public static void Step()
        {
            FrameCount++;
            // Time.unscaledDeltaTime is always FrameTime here; Unity measures it from the real
            // time elapsed between frames.
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!Live(behaviour) || behaviour.started) continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            Action[] input = pendingInput.ToArray();
            pendingInput.Clear();
            foreach (Action action in input) action();

            foreach (var call in invokes.Where(i => i.due <= Time.unscaledTime).OrderBy(i => i.due).ToList())
            {
                invokes.Remove(call);
                if (!call.owner.destroyed) Send(call.owner, call.method);
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Live(behaviour) && behaviour.started) Send(behaviour, "Update");
            }

            Action[] events = pendingEvents.ToArray();
            pendingEvents.Clear();
            foreach (Action action in events) action();

            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (!routine.done && routine.resumeFrame <= FrameCount) Advance(routine);
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Live(behaviour) && behaviour.started) Send(behaviour, "LateUpdate");
            }

            Object[] doomed = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object obj in doomed) DestroyNow(obj);
        }

        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>
        /// Presses the mouse over the named object and clicks it, then runs the frame.
        /// </summary>
        public static bool Click(string name)
        {
            return Input(name, PressMouse, target =>
            {
                // The target is chosen by name, not by a raycast, so it gets the events even when
                // another object covers it, and press, release and click all land in one frame;
                // Unity's input module sends OnPointerDown on the press and OnPointerUp and
                // OnPointerClick on a later release.
                var data = new PointerEventData(Center(target));
                if (!Raycastable(target)) return;
                Execute<IPointerDownHandler>(target, handler => handler.OnPointerDown(data));
                Execute<IPointerUpHandler>(target, handler => handler.OnPointerUp(data));
                Execute<IPointerClickHandler>(target, handler => handler.OnPointerClick(data));
            });
        }

        /// <summary>
        /// Presses the mouse over one object, drags it onto the centre of another and releases.
        /// </summary>
        public static bool Drag(string name, string ontoName)
        {
            GameObject onto = Find(ontoName);
            if (onto == null) return NotFound(ontoName);
            return Input(name, PressMouse, target =>
            {
                var start = new PointerEventData(Center(target));
                var end = new PointerEventData(Center(onto));
                Mouse.current.position.value = end.position;
                if (!Raycastable(target)) return;
                // The whole drag happens within one frame, no OnDrop reaches the object dropped
                // onto, and OnEndDrag comes before OnPointerUp; Unity spreads a drag over frames,
                // sends OnDrop to what is under the pointer at release, and sends OnPointerUp
                // before OnEndDrag.
                Execute<IPointerDownHandler>(target, handler => handler.OnPointerDown(start));
                Execute<IBeginDragHandler>(target, handler => handler.OnBeginDrag(start));
                Execute<IDragHandler>(target, handler => handler.OnDrag(end));
                Execute<IEndDragHandler>(target, handler => handler.OnEndDrag(end));
                Execute<IPointerUpHandler>(target, handler => handler.OnPointerUp(end));
            });
        }

        public static bool PointerEnter(string name)
        {
            // OnPointerEnter reaches only the nearest object with a handler; Unity sends it to
            // each entered object up the hierarchy that handles it.
            return Input(name, target => { }, target => Execute<IPointerEnterHandler>(target, handler => handler.OnPointerEnter(new PointerEventData(Center(target)))));
        }

        public static bool PointerExit(string name)
        {
            // As with enter, only the nearest handler hears OnPointerExit, where Unity notifies
            // each object the pointer leaves up the hierarchy.
            return Input(name, target => { }, target => Execute<IPointerExitHandler>(target, handler => handler.OnPointerExit(new PointerEventData(Center(target)))));
        }

        /// <summary>
        /// Presses a key (space, enter, numpadEnter, up, down, w, s), then runs the frame.
        /// </summary>
        public static bool Key(string key)
        {
            Keyboard keyboard = Keyboard.current;
            KeyControl control;
            switch (key.ToLowerInvariant())
            {
                case "space": control = keyboard.spaceKey; break;
                case "enter": case "return": control = keyboard.enterKey; break;
                case "numpadenter": control = keyboard.numpadEnterKey; break;
                case "up": case "uparrow": control = keyboard.upArrowKey; break;
                case "down": case "downarrow": control = keyboard.downArrowKey; break;
                case "w": control = keyboard.wKey; break;
                case "s": control = keyboard.sKey; break;
                default: return NotFound("key " + key);
            }

            pendingInput.Add(() => control.pressedFrame = FrameCount);
            Step();
            return true;
        }

        /// <summary>
        /// The first active object with this name, depth first in sibling order.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (Transform root in Roots.ToArray())
            {
                Transform found = FindIn(root, name);
                if (found != null) return found.gameObject;
            }

            return null;
        }

        /// <summary>
        /// What is on screen: visible texts, buttons with their captions ("(off)" when they cannot
        /// be used, "◀" on the selected one), and the sounds played since the last screen.
        /// </summary>
        public static string Screen()
        {
            var output = new StringBuilder();
            output.AppendLine("== screen · frame " + FrameCount + " · " + Time.unscaledTime.ToString("0.00") + " s ==");
            foreach (Transform root in Roots.ToArray()) Draw(root, output);
            if (sounds.Count > 0)
            {
                output.AppendLine("♪ " + string.Join(", ", sounds.GroupBy(s => s).Select(g => g.Key + " ×" + g.Count())));
                sounds.Clear();
            }

            return output.ToString();
        }

        internal static void Log(string level, object message)
        {
            string text = message != null ? message.ToString() : "Null";
            if (level == "Error") errors.Add(text);
            Console.Error.WriteLine("[" + level + "] " + text);
        }

        internal static void Played(AudioSource source, AudioClip clip, float volume)
        {
            sounds.Add(clip.name);
        }

        internal static void AddRoot(Transform root)
        {
            Roots.Add(root);
        }

        internal static void ComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour behaviour)) return;
            behaviours.Add(behaviour);
            if (behaviour.gameObject.activeInHierarchy) Wake(behaviour);
        }

        internal static void EnabledChanged(Behaviour component)
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken && behaviour.gameObject.activeInHierarchy)
            {
                Send(behaviour, behaviour.enabled ? "OnEnable" : "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject gameObject, bool wasActive)
        {
            bool isActive = gameObject.activeInHierarchy;
            if (isActive == wasActive) return;
            if (isActive) Activate(gameObject.transform);
            else Deactivate(gameObject.transform);
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static IEnumerable<T> FindActive<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Transform root in Roots.ToArray()) CollectActive(root, found);
            return found;
        }

        /// <summary>
        /// Components of T on the object that can hear events: enabled, on an active object.
        /// </summary>
        internal static List<T> Handlers<T>(GameObject gameObject)
        {
            var handlers = new List<T>();
            if (!gameObject.activeInHierarchy) return handlers;
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is T handler && !component.destroyed && (!(component is Behaviour behaviour) || behaviour.enabled)) handlers.Add(handler);
            }

            return handlers;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Log("Error", "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            // Due times count in unscaled time; Unity's Invoke counts scaled time, so a timeScale
            // of zero would hold it back there.
            invokes.Add((owner, method, Time.unscaledTime + time));
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && i.method == method);
        }

        /// <summary>
        /// Clones the whole object under the parent, keeping local values. Public and serialized
        /// fields are copied, and references inside the cloned hierarchy point at the clones.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original.CloneShallow();
                copy.destroyed = false;
                return (T)copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, parent, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Value is Component copy && !(copy is Transform)) CopyFields(pair.Key, copy, map);
            }

            if (clone.activeInHierarchy) Activate(clone.transform);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            if (source.transform is RectTransform sourceRect)
            {
                var rect = (RectTransform)clone.AddComponent(typeof(RectTransform));
                rect.anchorMin = sourceRect.anchorMin;
                rect.anchorMax = sourceRect.anchorMax;
                rect.anchoredPosition = sourceRect.anchoredPosition;
                rect.sizeDelta = sourceRect.sizeDelta;
                rect.pivot = sourceRect.pivot;
            }

            // Only scale and rotation are copied for the transform, plus the rect values for a
            // RectTransform; a plain Transform's localPosition is not carried over, while Unity's
            // clone keeps it.
            clone.transform.localScale = source.transform.localScale;
            clone.transform.localRotation = source.transform.localRotation;
            clone.active = source.activeSelf;
            clone.transform.SetParent(parent, false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components.Skip(1).ToList())
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                if (copy is MonoBehaviour behaviour) behaviours.Add(behaviour);
                map[component] = copy;
            }

            foreach (Transform child in source.transform.children.ToList()) CloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        private static void CopyFields(Object source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                    // UnityEvent fields stay as the fresh instance has them, so listeners set on
                    // the original are not cloned; Unity copies serialized UnityEvents along with
                    // the other fields.
                    if (field.IsInitOnly || !(engineType || serialized) || typeof(UnityEngine.Events.UnityEvent).IsAssignableFrom(field.FieldType)) continue;
                    if (engineType && (field.Name == "awoken" || field.Name == "started")) continue;
                    object value = field.GetValue(source);
                    field.SetValue(copy, value is Object reference && map.TryGetValue(reference, out Object mapped) ? mapped : value);
                }
            }
        }

        private static bool Live(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy) Send(behaviour, "OnEnable");
        }

        private static void Activate(Transform node)
        {
            foreach (Component component in node.gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.destroyed && node.gameObject.activeInHierarchy) Wake(behaviour);
            }

            foreach (Transform child in node.children.ToArray())
            {
                if (child.gameObject.activeSelf && child.gameObject.activeInHierarchy) Activate(child);
            }
        }

        /// <summary>
        /// OnDisable for enabled behaviours, and their coroutines stop.
        /// </summary>
        private static void Deactivate(Transform node)
        {
            foreach (Component component in node.gameObject.components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour.destroyed) continue;
                foreach (Coroutine routine in coroutines.Where(c => c.owner == behaviour).ToList()) StopCoroutine(routine);
                if (behaviour.awoken && behaviour.enabled) Send(behaviour, "OnDisable");
            }

            foreach (Transform child in node.children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject gameObject)
            {
                if (gameObject.activeInHierarchy) Deactivate(gameObject.transform);
                gameObject.transform.Siblings.Remove(gameObject.transform);
                Release(gameObject.transform);
                return;
            }

            if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    foreach (Coroutine routine in coroutines.Where(c => c.owner == behaviour).ToList()) StopCoroutine(routine);
                    if (behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy) Send(behaviour, "OnDisable");
                    if (behaviour.awoken) Send(behaviour, "OnDestroy");
                    Forget(behaviour);
                }

                component.gameObject.components.Remove(component);
            }

            obj.destroyed = true;
        }

        private static void Release(Transform node)
        {
            foreach (Transform child in node.children.ToArray()) Release(child);
            foreach (Component component in node.gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.awoken) Send(behaviour, "OnDestroy");
                    Forget(behaviour);
                }

                component.destroyed = true;
            }

            node.gameObject.destroyed = true;
        }

        private static void Forget(MonoBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
            invokes.RemoveAll(i => i.owner == behaviour);
            coroutines.RemoveAll(c => c.owner == behaviour);
        }

        /// <summary>
        /// Runs the routine to its next frame wait; a nested enumerator starts at once and its
        /// parent goes on, in the same frame, when it ends.
        /// </summary>
        private static void Advance(Coroutine routine)
        {
            while (!routine.done)
            {
                IEnumerator top = routine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Log("Error", exception);
                    StopCoroutine(routine);
                    return;
                }

                if (routine.done) return;
                if (!moved)
                {
                    routine.stack.Pop();
                    if (routine.stack.Count == 0) StopCoroutine(routine);
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    routine.stack.Push(nested);
                    continue;
                }

                // Any yielded value that is not an IEnumerator, whatever it is, resumes on the
                // next frame; Unity gives yield instructions such as WaitForSeconds their own
                // timing.
                routine.resumeFrame = FrameCount + 1;
                return;
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = Message(behaviour.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Log("Error", exception.InnerException);
            }
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo method)) return method;
            for (Type current = type; method == null && current != null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                method = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }

            messages[(type, name)] = method;
            return method;
        }

        private static void CollectActive<T>(Transform node, List<T> found) where T : Object
        {
            if (!node.gameObject.activeInHierarchy) return;
            foreach (Component component in node.gameObject.components)
            {
                if (component is T match && !component.destroyed) found.Add(match);
            }

            foreach (Transform child in node.children.ToArray()) CollectActive(child, found);
        }

        private static Transform FindIn(Transform node, string name)
        {
            if (!node.gameObject.activeInHierarchy) return null;
            if (node.name == name) return node;
            foreach (Transform child in node.children.ToArray())
            {
                Transform found = FindIn(child, name);
                if (found != null) return found;
            }

            return null;
        }

        /// <summary>
        /// The device part acts before the frame's Updates, the UI events after them.
        /// </summary>
        private static bool Input(string name, Action<GameObject> device, Action<GameObject> uiEvents)
        {
            GameObject target = Find(name);
            if (target == null) return NotFound(name);
            pendingInput.Add(() => device(target));
            pendingEvents.Add(() => uiEvents(target));
            Step();
            return true;
        }

        private static bool NotFound(string name)
        {
            Console.Error.WriteLine("[Host] nothing active is called " + name);
            return false;
        }

        private static void PressMouse(GameObject target)
        {
            Mouse.current.position.value = Center(target);
            Mouse.current.leftButton.pressedFrame = FrameCount;
        }

        private static Vector2 Center(GameObject target)
        {
            if (!(target.transform is RectTransform rect)) return Vector2.zero;
            Rect world = rect.WorldRect;
            return new Vector2(world.x + world.width * 0.5f, world.y + world.height * 0.5f);
        }

        private static bool Raycastable(GameObject target)
        {
            // Only CanvasGroup.blocksRaycasts up the parent chain is checked; Unity's
            // GraphicRaycaster also needs a Graphic with raycastTarget on under the pointer.
            for (Transform node = target.transform; node != null; node = node.parent)
            {
                CanvasGroup group = node.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }

            return true;
        }

        /// <summary>
        /// The event goes to the first object, from the target up, that has a handler for it.
        /// </summary>
        private static void Execute<T>(GameObject target, Action<T> action)
        {
            for (Transform node = target.transform; node != null; node = node.parent)
            {
                List<T> handlers = Handlers<T>(node.gameObject);
                if (handlers.Count == 0) continue;
                foreach (T handler in handlers)
                {
                    try
                    {
                        action(handler);
                    }
                    catch (Exception exception)
                    {
                        Log("Error", exception);
                    }
                }

                return;
            }
        }

        private static void Draw(Transform node, StringBuilder output)
        {
            GameObject gameObject = node.gameObject;
            if (!gameObject.activeInHierarchy) return;
            CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0f) return;

            Button button = gameObject.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                var caption = new List<string>();
                CollectTexts(node, caption);
                bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
                output.AppendLine("[" + gameObject.name + "] " + string.Join(" / ", caption).Replace("\n", " ") + (button.Usable ? "" : " (off)") + (selected ? " ◀" : ""));
                return;
            }

            string text = VisibleText(gameObject);
            if (!string.IsNullOrEmpty(text)) output.AppendLine(gameObject.name + ": " + text.Replace("\n", "\n  "));
            foreach (Transform child in node.children.ToArray()) Draw(child, output);
        }

        private static void CollectTexts(Transform node, List<string> texts)
        {
            if (!node.gameObject.activeInHierarchy) return;
            string text = VisibleText(node.gameObject);
            if (!string.IsNullOrEmpty(text)) texts.Add(text);
            foreach (Transform child in node.children.ToArray()) CollectTexts(child, texts);
        }

        /// <summary>
        /// A text shows when enabled and not transparent; rich-text tags are not shown, and a TMP
        /// text shows only its first maxVisibleCharacters characters.
        /// </summary>
        private static string VisibleText(GameObject gameObject)
        {
            Text text = gameObject.GetComponent<Text>();
            if (text != null && text.enabled && text.color.a > 0f) return text.text;
            TMP_Text tmp = gameObject.GetComponent<TMP_Text>();
            if (tmp == null || !tmp.enabled || tmp.color.a <= 0f || tmp.text == null) return null;
            string plain = Regex.Replace(tmp.text, "<[^>]*>", "");
            return plain.Substring(0, Math.Min(plain.Length, Math.Max(0, tmp.maxVisibleCharacters)));
        }
    }
}
