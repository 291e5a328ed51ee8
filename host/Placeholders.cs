using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Valdaro.Host
{
	/// <summary>
	/// What a scene or prefab file would hold: blank placeholders for the serialized references that no code sets,
	/// and the values a designer would set, written by field name.
	/// </summary>
	public static class Placeholders
	{
		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Assembly GameAssembly = typeof(Services.GameManager).Assembly;

		private static readonly Dictionary<Type, Action<Component>> Designs = new Dictionary<Type, Action<Component>>();

		/// <summary>
		/// What the designer set on every component of the type beyond its blank references (parents, siblings,
		/// lists); runs after the component's references are filled.
		/// </summary>
		public static void Design<T>(Action<T> design) where T : Component
		{
			Designs[typeof(T)] = c => design((T)c);
		}

		/// <summary>
		/// A new GameObject under the parent; a UI object (with a RectTransform) when the parent is one.
		/// </summary>
		public static GameObject Create(string name, Transform parent = null, bool ui = false)
		{
			var go = ui || parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			return go;
		}

		/// <summary>
		/// A new child GameObject with the component, its own references filled.
		/// </summary>
		public static T Add<T>(Transform parent, string name = null) where T : Component
		{
			return (T)Add(typeof(T), parent, name ?? typeof(T).Name);
		}

		public static Component Add(Type type, Transform parent, string name)
		{
			var go = Create(name, parent);
			var component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
			Fill(component);
			return component;
		}

		/// <summary>
		/// Adds the component to the GameObject (or finds it there) and fills its references.
		/// </summary>
		public static T On<T>(GameObject go) where T : Component
		{
			var component = go.GetComponent<T>();
			if (component == null)
			{
				component = go.AddComponent<T>();
			}
			Fill(component);
			return component;
		}

		/// <summary>
		/// Inserts a new parent between the transform and its parent and returns it (for the code that looks at a parent).
		/// </summary>
		public static GameObject Wrap(Component child, string name = null)
		{
			var oldParent = child.transform.parent;
			var parent = Create(name ?? child.name + "Root", oldParent, child.transform is RectTransform);
			child.transform.SetParent(parent.transform, false);
			return parent;
		}

		public static void Set(object target, string fieldName, object value)
		{
			FindField(target.GetType(), fieldName).SetValue(target, value);
		}

		public static T Get<T>(object target, string fieldName)
		{
			return (T)FindField(target.GetType(), fieldName).GetValue(target);
		}

		/// <summary>
		/// Runs a method the designer ran in the editor (a context-menu command, Reset).
		/// </summary>
		public static void Invoke(object target, string method)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
		}

		private static FieldInfo FindField(Type type, string fieldName)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var field = t.GetField(fieldName, InstanceFields);
				if (field != null)
				{
					return field;
				}
			}
			throw new MissingFieldException(type.Name, fieldName);
		}

		/// <summary>
		/// For each null serialized field of the component (and of the serializable classes it holds): a child with
		/// that component, a blank art asset, an empty list or an empty serializable object.
		/// </summary>
		public static void Fill(Component component)
		{
			Fill(component, 0);
		}

		private static void Fill(Component component, int depth)
		{
			if (component.GetType().Assembly != GameAssembly)
			{
				return;
			}
			Fill(component, component.transform, depth);
			if (Designs.TryGetValue(component.GetType(), out var design))
			{
				design(component);
			}
		}

		/// <summary>
		/// Fills a serializable object held by a component, its placeholders going under the owner.
		/// </summary>
		public static void Fill(object target, Transform owner)
		{
			Fill(target, owner, 0);
		}

		private static void Fill(object target, Transform owner, int depth)
		{
			for (var type = target.GetType(); type != null && type.Assembly == GameAssembly; type = type.BaseType)
			{
				foreach (var field in type.GetFields(InstanceFields))
				{
					if (IsSerialized(field))
					{
						FillField(target, field, owner, depth);
					}
				}
			}
		}

		private static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
			{
				return false;
			}
			return field.IsPublic || field.IsDefined(typeof(SerializeField));
		}

		private static void FillField(object target, FieldInfo field, Transform owner, int depth)
		{
			var type = field.FieldType;
			var value = field.GetValue(target);
			var name = field.Name.TrimStart('_');
			if (typeof(Object).IsAssignableFrom(type))
			{
				// A prefab reference is set by the builder that knows the prefab; an unset one stays unset.
				if (value as Object == null && depth < 4 && !field.Name.EndsWith("Prefab"))
				{
					field.SetValue(target, Blank(type, owner, name, depth));
				}
			}
			else if (type.IsArray)
			{
				var element = type.GetElementType();
				if (IsArt(element) && (value == null || ((Array)value).Length == 0))
				{
					// A few blank pictures where the code picks one by index.
					var art = Array.CreateInstance(element, 4);
					for (var i = 0; i < art.Length; i++)
					{
						art.SetValue(Blank(element, owner, name + i, depth), i);
					}
					field.SetValue(target, art);
				}
				else if (value == null)
				{
					field.SetValue(target, Array.CreateInstance(element, 0));
				}
				else
				{
					FillItems((IList)value, owner, depth);
				}
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (value == null)
				{
					field.SetValue(target, Activator.CreateInstance(type));
				}
				else
				{
					FillItems((IList)value, owner, depth);
				}
			}
			else if (IsSerializableClass(type) && depth < 4)
			{
				if (value == null)
				{
					value = Activator.CreateInstance(type, true);
					field.SetValue(target, value);
				}
				if (type.Assembly == GameAssembly)
				{
					Fill(value, owner, depth + 1);
				}
			}
		}

		private static void FillItems(IList items, Transform owner, int depth)
		{
			foreach (var item in items)
			{
				if (item != null && item.GetType().Assembly == GameAssembly && IsSerializableClass(item.GetType()))
				{
					Fill(item, owner, depth + 1);
				}
			}
		}

		private static bool IsArt(Type type)
		{
			return typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
			       && !typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract;
		}

		private static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false)
			       && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		private static Object Blank(Type type, Transform owner, string name, int depth)
		{
			if (type == typeof(GameObject))
			{
				return Create(name, owner);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				var concrete = Concrete(type);
				if (concrete == null)
				{
					return null;
				}
				var go = Create(name, owner);
				var component = concrete == typeof(Transform) || concrete == typeof(RectTransform) ? go.transform : go.AddComponent(concrete);
				if (component is Button)
				{
					// A button as the editor makes one: its graphic is an image on the same object.
					go.AddComponent<Image>();
				}
				Fill(component, depth + 1);
				return component;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				// Content assets are set by the builders; a missing one stays missing as in the scene.
				return null;
			}
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		private static Type Concrete(Type type)
		{
			if (!type.IsAbstract)
			{
				return type;
			}
			if (type.IsAssignableFrom(typeof(Image)))
			{
				return typeof(Image);
			}
			if (type.IsAssignableFrom(typeof(MeshRenderer)))
			{
				return typeof(MeshRenderer);
			}
			if (type.IsAssignableFrom(typeof(HorizontalLayoutGroup)))
			{
				return typeof(HorizontalLayoutGroup);
			}
			return null;
		}
	}
}
