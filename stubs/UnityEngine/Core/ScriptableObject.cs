// Stand-in for the Unity engine: ScriptableObject (data assets; Awake/OnEnable on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateBare(type);
            SendCreated(so);
            return so;
        }

        internal static ScriptableObject CreateBare(Type type)
        {
            // Activator throws here for an abstract type or one that is not a ScriptableObject,
            // while Unity returns null and logs.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerialRules.FillEmpty(so);
            return so;
        }

        internal static void SendCreated(ScriptableObject so)
        {
            PlayerLoop.Send(so, "Awake");
            PlayerLoop.Send(so, "OnEnable");
        }
    }
}
