// Stand-in for UniVRM's VRMHumanoidDescription and UniHumanoid's AvatarDescription (outside libraries,
// not rebuilt here): the humanoid bone description the SDK reads and builds the Avatar from.
using System;
using UnityEngine;
using UniHumanoid;

namespace VRM
{
    public class VRMHumanoidDescription : MonoBehaviour
    {
        public AvatarDescription Description;
    }
}

namespace UniHumanoid
{
    [Serializable]
    public struct BoneLimit
    {
        public HumanBodyBones humanBone;
        // Name of the bone's transform in the model.
        public string boneName;
    }

    public class AvatarDescription : ScriptableObject
    {
        public BoneLimit[] human = new BoneLimit[0];

        // Builds the humanoid Avatar of the model under root (every described bone found by name: human) and
        // sets it on root's Animator, added when missing.
        public void CreateAvatarAndSetup(Transform root)
        {
            var avatar = new Avatar { name = name };
            foreach (var bone in human)
            {
                if (!string.IsNullOrEmpty(bone.boneName) && Animator.Find(root, bone.boneName) != null)
                {
                    avatar.humanBones[bone.humanBone] = bone.boneName;
                }
            }
            avatar.isValid = avatar.isHuman = human.Length > 0 && avatar.humanBones.Count == human.Length;
            var animator = root.GetComponent<Animator>() ?? root.gameObject.AddComponent<Animator>();
            animator.avatar = avatar;
        }
    }
}
