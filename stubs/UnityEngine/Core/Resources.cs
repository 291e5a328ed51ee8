// Stand-in for the Unity engine: Resources (assets the host registers, else JSON files under Resources.Root read
// with Unity's field rules; a string where an asset is expected names another asset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();

        private static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore
        });

        /// <summary>Not part of Unity: the folder of the JSON assets.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Not part of Unity: the host registers prefabs and other assets; a GameObject becomes a prefab.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                go._isPrefab = true;
            }
            _registered.TryGetValue(path, out Object old);
            _registered[path] = asset;
            if (old is GameObject replaced && old != asset && !_registered.ContainsValue(old))
            {
                PlayerLoop.DestroyNow(replaced);
            }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (_registered.TryGetValue(path, out Object reg) && reg != null)
            {
                if (type.IsInstanceOfType(reg))
                {
                    return reg;
                }
                return reg is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
            }
            if (_cache.TryGetValue((path, type), out Object cached) && cached != null)
            {
                return cached;
            }
            string file = Path.Combine(Root, path + ".json");
            // Prefabs and components are never read from JSON: without a registration, such a
            // request gives null, whereas Unity loads prefabs from its Resources folders.
            if (!File.Exists(file) || type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                return null;
            }
            Object asset = type.IsSubclassOf(typeof(ScriptableObject))
                ? ScriptableObject.CreateBare(type)
                : (Object)SerialRules.New(type);
            asset.name = Path.GetFileName(path);
            // The cache key includes the requested type, so one file loaded as two different types
            // yields two separate objects, where Unity returns the same asset for both.
            _cache[(path, type)] = asset;
            using (var reader = new JsonTextReader(new StreamReader(file)))
            {
                _serializer.Populate(reader, asset);
            }
            if (asset is ScriptableObject so)
            {
                ScriptableObject.SendCreated(so);
            }
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { _load = () => Load(path, type) };
            request._tryFinish = op =>
            {
                ((ResourceRequest)op).Load();
                return true;
            };
            PlayerLoop.AddAsync(request);
            return request;
        }

        internal static void ClearCache() => _cache.Clear();

        /// <summary>An asset named in JSON: registered, else a JSON resource, else a blank placeholder (art).</summary>
        internal static Object Resolve(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Object found = Load(path, type);
            if (found != null)
            {
                return found;
            }
            if (_cache.TryGetValue((path, type), out Object cached))
            {
                return cached;
            }
            if (type.IsAbstract || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                Debug.LogWarning($"Resources: no asset '{path}' of type {type.Name}");
                return null;
            }
            Object placeholder = type.IsSubclassOf(typeof(ScriptableObject))
                ? ScriptableObject.CreateInstance(type)
                : (Object)SerialRules.New(type);
            placeholder.name = Path.GetFileName(path);
            _cache[(path, type)] = placeholder;
            return placeholder;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            private static readonly AssetReferenceConverter _assetRef = new AssetReferenceConverter();

            private static bool IsUnityShaped(Type t) => typeof(Object).IsAssignableFrom(t) || SerialRules.IsSerializableClass(t);

            // A library that is also a collection of its items is still read as an object of fields.
            protected override JsonContract CreateContract(Type objectType) =>
                IsUnityShaped(objectType) && !objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string)
                    ? CreateObjectContract(objectType)
                    : base.CreateContract(objectType);

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                IsUnityShaped(objectType) ? SerialRules.Fields(objectType).Cast<MemberInfo>().ToList() : base.GetSerializableMembers(objectType);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo f && IsUnityShaped(f.DeclaringType))
                {
                    p.PropertyName = f.Name;
                    p.Readable = true;
                    p.Writable = true;
                    p.Ignored = false;
                }
                Type t = p.PropertyType;
                Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && typeof(IList).IsAssignableFrom(t) ? t.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(t))
                {
                    p.Converter = _assetRef;
                }
                else if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    p.ItemConverter = _assetRef;
                }
                return p;
            }
        }

        private sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                switch (reader.TokenType)
                {
                    case JsonToken.String:
                        return Resolve((string)reader.Value, objectType);
                    case JsonToken.StartObject when !objectType.IsAbstract && !typeof(Component).IsAssignableFrom(objectType)
                        && objectType != typeof(GameObject):
                        Object inline = objectType.IsSubclassOf(typeof(ScriptableObject))
                            ? ScriptableObject.CreateBare(objectType)
                            : (Object)SerialRules.New(objectType);
                        serializer.Populate(reader, inline);
                        if (inline is ScriptableObject so)
                        {
                            ScriptableObject.SendCreated(so);
                        }
                        return inline;
                    default:
                        reader.Skip();
                        return null;
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(((Object)value).name);
        }
    }
}
