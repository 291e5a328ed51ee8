// Stand-in for the Unity engine: Instantiate, a deep copy of a GameObject tree whose inner references point at the copies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldStays, pos, rot);
                case Component c:
                    GameObject copy = CloneTree(c.gameObject, parent, worldStays, pos, rot);
                    return copy._components[c.gameObject._components.IndexOf(c)];
                default:
                    Object clone = original is ScriptableObject
                        ? ScriptableObject.CreateBare(original.GetType())
                        : (Object)SerialRules.New(original.GetType());
                    SerialRules.CopyFields(original, clone, o => o);
                    clone.name = original.name + "(Clone)";
                    if (clone is ScriptableObject so)
                    {
                        ScriptableObject.SendCreated(so);
                    }
                    return clone;
            }
        }

        private static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            PlayerLoop.BeginDefer();
            try
            {
                var map = new Dictionary<Object, Object>();
                var pairs = new List<KeyValuePair<Component, Component>>();
                GameObject root = CopyObject(src, map, pairs);
                Func<Object, Object> remap = o => map.TryGetValue(o, out Object m) ? m : o;
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    SerialRules.CopyFields(p.Key, p.Value, remap);
                    if (p.Key is Behaviour b)
                    {
                        ((Behaviour)p.Value)._enabled = b._enabled;
                    }
                }
                root.name = src.name + "(Clone)";
                Transform t = root.transform;
                if (pos.HasValue)
                {
                    if (parent != null)
                    {
                        t.SetParent(parent, false);
                    }
                    t.position = pos.Value;
                    t.rotation = rot.Value;
                }
                else
                {
                    if (parent == null || worldStays)
                    {
                        t.localPosition = src.transform.position;
                        t.localRotation = src.transform.rotation;
                        t.localScale = src.transform.lossyScale;
                    }
                    if (parent != null)
                    {
                        t.SetParent(parent, worldStays);
                    }
                }
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    PlayerLoop.ComponentAdded(p.Value);
                }
                return root;
            }
            finally
            {
                PlayerLoop.EndDefer();
            }
        }

        private static GameObject CopyObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.transform;
            var go = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go._activeSelf = src._activeSelf;
            go.tag = src.tag;
            map[src] = go;
            Transform t = go.transform;
            map[st] = t;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.anchorMin = sr.anchorMin;
                r.anchorMax = sr.anchorMax;
                r.pivot = sr.pivot;
                r.sizeDelta = sr.sizeDelta;
                r.anchoredPosition = sr.anchoredPosition;
            }
            t._localPosition = st._localPosition;
            t._localRotation = st._localRotation;
            t._localScale = st._localScale;
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = go.AttachNew(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st._children)
            {
                GameObject childCopy = CopyObject(child._gameObject, map, pairs);
                childCopy.transform._parent = t;
                t._children.Add(childCopy.transform);
            }
            return go;
        }
    }
}
