// Stand-in for Unity's Transform, RectTransform and RectTransformUtility: the hierarchy, sibling
// (draw) order, and the UI rectangle with anchors, offsets, size, pivot and position coupled as in
// the engine. World coordinates are screen pixels of a screen-space overlay canvas; a rectangle
// without a RectTransform parent sits in the host's screen.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 plainPosition;

        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get { return parentValue; }
        }

        public Transform root
        {
            get
            {
                Transform node = this;
                while (node.parentValue != null) node = node.parentValue;
                return node;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
        /// throws its own exception.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Local values are kept whatever worldPositionStays says.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Siblings.Remove(this);
            parentValue = newParent;
            Siblings.Add(this);
            Engine.ActivationChanged(gameObject, wasActive);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public int GetSiblingIndex()
        {
            return Siblings.IndexOf(this);
        }

        /// <summary>
        /// Stored and returned unchanged: a plain Transform's position here ignores its parent's
        /// position, scale and rotation, whereas Unity's position is the world position combined
        /// through every ancestor.
        /// </summary>
        public virtual Vector3 position
        {
            get { return plainPosition; }
            set { plainPosition = value; }
        }

        internal List<Transform> Siblings
        {
            get { return parentValue != null ? parentValue.children : Engine.Roots; }
        }

        internal void ReplaceWith(Transform other)
        {
            other.parentValue = parentValue;
            other.localScale = localScale;
            other.localRotation = localRotation;
            List<Transform> siblings = Siblings;
            siblings[siblings.IndexOf(this)] = other;
            other.children.AddRange(children);
            foreach (Transform child in children) child.parentValue = other;
            children.Clear();
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 current = offsetMax;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
            }
        }

        /// <summary>
        /// Local rectangle around the pivot; its size needs the parent's size.
        /// </summary>
        public Rect rect
        {
            get
            {
                Rect world = WorldRect;
                return new Rect(-pivot.x * world.width, -pivot.y * world.height, world.width, world.height);
            }
        }

        /// <summary>
        /// World position of the pivot, in screen pixels.
        /// </summary>
        public override Vector3 position
        {
            get
            {
                Rect world = WorldRect;
                return new Vector3(world.x + pivot.x * world.width, world.y + pivot.y * world.height, 0f);
            }
            set
            {
                Vector3 current = position;
                anchoredPosition = new Vector2(anchoredPosition.x + value.x - current.x, anchoredPosition.y + value.y - current.y);
            }
        }

        /// <summary>
        /// Built from anchors and offsets alone: the localScale and localRotation of this rectangle
        /// and its ancestors never enter it, whereas in Unity they change the world rectangle.
        /// </summary>
        internal Rect WorldRect
        {
            get
            {
                Rect area = parentValue is RectTransform parentRect
                    ? parentRect.WorldRect
                    : new Rect(0f, 0f, Engine.ScreenWidth, Engine.ScreenHeight);
                float minX = area.x + area.width * anchorMin.x + offsetMin.x;
                float minY = area.y + area.height * anchorMin.y + offsetMin.y;
                float maxX = area.x + area.width * anchorMax.x + offsetMax.x;
                float maxY = area.y + area.height * anchorMax.y + offsetMax.y;
                return new Rect(minX, minY, maxX - minX, maxY - minY);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Tests the unscaled, unrotated WorldRect with its edges included, while Unity takes the
        /// rectangle's scale and rotation into account first.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            Rect world = rect.WorldRect;
            return screenPoint.x >= world.x && screenPoint.x <= world.x + world.width
                && screenPoint.y >= world.y && screenPoint.y <= world.y + world.height;
        }
    }
}
