// Stand-in for Unity's ScriptableObject, for running the game headless on .NET.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }

        internal override Object CloneObject()
        {
            var copy = CreateInstance(GetType());
            Cloner.CopyFields(this, copy, null);
            copy.name = name + "(Clone)";
            return copy;
        }
    }
}
