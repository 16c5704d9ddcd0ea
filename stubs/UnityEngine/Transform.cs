// Stand-in for UnityEngine.Transform and RectTransform (Unity engine, not rebuilt here): parent and
// sibling order, Find by path, child enumeration, local and world position, rotation and scale,
// matrices, and the RectTransform layout values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentInternal;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPosition_;
        Quaternion localRotation_ = Quaternion.identity;
        Vector3 localScale_ = Vector3.one;

        internal virtual void TakeOver(Transform old)
        {
            localPosition_ = old.localPosition_;
            localRotation_ = old.localRotation_;
            localScale_ = old.localScale_;
            parentInternal = old.parentInternal;
            var siblings = parentInternal != null ? parentInternal.children : StandIn.Scene.Roots;
            int index = siblings.IndexOf(old);
            if (index >= 0)
            {
                siblings[index] = this;
            }
            children.AddRange(old.children);
            foreach (var child in children)
            {
                child.parentInternal = this;
            }
            old.children.Clear();
            old.destroyed = true;
        }

        public Transform parent
        {
            get => parentInternal;
            set => SetParent(value);
        }

        public Transform root => parentInternal == null ? this : parentInternal.root;
        public int childCount => children.Count;

        public Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
        public Quaternion localRotation { get => localRotation_; set => localRotation_ = value; }
        public Vector3 localScale { get => localScale_; set => localScale_ = value; }

        public Vector3 localEulerAngles
        {
            get => localRotation_.eulerAngles;
            set => localRotation_ = Quaternion.Euler(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
                return parentInternal == null ? local : parentInternal.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parentInternal == null ? localPosition_ : parentInternal.TransformPoint(localPosition_);
            set => localPosition_ = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentInternal == null ? localRotation_ : parentInternal.rotation * localRotation_;
            set => localRotation_ = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => localToWorldMatrix.lossyScale;

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        /// <summary>Level by level, as Unity does: a zero scale component gives 0 on that axis only.</summary>
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = parentInternal == null ? point : parentInternal.InverseTransformPoint(point);
            local = Quaternion.Inverse(localRotation_) * (local - localPosition_);
            return new Vector3(Divide(local.x, localScale_.x, 0f), Divide(local.y, localScale_.y, 0f), Divide(local.z, localScale_.z, 0f));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        /// <summary>
        /// The offset is added in parent space, so a scaled parent scales the move; Unity's
        /// Translate in self space adds TransformDirection(translation) to the world position,
        /// which scale does not affect.
        /// </summary>
        public void Translate(Vector3 translation) => localPosition_ += localRotation_ * translation;

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentInternal)
            {
                return;
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            // Nothing here checks for a parent that is this transform or one of its descendants;
            // Unity refuses such a parent.
            parentInternal?.children.Remove(this);
            parentInternal = parent;
            parentInternal?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = parentInternal == null ? Vector3.one : parentInternal.lossyScale;
                localScale_ = new Vector3(Divide(worldScale.x, parentScale.x, worldScale.x), Divide(worldScale.y, parentScale.y, worldScale.y), Divide(worldScale.z, parentScale.z, worldScale.z));
            }
            StandIn.Scene.ParentChanged(this, wasActive);
        }

        static float Divide(float a, float b, float byZero) => b == 0f ? byZero : a / b;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parentInternal == null ? StandIn.Scene.RootIndex(this) : parentInternal.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            var list = parentInternal == null ? StandIn.Scene.Roots : parentInternal.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                Transform found = null;
                foreach (var child in current.children)
                {
                    if (child.name == part)
                    {
                        found = child;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                current = found;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentInternal)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Setting anchorMin, anchorMax or pivot keeps localPosition, so anchoredPosition shifts;
        /// in Unity these setters keep anchoredPosition and sizeDelta and move the rectangle
        /// instead.
        /// </summary>
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        Vector2 sizeDelta_ = new Vector2(100f, 100f);

        /// <summary>A new size moves the children as Unity does: their anchoredPosition stays.</summary>
        public Vector2 sizeDelta
        {
            get => sizeDelta_;
            set
            {
                var descendants = GetComponentsInChildren<RectTransform>(true);
                var kept = Array.ConvertAll(descendants, d => d.anchoredPosition);
                sizeDelta_ = value;
                for (int i = 1; i < descendants.Length; i++)
                {
                    descendants[i].anchoredPosition = kept[i];
                }
            }
        }

        internal override void TakeOver(Transform old)
        {
            base.TakeOver(old);
        }

        Vector2 ParentSize => parentInternal is RectTransform p ? p.rect.size : Vector2.zero;

        /// <summary>The pivot's position relative to the anchors' reference point, as Unity defines it.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                var size = ParentSize;
                var parentPivot = parentInternal is RectTransform p ? p.pivot : new Vector2(0.5f, 0.5f);
                var anchorReference = new Vector2(
                    Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) - parentPivot.x,
                    Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) - parentPivot.y);
                var local = localPosition;
                return new Vector2(local.x - anchorReference.x * size.x, local.y - anchorReference.y * size.y);
            }
            set
            {
                var size = ParentSize;
                var parentPivot = parentInternal is RectTransform p ? p.pivot : new Vector2(0.5f, 0.5f);
                var anchorReference = new Vector2(
                    Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) - parentPivot.x,
                    Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) - parentPivot.y);
                localPosition = new Vector3(value.x + anchorReference.x * size.x, value.y + anchorReference.y * size.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                var a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                anchoredPosition = value;
                localPosition = new Vector3(localPosition.x, localPosition.y, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                var size = ParentSize;
                var width = (anchorMax.x - anchorMin.x) * size.x + sizeDelta.x;
                var height = (anchorMax.y - anchorMin.y) * size.y + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentSize;
            var delta = sizeDelta;
            int i = (int)axis;
            delta[i] = size - (anchorMax[i] - anchorMin[i]) * parentSize[i];
            sizeDelta = delta;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }
    }
}
