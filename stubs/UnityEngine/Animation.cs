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
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public int layerCount => throw new NotImplementedException("[8/8]");

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => throw new NotImplementedException("[8/8]");
        public void Play(int stateNameHash, int layer, float normalizedTime) => throw new NotImplementedException("[8/8]");
        public void Play(string stateName) => throw new NotImplementedException("[8/8]");
        public void SetTrigger(string name) => throw new NotImplementedException("[8/8]");
        public void Update(float deltaTime) => throw new NotImplementedException("[8/8]");
        public void Rebind() => throw new NotImplementedException("[8/8]");
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => throw new NotImplementedException("[8/8]");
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
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftEye = 21,
        RightEye = 22,
    }

    public class Animation : Behaviour
    {
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => throw new NotImplementedException("[6/8]");
        public bool Play() => throw new NotImplementedException("[6/8]");
        public bool Play(string animation) => throw new NotImplementedException("[6/8]");
        public void Stop() => throw new NotImplementedException("[6/8]");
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
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time) => throw new NotImplementedException("[8/8]");
    }
}
