/*
 * Holds a serialized array of per-group VRM spring bone settings on a component, each naming its
 * root bones and collider group types. Range attributes bound the Inspector sliders, for example
 * stiffness 0 to 4 and hit radius 0 to 0.5.
 */
using System;
using UnityEngine;
using VRM;

namespace DIYAvatar
{
    public class DIYSpringBoneInfos : MonoBehaviour
    {
        public SpringBoneInfo[] infos;

        [Serializable]
        public class SpringBoneInfo
        {
            [Range(0.0f, 4f)]
            public float stiffnessForce = 1.0f;
            [Range(0.0f, 2f)]
            public float gravityPower;
            public Vector3 gravityDir = new Vector3(0, -1.0f, 0);
            [Range(0.0f, 1f)]
            public float dragForce = 0.4f;
            [Range(0.0f, 0.5f)]
            public float hitRadius = 0.02f;
            public string[] rootBoneNames;
            public DIYColliderGroupType[] colliderGroupTypes;
            public VRMSpringBone.SpringBoneUpdateType updateType;
        }
    }
}
