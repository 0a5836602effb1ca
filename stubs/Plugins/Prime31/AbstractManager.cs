// Stand-in for the Prime31 plug-ins' managers: each raises its plug-in's answers on a frame after
// the call, from its Update, on an object made on first use and kept across loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public abstract class AbstractManager<T> : MonoBehaviour where T : AbstractManager<T>
    {
        private static T _instance;
        // Each answer with the frame it was asked on.
        private static readonly List<KeyValuePair<int, Action>> _queue = new List<KeyValuePair<int, Action>>();

        internal static void Post(Action raise)
        {
            if (_instance == null)
            {
                GameObject holder = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<T>();
            }
            _queue.Add(new KeyValuePair<int, Action>(Time.frameCount, raise));
        }

        // For a fresh engine: no answers waiting, no manager object.
        protected static void Forget()
        {
            _queue.Clear();
            _instance = null;
        }

        private void Update()
        {
            List<KeyValuePair<int, Action>> due = _queue.FindAll(entry => entry.Key < Time.frameCount);
            _queue.RemoveAll(entry => entry.Key < Time.frameCount);
            foreach (KeyValuePair<int, Action> entry in due)
            {
                try
                {
                    entry.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
