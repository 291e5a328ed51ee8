// Stand-in for the Unity engine: GameObject (components, activation, hierarchy search).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isPrefab;
        internal Scene _scene;
        private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = SceneManager.SceneForNewObjects;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            PlayerLoop.Register(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => ActiveInTree && !_transform.root._gameObject._isPrefab;

        internal bool ActiveInTree
        {
            get
            {
                if (_destroyed || !_activeSelf)
                {
                    return false;
                }
                Transform p = _transform._parent;
                return p == null || p._gameObject.ActiveInTree;
            }
        }

        [Obsolete("use activeSelf / SetActive")]
        public bool active
        {
            get => activeInHierarchy;
            set => SetActive(value);
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag is
        /// set that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene => _transform.root._gameObject._scene;

        /// <summary>
        /// Only the strings are compared, so a tag that is not defined simply gives false here,
        /// whereas Unity also logs an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            PlayerLoop.ActiveChanged(this, was);
        }

        internal List<Component> ComponentsSnapshot() => new List<Component>(_components);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return _transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = AttachNew(componentType);
            SerialRules.FillEmpty(c);
            PlayerLoop.ComponentAdded(c);
            return c;
        }

        internal Component AttachNew(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = _transform;
            t._gameObject = this;
            t._parent = old._parent;
            t.localPosition = old._localPosition;
            t._localRotation = old._localRotation;
            t._localScale = old._localScale;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = t;
            }
            foreach (Transform child in old._children)
            {
                child._parent = t;
                t._children.Add(child);
            }
            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            _components[0] = t;
            _transform = t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => _components.Where(c => type.IsInstanceOfType(c) && !c._destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            InChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveInTree)
            {
                yield break;
            }
            foreach (Component c in GetComponents(type))
            {
                yield return c;
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                foreach (Component c in child._gameObject.InChildren(type, includeInactive))
                {
                    yield return c;
                }
            }
        }

        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.ActiveInTree)
                {
                    continue;
                }
                foreach (Component c in t._gameObject.GetComponents(type))
                {
                    yield return c;
                }
            }
        }
    }
}
