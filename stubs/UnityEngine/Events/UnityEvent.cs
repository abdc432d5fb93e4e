// Stand-in for Unity's UnityEvent (persistent calls set by a layout, and runtime listeners), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        readonly List<(Object target, MethodInfo method, object[] args)> persistent = new List<(Object, MethodInfo, object[])>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// List.Remove drops only the first matching listener here, while Unity's RemoveListener
        /// removes every registration of the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (var (target, method, args) in persistent.ToArray())
                if (target) method.Invoke(target, args);
            foreach (var l in listeners.ToArray()) l();
        }

        internal void AddPersistent(Object target, MethodInfo method, object[] args) => persistent.Add((target, method, args));

        // Instantiate copies the persistent calls, pointing targets inside the copied tree at the copies.
        internal UnityEvent Clone(Func<Object, Object> remap)
        {
            var copy = new UnityEvent();
            foreach (var (target, method, args) in persistent) copy.persistent.Add((remap(target), method, args));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
