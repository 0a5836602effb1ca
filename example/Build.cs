using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// What the editor did when the scenes and prefabs were made: objects placed in a hierarchy,
    /// components added, serialized fields filled in.
    /// </summary>
    static class Build
    {
        public static GameObject Node(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        public static GameObject Node(string name) { return Node(name, null, Vector3.zero); }

        public static GameObject Node(string name, Transform parent) { return Node(name, parent, Vector3.zero); }

        public static GameObject Node(string name, GameObject parent) { return Node(name, parent.transform, Vector3.zero); }

        // A component with its serialized fields set, given as name and value pairs.
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            Set(component, fields);
            return component;
        }

        public static void Set(object target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        }

        public static Renderer Look(GameObject go, Material material)
        {
            Renderer r = go.AddComponent<Renderer>();
            r.sharedMaterial = material;
            return r;
        }

        // Particles show nothing in the picture.
        public static ParticleSystem Particles(GameObject go)
        {
            ParticleSystem p = go.AddComponent<ParticleSystem>();
            Renderer r = Look(go, new Material(go.name));
            r.enabled = false;
            return p;
        }

        public static Color Rgb(int rgb) { return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f); }
    }
}
