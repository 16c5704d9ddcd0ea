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
        // Name of the bone's transform in the model.
        public string boneName;
    }

    public class AvatarDescription : ScriptableObject
    {
        public BoneLimit[] human = new BoneLimit[0];

        // Builds the humanoid Avatar of the model under root and sets it on root's Animator.
        public void CreateAvatarAndSetup(Transform root)
        {
            throw new NotImplementedException("[7/8]");
        }
    }
}
