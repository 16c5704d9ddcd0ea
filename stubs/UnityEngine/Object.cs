// Stand-in for UnityEngine.Object (Unity engine, not rebuilt here): the base of engine objects with
// Unity's null semantics: a destroyed object compares equal to null and is false as a bool.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID = 1;
        readonly int instanceID = nextInstanceID++;
        [NonSerialized] internal bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceID;

        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => instanceID;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (IsNull(x) || IsNull(y))
            {
                return IsNull(x) && IsNull(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys at the end of the frame, or after t seconds of game time.</summary>
        public static void Destroy(Object obj, float t) => StandIn.Player.DestroyLater(obj, t);

        public static void DestroyImmediate(Object obj) => StandIn.Messages.DestroyNow(obj);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return StandIn.Cloner.Clone(original, parent, instantiateInWorldSpace, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return StandIn.Cloner.Clone(original, parent, true, t =>
            {
                t.position = position;
                t.rotation = rotation;
            });
        }

        public static Object Instantiate(Object original) => Instantiate<Object>(original);

        // Scene.Unload stands for a fresh start here and ends every object: nothing to mark.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }
}
