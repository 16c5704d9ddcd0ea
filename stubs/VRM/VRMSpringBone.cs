// Stand-in for UniVRM's spring bones (VRM, outside library, not rebuilt here): the components with the
// fields the SDK sets when it builds a character's spring bones. DIYCore.CopyComponent copies their
// public fields by reflection, so their state stays in plain public fields.
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMSpringBone : MonoBehaviour
    {
        public enum SpringBoneUpdateType
        {
            LateUpdate,
            FixedUpdate,
        }

        public float m_stiffnessForce;
        public float m_gravityPower;
        public Vector3 m_gravityDir;
        public float m_dragForce;
        public Transform m_center;
        public List<Transform> RootBones = new List<Transform>();
        public float m_hitRadius;
        public VRMSpringBoneColliderGroup[] ColliderGroups = new VRMSpringBoneColliderGroup[0];
        public SpringBoneUpdateType m_updateType;
    }

    // Marks a bone whose colliders the spring bones collide with.
    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
    }
}
