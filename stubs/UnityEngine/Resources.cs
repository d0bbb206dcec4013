// Stand-in for the Unity engine's Resources: each *.json under Resources/<path>/ beside the program is
// read, in name order, into a new asset. Prefabs are written inline as
// {"name", "tag", "position", "rotation" (euler), "components": [{"type", fields...}], "children": [...]};
// a field that refers to an object of the prefab gives that object's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(folder))
            {
                return new T[0];
            }

            var options = new JsonDocumentOptions {CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true};
            return Directory.GetFiles(folder, "*.json")
                .OrderBy(Path.GetFileName, StringComparer.Ordinal)
                .Select(file =>
                {
                    using var document = JsonDocument.Parse(File.ReadAllText(file), options);
                    var asset = (T) new AssetReader(file).Read(typeof(T), document.RootElement);
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    return asset;
                })
                .ToArray();
        }
    }

    internal sealed class AssetReader
    {
        private readonly string _file;

        /// <summary>
        /// References by name, set once the prefab that holds them is complete.
        /// </summary>
        private readonly List<(string name, Type type, Action<object> set)> _links = new List<(string, Type, Action<object>)>();

        public AssetReader(string file)
        {
            _file = file;
        }

        public object Read(Type type, JsonElement json)
        {
            if (json.ValueKind == JsonValueKind.Null)
            {
                return null;
            }

            if (type == typeof(int)) return json.GetInt32();
            if (type == typeof(uint)) return json.GetUInt32();
            if (type == typeof(float)) return json.GetSingle();
            if (type == typeof(double)) return json.GetDouble();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type == typeof(string)) return json.GetString();
            if (type.IsEnum)
            {
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            }

            if (type == typeof(Vector3)) return new Vector3(Number(json, "x"), Number(json, "y"), Number(json, "z"));
            if (type == typeof(Vector2)) return new Vector2(Number(json, "x"), Number(json, "y"));
            if (type == typeof(Color)) return new Color(Number(json, "r"), Number(json, "g"), Number(json, "b"), Number(json, "a", 1f));
            if (type == typeof(AnimationCurve))
            {
                var keys = json.ValueKind == JsonValueKind.Array ? json : json.GetProperty("keys");
                return new AnimationCurve((Keyframe[]) Read(typeof(Keyframe[]), keys));
            }

            if (type.IsArray || Serializer.IsList(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = json.EnumerateArray().ToList();
                var list = type.IsArray ? (IList) Array.CreateInstance(element, items.Count) : (IList) Serializer.NewInstance(type);
                for (var i = 0; i < items.Count; i++)
                {
                    var index = i;
                    var value = ReadOrLink(element, items[i], x => list[index] = x);
                    if (type.IsArray)
                    {
                        list[i] = value;
                    }
                    else
                    {
                        list.Add(value);
                    }
                }

                return list;
            }

            if (type == typeof(GameObject))
            {
                var prefab = Prefab(json);
                ResolveLinks(prefab);
                return prefab;
            }

            var instance = Serializer.NewInstance(type);
            Fill(instance, json);
            return instance;
        }

        private object ReadOrLink(Type type, JsonElement json, Action<object> set)
        {
            if (typeof(Object).IsAssignableFrom(type) && json.ValueKind == JsonValueKind.String)
            {
                _links.Add((json.GetString(), type, set));
                return null;
            }

            return Read(type, json);
        }

        private static float Number(JsonElement json, string name, float fallback = 0f) =>
            json.TryGetProperty(name, out var value) ? value.GetSingle() : fallback;

        /// <summary>
        /// Sets each named field from the JSON, then gives the fields left null their defaults.
        /// </summary>
        private void Fill(object target, JsonElement json, params string[] skip)
        {
            var fields = Serializer.Fields(target.GetType()).ToList();
            foreach (var property in json.EnumerateObject().Where(x => !skip.Contains(x.Name)))
            {
                // A JSON property that matches no serialized field throws here, unlike Unity,
                // which drops saved data for fields the class does not have.
                var field = fields.FirstOrDefault(x => x.Name == property.Name)
                            ?? throw new InvalidDataException($"{_file}: {target.GetType().Name} has no field '{property.Name}'");
                field.SetValue(target, ReadOrLink(field.FieldType, property.Value, x => field.SetValue(target, x)));
            }

            Serializer.FillDefaults(target);
        }

        private GameObject Prefab(JsonElement json)
        {
            var gameObject = new GameObject(json.GetProperty("name").GetString(), true);
            if (json.TryGetProperty("tag", out var tag))
            {
                gameObject.tag = tag.GetString();
            }

            if (json.TryGetProperty("position", out var position))
            {
                gameObject.transform.localPosition = (Vector3) Read(typeof(Vector3), position);
            }

            if (json.TryGetProperty("rotation", out var rotation))
            {
                gameObject.transform.localRotation = Quaternion.Euler((Vector3) Read(typeof(Vector3), rotation));
            }

            if (json.TryGetProperty("components", out var components))
            {
                foreach (var item in components.EnumerateArray())
                {
                    var typeName = item.GetProperty("type").GetString();
                    var type = AppDomain.CurrentDomain.GetAssemblies()
                                   .Select(x => x.GetType(typeName))
                                   .FirstOrDefault(x => x != null)
                               ?? throw new InvalidDataException($"{_file}: no component type '{typeName}'");
                    Fill(gameObject.AddComponent(type), item, "type");
                }
            }

            if (json.TryGetProperty("children", out var children))
            {
                foreach (var item in children.EnumerateArray())
                {
                    Prefab(item).transform.SetParent(gameObject.transform, false);
                }
            }

            return gameObject;
        }

        private void ResolveLinks(GameObject prefab)
        {
            var objects = prefab.SelfAndDescendants().ToList();
            foreach (var (name, type, set) in _links)
            {
                // A link goes to the first object in the prefab with that name, so objects sharing
                // a name cannot be told apart, unlike Unity, which keeps references by object
                // identity.
                var holder = objects.FirstOrDefault(x => x.name == name)
                             ?? throw new InvalidDataException($"{_file}: no object '{name}' in prefab '{prefab.name}'");
                set(type == typeof(GameObject) ? holder : (object) holder.GetComponent(type));
            }

            _links.Clear();
        }
    }
}
