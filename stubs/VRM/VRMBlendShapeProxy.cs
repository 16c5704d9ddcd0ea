// Stand-in for UniVRM's blend shape proxy (VRM, outside library, not rebuilt here): the clips the SDK
// looks up by name for expressions and the call that applies one to the meshes' blend shapes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;

        // Each binding of the clip sets its blend shape to Weight times value, now.
        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            var clip = BlendShapeAvatar?.Clips.Find(c => c.BlendShapeName == key.Name);
            foreach (var binding in clip != null ? clip.Values : new BlendShapeBinding[0])
            {
                var target = transform.Find(binding.RelativePath);
                var skin = target != null ? target.GetComponent<SkinnedMeshRenderer>() : null;
                if (skin != null)
                {
                    skin.SetBlendShapeWeight(binding.Index, binding.Weight * value);
                }
            }
        }
    }

    public class BlendShapeAvatar : ScriptableObject
    {
        public List<BlendShapeClip> Clips = new List<BlendShapeClip>();
    }

    public class BlendShapeClip : ScriptableObject
    {
        public string BlendShapeName = "";
        public BlendShapeBinding[] Values = new BlendShapeBinding[0];
    }

    // A blend shape of the mesh at RelativePath (under the proxy) and its weight (0..100) at value 1.
    [Serializable]
    public struct BlendShapeBinding
    {
        public string RelativePath;
        public int Index;
        public float Weight;
    }

    public struct BlendShapeKey
    {
        public string Name { get; private set; }

        public static BlendShapeKey CreateFromClip(BlendShapeClip clip) => new BlendShapeKey { Name = clip.BlendShapeName };
    }
}
