/*
 * Carries spring bone settings through glTF export and import as a component extension. On export
 * it is built from a DIYSpringBoneInfos component, and Serialize writes each entry as a JSON
 * string in an array under the factory's name. On import Deserialize fills it, and
 * SetComponentParam copies the entries onto a component.
 */
using CKUnityGLTF;
using DIYAvatar;
using GLTF.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class DIYSpringBoneInfosExtension : IComponentExtension
{
    /// <summary>
    /// Starts empty, so Serialize on a default instance writes an empty list.
    /// </summary>
    public DIYSpringBoneInfos.SpringBoneInfo[] infos={ };


    public DIYSpringBoneInfosExtension() { }
    public DIYSpringBoneInfosExtension(DIYSpringBoneInfos springBoneInfos)
    {
        this.infos = springBoneInfos.infos;
    }
    /// <summary>
    /// The clone carries the same entries.
    /// </summary>
    public IExtension Clone(GLTFRoot root)
    {
        return new DIYSpringBoneInfosExtension() { infos = infos };
    }

    public JProperty Serialize()
    {
        JArray infosArray = new JArray();

        JObject obj = new JObject();

        for (int i = 0; i < infos.Length; i++)
        {

            // Properties equal to their defaults are left out, and on reading they fall back to
            // the type's defaults.
            var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };
            string t = JsonConvert.SerializeObject(infos[i], settings);
            // The array holds strings rather than objects, and Deserialize parses each element's
            // text back into an entry.
            infosArray.Add(t);
        }
        obj.Add(new JProperty(DIYSpringBoneInfosExtensionFactory.infos, infosArray));
        return new JProperty(DIYSpringBoneInfosExtensionFactory.Extension_Name, obj);
    }

    public void Deserialize(GLTFRoot root, JProperty extensionToken)
    {
        List<DIYSpringBoneInfos.SpringBoneInfo> arrs = new List<DIYSpringBoneInfos.SpringBoneInfo>();
        JArray infosA = extensionToken.Value[DIYSpringBoneInfosExtensionFactory.infos] as JArray;
        for (var i = 0; i < infosA.Count; i++)
        {
            var m= JsonConvert.DeserializeObject<DIYSpringBoneInfos.SpringBoneInfo>(infosA[i].ToString());
            arrs.Add(m);
            
        }
        infos=arrs.ToArray();

    }

    public void SetComponentParam(Component component)
    {
        (component as DIYSpringBoneInfos).infos= infos;
    }
}
