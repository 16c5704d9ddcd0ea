// Stand-in for UnityEngine.Serialization (Unity engine, not rebuilt here). The project's files only
// name this namespace in a using line and use nothing from it; it holds this one plain type so that
// the namespace exists.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}
