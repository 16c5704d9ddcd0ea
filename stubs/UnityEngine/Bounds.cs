// Stand-in for UnityEngine.Bounds (Unity engine API, not rebuilt here): the members this project calls, with Unity's formulas.
using System;

namespace UnityEngine
{
    public struct Bounds : IEquatable<Bounds>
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

        public Vector3 size
        {
            get { return m_Extents * 2.0F; }
            set { m_Extents = value * 0.5F; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 min
        {
            get { return center - extents; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return center + extents; }
            set { SetMinMax(min, value); }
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

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x
                && point.y >= lo.y && point.y <= hi.y
                && point.z >= lo.z && point.z <= hi.z;
        }

        public bool IntersectRay(Ray ray)
        {
            float distance;
            return IntersectRay(ray, out distance);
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

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.center == rhs.center && lhs.extents == rhs.extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Bounds b && Equals(b);
        }

        public bool Equals(Bounds other)
        {
            return center.Equals(other.center) && extents.Equals(other.extents);
        }

        public override int GetHashCode()
        {
            return center.GetHashCode() ^ (extents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
        }
    }
}
