// Stand-in for UnityEngine.Canvas and RectTransformUtility (Unity engine, not rebuilt here): a canvas's
// settings, and the maths that takes a screen point onto a rect's plane (along z for an overlay
// canvas, along the camera's ray otherwise).
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rect's local space. False (and zero) when the point's ray does not
        /// meet the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }

        /// <summary>
        /// Where the screen point meets the rect's plane, in world space. With no camera (an overlay
        /// canvas, whose world units are screen pixels) the point (x, y, 0) is moved along z onto the
        /// plane; with a camera, the camera's ray through the point is followed forward to the plane.
        /// False (and zero) when the plane is not met.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var normal = rect.rotation * Vector3.back;
            var onPlane = rect.position;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(onPlane - origin, normal) / facing;
            if (cam != null && distance < 0f)
            {
                return false;
            }
            worldPoint = origin + direction * distance;
            return true;
        }

        /// <summary>True when the screen point falls inside the rect (its local rect, edges included).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 localPoint))
            {
                return false;
            }
            var r = rect.rect;
            return localPoint.x >= r.xMin && localPoint.x <= r.xMax && localPoint.y >= r.yMin && localPoint.y <= r.yMax;
        }
    }
}
