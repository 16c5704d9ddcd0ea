// Stand-in for CKUnityGLTF (the maker's GLB exporter on top of UnityGLTF, outside library, not rebuilt
// here): component extensions, the extension factories and ModelExporter as this project calls them.
using System;
using GLTF.Schema;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CKUnityGLTF
{
    // An extension carrying a component's settings.
    public interface IComponentExtension : IExtension
    {
        // Applies the extension's values to a component of the type it was made from.
        void SetComponentParam(Component component);
    }

    // A factory for one component type. The project names its factory after the component's full
    // type name (DIYSpringBoneInfosExtensionFactory: "DIYAvatar.DIYSpringBoneInfos").
    public abstract class ComponentExtensionFactory : ExtensionFactory
    {
        public abstract IComponentExtension ConstructExtension(Component component);
    }

    // The root-level "ConfigJson" extension: the resource's config JSON (with "role"), stored as a
    // JSON string; Utils.GetSexFromConfigJson reads it back.
    public class ConfigJsonExtensionFactory : ExtensionFactory
    {
        public ConfigJsonExtensionFactory()
        {
            ExtensionName = "ConfigJson";
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            throw new NotImplementedException("[4/8]");
        }
    }

    public class MToonMaterialExtensionFactory : ExtensionFactory
    {
        public MToonMaterialExtensionFactory()
        {
            ExtensionName = "MToonMaterial";
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            throw new NotImplementedException("[4/8]");
        }
    }

    public class MToonClothingMaterialExtensionFactory : ExtensionFactory
    {
        public MToonClothingMaterialExtensionFactory()
        {
            ExtensionName = "MToonClothingMaterial";
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            throw new NotImplementedException("[4/8]");
        }
    }

    public class StandardRoughnessMaterialExtensionFactory : ExtensionFactory
    {
        public StandardRoughnessMaterialExtensionFactory()
        {
            ExtensionName = "StandardRoughnessMaterial";
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            throw new NotImplementedException("[4/8]");
        }
    }

    public class MeshFilterAndMeshColliderExtensionFactory : ExtensionFactory
    {
        public MeshFilterAndMeshColliderExtensionFactory()
        {
            ExtensionName = "MeshFilterAndMeshCollider";
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            throw new NotImplementedException("[4/8]");
        }
    }

    // Writes a GLB of a transform tree: its nodes, the meshes present, the scene (named after the
    // resource), the registered component extensions of the components found, and the config JSON
    // in the "ConfigJson" extension.
    public class ModelExporter
    {
        readonly Transform root;
        readonly string configJson;

        public ModelExporter(Transform root, string configJson)
        {
            this.root = root;
            this.configJson = configJson;
        }

        // Writes directory/fileName (fileName includes ".glb"); sceneName is the resource name.
        public void Export(string directory, string fileName, string sceneName)
        {
            throw new NotImplementedException("[4/8]");
        }

        // Writes path/fileName.glb.
        public void SaveGLB(string path, string fileName)
        {
            throw new NotImplementedException("[4/8]");
        }
    }
}
