// Stand-in for UnityEngine's animation components (Unity engine, not rebuilt here): Animator,
// Animation, AnimationCurve and the controller and avatar assets, with the members called.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
        public bool isValid { get; internal set; }
        public bool isHuman { get; internal set; }

        // Stand-in only: the transform name of each human bone.
        internal readonly Dictionary<HumanBodyBones, string> humanBones = new Dictionary<HumanBodyBones, string>();
    }

    /// <summary>Plays no animation: it keeps the controller, the avatar, each layer's current state and the triggers set.</summary>
    public class Animator : Behaviour
    {
        readonly List<AnimatorStateInfo> states = new List<AnimatorStateInfo>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        Avatar avatar_;

        /// <summary>A new avatar rebinds the animator: the layers' states start over.</summary>
        public Avatar avatar
        {
            get => avatar_;
            set
            {
                avatar_ = value;
                states.Clear();
            }
        }
        public bool applyRootMotion { get; set; }

        /// <summary>The stand-in's controllers have one layer.</summary>
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => layerIndex < states.Count ? states[layerIndex] : default;

        /// <summary>
        /// Unlike Unity, where a layer of -1 picks the default layer, a negative layer here throws
        /// ArgumentOutOfRangeException from states[layer]; a layer past the end is padded with
        /// default states.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            while (states.Count <= layer)
            {
                states.Add(default);
            }
            states[layer] = new AnimatorStateInfo { fullPathHash = stateNameHash, shortNameHash = stateNameHash, normalizedTime = normalizedTime };
        }

        /// <summary>
        /// Unity's Play(string) defaults to layer -1 and a normalizedTime of negative infinity;
        /// here it always plays on layer 0 from time 0. Hash is a 17/31 string hash, not
        /// Animator.StringToHash, so its values won't match the hashes Unity computes for the same
        /// name.
        /// </summary>
        public void Play(string stateName) => Play(Hash(stateName), 0, 0f);

        /// <summary>
        /// In Unity a transition that consumes a trigger resets it; here a trigger stays set until
        /// Rebind.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);

        /// <summary>The stand-in's parameters are its triggers: true while one is set.</summary>
        public bool GetBool(string name) => triggers.Contains(name);

        /// <summary>Advances the states' normalized time (a state is taken to last one second).</summary>
        public void Update(float deltaTime)
        {
            for (int i = 0; i < states.Count; i++)
            {
                var state = states[i];
                state.normalizedTime += deltaTime;
                states[i] = state;
            }
        }

        public void Rebind()
        {
            states.Clear();
            triggers.Clear();
        }

        /// <summary>The transform of a human bone of the avatar, searched under this object; null when not mapped.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.isHuman || !avatar.humanBones.TryGetValue(humanBoneId, out var boneName))
            {
                return null;
            }
            return Find(transform, boneName);
        }

        internal static Transform Find(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                var found = child.name == name ? child : Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static int Hash(string text)
        {
            int hash = 17;
            foreach (char ch in text)
            {
                hash = hash * 31 + ch;
            }
            return hash;
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public int shortNameHash { get; set; }
        public float normalizedTime { get; set; }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftEye = 21,
        RightEye = 22,
    }

    /// <summary>Plays its clip over the frames: curves on the Transform's local position, events by name.</summary>
    public class Animation : Behaviour
    {
        static readonly List<Animation> playing = new List<Animation>();
        [NonSerialized] float time;

        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get; set; }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            time = 0f;
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
            Sample(-1f, 0f);
            return true;
        }

        internal static void StandInUpdate(float deltaTime)
        {
            foreach (var animation in playing.ToArray())
            {
                if (animation == null)
                {
                    playing.Remove(animation);
                }
                else if (animation.isActiveAndEnabled)
                {
                    animation.Advance(deltaTime);
                }
            }
        }

        void Advance(float deltaTime)
        {
            float from = time;
            time += deltaTime;
            float length = clip.length;
            // Only Loop wraps. PingPong and ClampForever end like Once here, clamping at the clip
            // length and leaving the playing list, while Unity plays PingPong back and forth and
            // keeps a ClampForever clip on its last frame.
            if (time >= length && (wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.Loop) && length > 0f)
            {
                Sample(from, length);
                time -= length;
                from = -1f;
            }
            else if (time >= length)
            {
                time = length;
                playing.Remove(this);
            }
            Sample(from, time);
        }

        /// <summary>Applies the curves at `to` and sends the events in (from, to].</summary>
        void Sample(float from, float to)
        {
            foreach (var (path, property, curve) in clip.curves)
            {
                var target = path == "" ? transform : transform.Find(path);
                if (target != null)
                {
                    var position = target.localPosition;
                    position[property[property.Length - 1] - 'x'] = curve.Evaluate(to);
                    target.localPosition = position;
                }
            }
            foreach (var animationEvent in clip.events)
            {
                if (animationEvent.time > from && animationEvent.time <= to)
                {
                    foreach (var behaviour in GetComponents<MonoBehaviour>())
                    {
                        // Unity also calls event functions that take one float, int, string or
                        // object parameter; with Type.EmptyTypes this finds only parameterless
                        // methods, so the others are silently skipped.
                        var method = behaviour.GetType().GetMethod(animationEvent.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        method?.Invoke(behaviour, null);
                    }
                }
            }
        }
    }

    /// <summary>A clip of Transform local-position curves ("localPosition.x|y|z") and named events.</summary>
    public sealed class AnimationClip : Object
    {
        internal readonly List<(string, string, AnimationCurve)> curves = new List<(string, string, AnimationCurve)>();
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get
            {
                float length = 0f;
                foreach (var (_, _, curve) in curves)
                {
                    length = Mathf.Max(length, curve.keys.Length > 0 ? curve.keys[curve.keys.Length - 1].time : 0f);
                }
                foreach (var animationEvent in events)
                {
                    length = Mathf.Max(length, animationEvent.time);
                }
                return length;
            }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type != typeof(Transform) || !propertyName.StartsWith("localPosition."))
            {
                throw new NotSupportedException("the stand-in animates Transform localPosition only");
            }
            curves.Add((relativePath, propertyName, curve));
        }

        public void AddEvent(AnimationEvent evt) => events.Add(evt);
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>Hermite between keys with their tangents, clamped to the first and last key.</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                var a = keys[i - 1];
                var b = keys[i];
                if (time <= b.time)
                {
                    float dt = b.time - a.time;
                    float t = dt > 0f ? (time - a.time) / dt : 1f;
                    float t2 = t * t, t3 = t2 * t;
                    return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
