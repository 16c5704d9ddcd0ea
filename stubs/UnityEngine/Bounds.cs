// Stand-in for UnityEngine.Bounds (Unity engine API, not rebuilt here): the members this project calls, with Unity's formulas.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5F;
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        /// <summary>
        /// This property is read-only in this stub, unlike Unity, where setting size sets the
        /// extents to half the new value.
        /// </summary>
        public Vector3 size
        {
            get { return m_Extents * 2.0F; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 min
        {
            get { return center - extents; }
        }

        public Vector3 max
        {
            get { return center + extents; }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5F;
            center = min + extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        // Slab test; distance is where the ray enters the box (negative when the origin is inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            Vector3 lo = min;
            Vector3 hi = max;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(dir[i]) < 1e-12F)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        distance = 0F;
                        return false;
                    }
                }
                else
                {
                    float inv = 1F / dir[i];
                    float t1 = (lo[i] - origin[i]) * inv;
                    float t2 = (hi[i] - origin[i]) * inv;
                    if (t1 > t2)
                    {
                        float tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                    }
                    if (t1 > tNear)
                        tNear = t1;
                    if (t2 < tFar)
                        tFar = t2;
                    if (tNear > tFar || tFar < 0F)
                    {
                        distance = 0F;
                        return false;
                    }
                }
            }
            distance = tNear;
            return true;
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
        }
    }
}
