// Stand-in for UniVRM's blend shape proxy (VRM, outside library, not rebuilt here): the clips the SDK
// looks up by name for expressions and the call that applies one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;

        // Sets the clip's weight on the meshes now.
        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            throw new NotImplementedException("[8/8]");
        }
    }

    public class BlendShapeAvatar : ScriptableObject
    {
        public List<BlendShapeClip> Clips = new List<BlendShapeClip>();
    }

    public class BlendShapeClip : ScriptableObject
    {
        public string BlendShapeName = "";
    }

    public struct BlendShapeKey
    {
        public static BlendShapeKey CreateFromClip(BlendShapeClip clip)
        {
            throw new NotImplementedException("[8/8]");
        }
    }
}
