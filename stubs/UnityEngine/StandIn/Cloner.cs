// Stand-in only (not Unity API): Instantiate's copy. A GameObject tree is copied with all its
// components; the fields Unity serializes are copied, references to objects inside the copied tree
// point to the copies and other references are shared; the copy is named "<name>(Clone)".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    static class Cloner
    {
        static readonly Assembly standIn = typeof(Cloner).Assembly;

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Action<Transform> place) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var sourceObject = original is Component c ? c.gameObject : original as GameObject;
            if (sourceObject == null)
            {
                var copy = (Object)Copy(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, pair.Value, map, 0);
                }
            }
            bool silent = Scene.Building;
            Scene.Building = true;
            root.transform.SetParent(parent, worldPositionStays && parent != null && !sourceObject.isAsset);
            place?.Invoke(root.transform);
            Scene.Building = silent;
            Messages.Refresh(root);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
            map[source] = copy;
            foreach (var component in source.components)
            {
                var twin = copy.AddComponentInternal(component.GetType());
                map[component] = twin;
            }
            Scene.Roots.Add(copy.transform);
            copy.SetActiveSilently(source.activeSelf);
            foreach (Transform child in source.transform)
            {
                var childCopy = CopyTree(child.gameObject, map);
                Scene.Roots.Remove(childCopy.transform);
                childCopy.transform.parentInternal = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Serialized(field))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map, depth + 1));
                    }
                }
            }
        }

        /// <summary>
        /// The stand-in's own state is copied as Unity copies its native state; the project's fields
        /// as Unity serializes them: public or [SerializeField], not [NonSerialized], of a serializable type.
        /// </summary>
        static bool Serialized(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly && field.DeclaringType.Assembly != standIn)
            {
                return false;
            }
            if (field.DeclaringType.Assembly == standIn)
            {
                return !field.IsInitOnly;
            }
            return (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && Serializable(field.FieldType);
        }

        static bool Serializable(Type type)
        {
            // Arrays and lists of arrays or lists pass here, though Unity serializes neither.
            if (type.IsArray)
            {
                return Serializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(type.GetGenericArguments()[0]);
            }
            // Any struct passes here; Unity serializes a project's own struct only when it is
            // marked [Serializable].
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                // A null field of a [Serializable] class stays null; in Unity's copy it holds a
                // new default instance unless the field has [SerializeReference].
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var twin) ? twin : obj;
                case Delegate call:
                    return Retarget(call, map);
                case string _:
                    return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || depth > 12)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == standIn && !(value is IEnumerable))
            {
                return Copy(value, map, depth);
            }
            return value;
        }

        static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            var type = value.GetType();
            bool constructible = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            var copy = constructible ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            // Recording the copy makes two fields that shared one plain object share one copy;
            // Unity copies such objects by value, so each field gets its own unless it has
            // [SerializeReference].
            map[value] = copy;
            CopyFields(value, copy, map, depth);
            return copy;
        }

        /// <summary>A listener on an object of the copied tree calls the copy.</summary>
        static Delegate Retarget(Delegate call, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (var single in call.GetInvocationList())
            {
                var target = single.Target != null && map.TryGetValue(single.Target, out var twin) ? twin : single.Target;
                var copy = target == single.Target ? single : Delegate.CreateDelegate(single.GetType(), target, single.Method);
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}
