/*
 * Static helpers that graft a separately instantiated part model onto a body model and then
 * recolour or retexture it. Static bones named in paired #-separated lists, and dynamic bones
 * whose names match a pattern, are reparented under the body's bones. A skinned mesh has its root
 * and bone array remapped to the body's same-named transforms before the mesh itself moves under
 * the body. Material helpers find a renderer by mesh name and change one indexed material or every
 * material whose instance name matches. Alpha blending of a texture into a larger pixel buffer
 * runs either as a nested loop or as a Burst-compiled parallel job.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace DIYAvatar
{
    public class DIYCore
    {
        #region Character Related

        /// <summary>
        /// Pairs the i-th part bone name with the i-th body bone name, so "A#B" and "X#Y" give A to
        /// X and B to Y. The body list needs at least as many names as the part list or indexing
        /// throws, and extra body names are ignored. A repeated part name makes Add throw.
        /// </summary>
        private static Dictionary<string, string> GenerateBonePairs(string part, string body)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string[] pb = part.Split('#');
            string[] bb = body.Split('#');
            for (int i = 0; i < pb.Length; i++)
            {
                pairs.Add(pb[i], bb[i]);
            }
            return pairs;
        }

        /// <summary>
        /// Appends to the given list, or to a new one, and returns it, so several parts can be
        /// collected into one list; null game objects return the list unchanged.
        /// </summary>
        public static List<Transform> CharacterAddStaticBones(GameObject bodyGO, GameObject partGO,
            string partCfg, string bodyCfg, List<Transform> bones = null)
        {
            if (bones == null)
            {
                bones = new List<Transform>();
            }
            if (bodyGO == null || partGO == null)
            {
                return bones;
            }
            Dictionary<string, string> pairs = GenerateBonePairs(partCfg, bodyCfg);
            foreach (var key in pairs.Keys)
            {
                // A part bone that is not found is skipped silently; only a missing body bone is
                // logged.
                Transform part = partGO.transform.FindRecursive(key);
                if (part != null)
                {
                    Transform body = bodyGO.transform.FindRecursive(pairs[key]);
                    if (body != null)
                    {
                        // After reparenting, the bone lives inside the body hierarchy, and the _a
                        // suffix keeps later lookups for key from matching it.
                        part.name = key + "_a";
                        // Passing false keeps the bone's local position, rotation and scale, so it
                        // keeps its offset relative to the new parent rather than its world
                        // placement.
                        part.SetParent(body, false);
                        bones.Add(part);
                    }
                    else
                    {
                        Debug.LogError("Body bone : " + pairs[key] + " miss!");
                    }

                }
            }
            return bones;
        }

        public static List<Transform> CharacterAddDynamicBones(GameObject bodyGO, GameObject partGO,
                    string partName, List<Transform> bones = null)
        {
            if (bones == null)
            {
                bones = new List<Transform>();
            }
            if (bodyGO == null || partGO == null)
            {
                return bones;
            }
            // Matches whole names such as partName_3_F; partName is placed into the pattern as
            // given, so any regex characters in it take part in the match.
            Regex rx = new Regex("^" + partName + "_\\d+_F$");
            // The array includes partGO's own transform and is filled before the loop, so
            // reparenting inside the loop does not change what is visited.
            Transform[] transforms = partGO.GetComponentsInChildren<Transform>();
            foreach (var transform in transforms)
            {
                if (rx.IsMatch(transform.name))
                {
                    if (transform.parent)
                    {
                        // Each matched bone goes under the body bone that has the same name as its
                        // current parent in the part model.
                        Transform body = bodyGO.transform.FindRecursive(transform.parent.name);
                        if (body != null)
                        {
                            transform.SetParent(body, false);
                            bones.Add(transform);
                        }
                        else
                        {
                            Debug.LogError("Body bone : " + transform.parent.name + " miss!");
                        }
                    }
                }
            }
            return bones;
        }

        public static void CharacterRebindSkinnedMesh(GameObject bodyGO, GameObject partGO, string name)
        {
            if (bodyGO == null || partGO == null)
            {
                return;
            }
            // Only the first SkinnedMeshRenderer found under partGO is rebound; when there is
            // none, nothing changes.
            SkinnedMeshRenderer partSkin = partGO.GetComponentInChildren<SkinnedMeshRenderer>();
            if (partSkin != null)
            {
                // rootBone must be set, because its name is read without a check.
                Transform body = bodyGO.transform.FindRecursive(partSkin.rootBone.name);
                if (body != null)
                {
                    partSkin.rootBone = body;
                }
                else
                {
                    Debug.LogError("Body bone : " + partSkin.rootBone.name + " miss!");
                }
                // The bones property returns a copy of the array, so entries are replaced in the
                // copy and then assigned back; writing into partSkin.bones directly would leave
                // the renderer unchanged.
                Transform[] bones = partSkin.bones;
                for (int i = 0; i < bones.Length; i++)
                {
                    if (bones[i] == null)
                        continue;
                    Transform boneBody = bodyGO.transform.FindRecursive(bones[i].name);
                    if (boneBody != null)
                    {
                        // A bone missing on the body is logged and keeps pointing at the part's
                        // own transform.
                        bones[i] = boneBody;
                    }
                    else
                    {
                        Debug.LogError("Body bone : " + bones[i].name + " miss!");
                    }
                }
                partSkin.bones = bones;
                // The mesh object moves under the body root with its local transform kept and then
                // takes the given name.
                partSkin.transform.SetParent(bodyGO.transform, false);
                partSkin.name = name;
            }
        }
        #endregion

        #region Material Color

        /// <summary>
        /// Finds the renderer on the first descendant named meshName and colours either the
        /// material at materialIndex or every material whose name matches. A missing object or
        /// renderer leaves everything unchanged.
        /// </summary>
        public static void SetMaterialColor(GameObject characterGO, DIYMaterialConfig config, Color32 color)
        {
            if (characterGO == null)
            {
                return;
            }
            Transform child = characterGO.transform.FindRecursive(config.meshName);
            if (child != null)
            {
                Renderer renderer = child.GetComponent<Renderer>();
                if (renderer != null)
                {
                    // Reading renderer.materials gives this renderer its own material instances,
                    // so changes do not reach the shared assets, and their names carry the "
                    // (Instance)" suffix.
                    Material[] materials = renderer.materials;
                    if(config.isUseIndex)
                    {
                        // Only an index below the material count is used; any other index leaves
                        // the materials untouched.
                        if (config.materialIndex < materials.Length)
                        {
                            // Every listed shader property gets the same colour, so attributeNames
                            // must not be null.
                            foreach (var name in config.attributeNames)
                            {
                                materials[config.materialIndex].SetColor(name, color);
                            }
                        }
                    }else
                    {
                        foreach (var material in materials)
                        {
                            // The suffix is appended because instanced materials are named after
                            // their source plus " (Instance)"; a materialName that already
                            // includes it never matches.
                            if(material.name.Equals(config.materialName + " (Instance)"))
                            {
                                foreach (var name in config.attributeNames)
                                {
                                    material.SetColor(name, color);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-tone form that sets a lit and a shade colour on separate properties. Each is skipped
        /// when its property name is null or empty, so a config can change just one of them.
        /// </summary>
        public static void SetMaterialColor(GameObject characterGO, DIYMaterialColorConfig config, Color32 litColor, Color32 shadeColor)
        {
            if (characterGO == null)
            {
                return;
            }
            Transform child = characterGO.transform.FindRecursive(config.meshName);
            if (child != null)
            {
                Renderer renderer = child.GetComponent<Renderer>();
                if (renderer != null)
                {
                    Material[] materials = renderer.materials;

                    if(config.isUseIndex)
                    {
                        if (config.materialIndex < materials.Length)
                        {
                            if(config.litColorAttributeName != null && !config.litColorAttributeName.Equals(""))
                            {
                                materials[config.materialIndex].SetColor(config.litColorAttributeName, litColor);
                            }

                            if (config.shadeColorAttributeName != null && !config.shadeColorAttributeName.Equals(""))
                            {
                                materials[config.materialIndex].SetColor(config.shadeColorAttributeName, shadeColor);
                            }
                        }
                    }else
                    {
                        foreach (var material in materials)
                        {
                            if (material.name.Equals(config.materialName + " (Instance)"))
                            {
                                if (config.litColorAttributeName != null && !config.litColorAttributeName.Equals(""))
                                {
                                    material.SetColor(config.litColorAttributeName, litColor);
                                }

                                if (config.shadeColorAttributeName != null && !config.shadeColorAttributeName.Equals(""))
                                {
                                    material.SetColor(config.shadeColorAttributeName, shadeColor);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same mesh, index and name selection as SetMaterialColor, but assigns one
        /// texture to every listed property.
        /// </summary>
        public static void SetMaterialTexture(GameObject characterGO, DIYMaterialConfig config, Texture texture)
        {
            if (characterGO == null)
            {
                return;
            }
            Transform child = characterGO.transform.FindRecursive(config.meshName);
            if (child != null)
            {
                Renderer renderer = child.GetComponent<Renderer>();
                if (renderer != null)
                {
                    Material[] materials = renderer.materials;
                    if (config.isUseIndex)
                    {
                        if (config.materialIndex < materials.Length)
                        {
                            foreach (var name in config.attributeNames)
                            {
                                materials[config.materialIndex].SetTexture(name, texture);
                            }
                        }
                    }
                    else
                    {
                        foreach (var material in materials)
                        {
                            if (material.name.Equals(config.materialName + " (Instance)"))
                            {
                                foreach (var name in config.attributeNames)
                                {
                                    material.SetTexture(name, texture);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region Texture Blend

        /// <summary>
        /// Alpha-blends each pixel of texture with alpha above zero into targetPixels, a row-major
        /// buffer targetWidth pixels wide, offset by startPosition. For a 2-wide texture at (10, 5)
        /// with targetWidth 100, texture pixel (1, 1) lands at 10 + 1 + (5 + 1) * 100 = 611.
        /// Nothing checks bounds, so the texture must fit inside the target at that offset.
        /// </summary>
        public static void BlendTexture(Texture2D texture, Color32[] targetPixels, Vector2 startPosition, int targetWidth)
        {
            // GetPixels32 needs a texture readable from script.
            Color32[] texturePixels = texture.GetPixels32();
            int textureWidth = texture.width, textureHeight = texture.height;
            for (int i = 0; i < textureWidth; i++)
            {
                for (int j = 0; j < textureHeight; j++)
                {
                    Color32 col = texturePixels[i + j * textureWidth];
                    if (col.a > 0)
                    {
                        // The int casts truncate startPosition to whole pixels, so (10.7, 5.2)
                        // behaves as (10, 5).
                        int index = (int)startPosition.x + i + ((int)startPosition.y + j) * targetWidth;
                        Color oriColor = targetPixels[index];
                        // Lerp by alpha over 255: alpha 255 replaces the pixel, and alpha 128
                        // mixes about half of each, including the target's own alpha. The Color
                        // result converts back to Color32.
                        targetPixels[index] = Color.Lerp(oriColor, col, col.a / 255f);
                    }
                }
            }
        }

        /// <summary>
        /// Job form of BlendTexture with the same blend. It copies both buffers into TempJob native
        /// arrays, runs one work item per source pixel, waits, copies the result back into the
        /// managed array and frees both native arrays.
        /// </summary>
        public static void BlendTextureWithJob(Texture2D texture, Color32[] targetPixels, Vector2 startPosition, int targetWidth)
        {
            Color32[] texturePixels = texture.GetPixels32();

            NativeArray<Color32> nativeTarget = new NativeArray<Color32>(targetPixels, Allocator.TempJob);
            NativeArray<Color32> nativeSrouce = new NativeArray<Color32>(texturePixels, Allocator.TempJob);

            DIYBlendTextureJob job = new DIYBlendTextureJob
            {
                texturePixels = nativeSrouce,
                textureWidth = texture.width,
                textureHeight = texture.height,
                offsetX = (int)startPosition.x,
                offsetY = (int)startPosition.y,
                targetWidth = targetWidth,
                targetPixels = nativeTarget,
            };

            // Each source pixel is one work item, handed out in batches of 128; Complete blocks
            // this thread until all batches are done, so the copy below sees the finished pixels.
            JobHandle jobHandle = job.Schedule(texturePixels.Length, 128);
            jobHandle.Complete();

            // The job wrote to the native copy, not the managed array, so copying back is what
            // makes the blend visible to the caller.
            nativeTarget.CopyTo(targetPixels);
            // TempJob memory has to be released by Dispose once the job has completed.
            nativeTarget.Dispose();
            nativeSrouce.Dispose();
        }
        #endregion
    }

    /// <summary>
    /// 材质修改数据
    /// </summary>
    [Serializable]
    public class DIYMaterialConfig
    {
        /// <summary>
        /// 对应mesh的名称
        /// </summary>
        public string meshName;
        /// <summary>
        /// material数组的下标
        /// </summary>
        public int materialIndex;
        /// <summary>
        /// material数组的名称
        /// </summary>
        public string materialName;

        /// <summary>
        /// 属性名称
        /// </summary>
        public string[] attributeNames;

        /// <summary>
        /// When true, materialIndex selects the material; when false, every material whose instance
        /// name matches materialName is changed.
        /// </summary>
        public bool isUseIndex = true;
    }

    /// <summary>
    /// 材质颜色修改数据
    /// </summary>
    [Serializable]
    public class DIYMaterialColorConfig
    {
        /// <summary>
        /// 对应mesh的名称
        /// </summary>
        public string meshName;
        /// <summary>
        /// material数组的下标
        /// </summary>
        public int materialIndex;
        /// <summary>
        /// material数组的名称
        /// </summary>
        public string materialName;

        /// <summary>
        /// 亮部属性名称
        /// </summary>
        public string litColorAttributeName;

        /// <summary>
        /// 暗部属性名称
        /// </summary>
        public string shadeColorAttributeName;

        /// <summary>
        /// Chooses index or name selection, as in DIYMaterialConfig.
        /// </summary>
        public bool isUseIndex = true;
    }

    public static class UnityExtensions
    {
        /// <summary>
        /// Depth-first search of the descendants, not including trans itself, that returns the
        /// first match or null. Each child is compared and then its whole subtree is searched
        /// before the next sibling, so a nearer same-named bone in a later branch loses to a deeper
        /// one in an earlier branch.
        /// </summary>
        public static Transform FindRecursive(this Transform trans, string name)
        {
            foreach (Transform tran in trans)
            {
                if (tran.name.Equals(name))
                {
                    return tran;
                }
                Transform result = FindRecursive(tran, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, so childCount stays the same during
        /// the loop and every child is reached; the children remain until then.
        /// </summary>
        public static void DestoryAllChild(this Transform trans)
        {
            for (int i = 0; i < trans.childCount; i++)
            {
                GameObject.Destroy(trans.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Copies public instance fields and readable, writable public properties from original
        /// onto the component of type T already on gameObject, or onto a newly added one. Members
        /// are read from original's runtime type.
        /// </summary>
        public static T CopyComponent<T>(this GameObject gameObject, T original) where T : Component
        {
            System.Type type = original.GetType();
            T copy = gameObject.GetComponent<T>();
            if (copy == null)
            {
                copy = gameObject.AddComponent<T>();
            }
            System.Reflection.FieldInfo[] fields = type.GetFields();
            foreach (System.Reflection.FieldInfo field in fields)
            {
                if (field.IsStatic) continue;
                field.SetValue(copy, field.GetValue(original));
            }
            System.Reflection.PropertyInfo[] properties = type.GetProperties();
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                if (!property.CanRead || !property.CanWrite) continue;
                // A component's name is its GameObject's name, so skipping it keeps the target
                // object's name unchanged.
                if (property.Name == "name") continue;
                property.SetValue(copy, property.GetValue(original, null), null);
            }
            return copy;
        }

        /// <summary>
        /// Sets the layer on the object and, unless applyChildren is false, on all its descendants
        /// through recursion; a null object is ignored.
        /// </summary>
        public static void SetLayer(this GameObject gameObject, int layer, bool applyChildren = true)
        {
            if (gameObject == null) return;
            gameObject.layer = layer;
            if (applyChildren)
            {
                foreach (Transform go in gameObject.transform)
                {
                    go.gameObject.SetLayer(layer, applyChildren);
                }
            }
        }
    }

    /// <summary>
    /// Burst-compiled parallel form of BlendTexture. Each index is a source pixel, split into
    /// column i and row j; with textureWidth 4, index 9 gives j = 2 and i = 1.
    /// </summary>
    [BurstCompile]
    public struct DIYBlendTextureJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<Color32> texturePixels;
		[ReadOnly] public int textureWidth;
		[ReadOnly] public int textureHeight;
		[ReadOnly] public int offsetX;
		[ReadOnly] public int offsetY;
		[ReadOnly] public int targetWidth;

		/// <summary>
		/// This attribute allows Execute to write at an index other than its own, which is needed
		/// because the target index differs from the source index.
		/// </summary>
		[NativeDisableParallelForRestriction] public NativeArray<Color32> targetPixels;

        public void Execute(int index)
        {
			int j = index / textureWidth;
			int i = index - j* textureWidth;
			Color32 col = texturePixels[index];
            if (col.a > 0)
            {
                int targetIndex = offsetX + i + (offsetY + j) * targetWidth;
                targetPixels[targetIndex] = Color.Lerp(targetPixels[targetIndex], col, col.a / 255f);
			}
        }
    }
}
