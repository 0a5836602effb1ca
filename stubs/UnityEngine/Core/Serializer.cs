// Stand-in for the Unity engine: the serialization that AddComponent and Instantiate go through (headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        // Public fields and [SerializeField] ones, those of the base classes included.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            return _fields[type] = list.ToArray();
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // The editor leaves no serialized list, array, [Serializable] class or string null.
        internal static void InitializeFields(object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                object value = NewEmpty(f.FieldType);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object NewEmpty(Type t)
        {
            if (t == typeof(string)) return string.Empty;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (IsSerializableClass(t))
            {
                object value = Activator.CreateInstance(t, true);
                InitializeFields(value);
                return value;
            }
            return null;
        }

        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            World.BeginBatch();
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source.transform, null, map).gameObject;
                clone._name = source._name + "(Clone)";
                clone.transform.m_LocalPosition = source.transform.position;
                clone.transform.m_LocalRotation = source.transform.rotation;
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            }
            finally
            {
                World.EndBatch();
            }
            return map[original];
        }

        static Transform CloneHierarchy(Transform src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject sgo = src.gameObject;
            var go = new GameObject(sgo._name);
            go._activeSelf = sgo._activeSelf;
            go.tag = sgo.tag;
            go.layer = sgo.layer;
            Transform t = go.transform;
            t.m_LocalPosition = src.m_LocalPosition;
            t.m_LocalRotation = src.m_LocalRotation;
            t.m_LocalScale = src.m_LocalScale;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            map[sgo] = go;
            map[src] = t;
            foreach (Component c in sgo._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src._children)
                if (!child._gameObject._destroyed) CloneHierarchy(child, t, map);
            foreach (Component c in go._components)
                if (!(c is Transform)) World.ComponentAdded(c);
            return t;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
        }

        // References to objects inside the copied hierarchy point at the copies; [Serializable]
        // values and lists are copied deep.
        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null)
                return NewEmpty(type);
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type vt = value.GetType();
            if (vt.IsArray)
            {
                var src = (Array)value;
                Array arr = Array.CreateInstance(vt.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), vt.GetElementType(), map), i);
                return arr;
            }
            if (IsList(vt))
            {
                var list = (IList)Activator.CreateInstance(vt);
                Type et = vt.GetGenericArguments()[0];
                foreach (object item in (IList)value) list.Add(Copy(item, et, map));
                return list;
            }
            if (IsSerializableClass(vt))
            {
                object copy = Activator.CreateInstance(vt, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
