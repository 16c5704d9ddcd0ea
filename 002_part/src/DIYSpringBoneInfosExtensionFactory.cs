/*
 * Registers the spring bone extension under a fixed name and builds its instances: empty and then
 * filled when reading, or from a DIYSpringBoneInfos component when writing.
 */
using CKUnityGLTF;
using GLTF.Schema;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DIYSpringBoneInfosExtensionFactory : ComponentExtensionFactory
{
    public const string Extension_Name = "DIYAvatar.DIYSpringBoneInfos";
    /// <summary>
    /// Key of the entry array inside the extension object.
    /// </summary>
    public const string infos = "infos";

 

    public DIYSpringBoneInfosExtensionFactory()
    {
       
        ExtensionName = Extension_Name;
    }

    public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
    {
        DIYSpringBoneInfosExtension m = new DIYSpringBoneInfosExtension();
        m.Deserialize(root, extensionToken);
        return m;
    }

    public override IComponentExtension ConstructExtension(Component component)
    {
        return new DIYSpringBoneInfosExtension(component as DIYAvatar.DIYSpringBoneInfos);
    }
}
