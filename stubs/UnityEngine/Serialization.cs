// Stand-in for the Unity engine's serializer: which fields are serialized, the defaults it gives to
// fields left null, and Instantiate's deep copy with references inside the copy pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nesting stops after eight levels of serializable classes, since depth counts from 0 and
        /// only a depth above 7 stops it; Unity's own limit is 10 levels.
        /// </summary>
        private const int MaxDepth = 7;

        /// <summary>
        /// Public or [SerializeField] instance fields of the type and its bases, as Unity saves them.
        /// </summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unlike Unity, the field's type is not checked here, so public fields of
                    // types Unity cannot save, such as a Dictionary, are listed too.
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        yield return field;
                    }
                }
            }
        }

        internal static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && !type.IsGenericType && type != typeof(string) &&
            !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) &&
            type.IsDefined(typeof(SerializableAttribute), false) &&
            !(type.Namespace ?? string.Empty).StartsWith("System");

        internal static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        internal static object NewInstance(Type type) => Activator.CreateInstance(type, true);

        /// <summary>
        /// Gives each serialized field left null an empty array or list, an empty string or a new
        /// instance of its serializable class, and goes on into those classes.
        /// </summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (target == null || depth > MaxDepth)
            {
                return;
            }

            foreach (var field in Fields(target.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(target);
                if (value == null)
                {
                    if (type.IsArray)
                    {
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    }
                    else if (IsList(type))
                    {
                        value = NewInstance(type);
                    }
                    else if (type == typeof(string))
                    {
                        value = string.Empty;
                    }
                    else if (IsSerializableClass(type))
                    {
                        value = NewInstance(type);
                    }

                    field.SetValue(target, value);
                }

                if (value != null && IsSerializableClass(type))
                {
                    FillDefaults(value, depth + 1);
                }
            }
        }

        /// <summary>
        /// Copies the serialized fields of one object onto another of the same type.
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var field in Fields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map, depth));
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object reference:
                    return map.TryGetValue(reference, out var copy) ? copy : reference;
                case Array array:
                    var element = array.GetType().GetElementType();
                    var newArray = Array.CreateInstance(element, array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), element, map, depth), i);
                    }

                    return newArray;
            }

            var valueType = value.GetType();
            if (IsList(valueType))
            {
                var list = (IList) NewInstance(valueType);
                var element = valueType.GetGenericArguments()[0];
                foreach (var item in (IList) value)
                {
                    list.Add(CopyValue(item, element, map, depth));
                }

                return list;
            }

            if (IsSerializableClass(valueType))
            {
                if (depth > MaxDepth)
                {
                    return null;
                }

                var instance = NewInstance(valueType);
                CopyFields(value, instance, map, depth + 1);
                return instance;
            }

            // Strings and values copy as they are; a type Unity cannot save is left to the copy's own
            // constructor.
            return valueType.IsValueType || value is string ? value : null;
        }
    }

    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            switch (original)
            {
                case GameObject gameObject:
                    return (T) (Object) Copy(gameObject, parent, out _);
                case Component component:
                    Copy(component.gameObject, parent, out var map);
                    return (T) map[component];
                default:
                    var copy = (T) Serializer.NewInstance(original.GetType());
                    Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
                    copy.name = original.name + "(Clone)";
                    return copy;
            }
        }

        private static GameObject Copy(GameObject original, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var root = Shell(original, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    Serializer.CopyFields(source, pair.Value, map);
                }
            }

            root.name = original.name + "(Clone)";
            root.transform.SetParent(parent, false);
            var inScene = parent == null || parent.gameObject.InScene;
            var objects = root.SelfAndDescendants().ToList();
            if (inScene)
            {
                foreach (var item in objects)
                {
                    item.isAsset = false;
                    EngineLoop.Register(item);
                }

                foreach (var item in objects.Where(x => x.activeInHierarchy))
                {
                    item.components.ToList().ForEach(EngineLoop.Awaken);
                }
            }

            return root;
        }

        /// <summary>
        /// Makes the objects and empty components of the copy, noting each original's counterpart.
        /// </summary>
        private static GameObject Shell(GameObject original, Dictionary<Object, Object> map)
        {
            var types = original.transform is RectTransform ? new[] {typeof(RectTransform)} : new Type[0];
            var copy = new GameObject(original.name, true, types);
            copy.tag = original.tag;
            if (!original.activeSelf)
            {
                copy.SetActive(false);
            }

            var transform = copy.transform;
            transform.localPosition = original.transform.localPosition;
            transform.localRotation = original.transform.localRotation;
            transform.localScale = original.transform.localScale;
            // Of a RectTransform's layout values, only sizeDelta is carried over here; Unity's
            // copy also keeps its anchors, pivot and anchored position.
            if (original.transform is RectTransform rect)
            {
                ((RectTransform) transform).sizeDelta = rect.sizeDelta;
            }

            map[original] = copy;
            map[original.transform] = transform;
            foreach (var component in original.components.Where(x => !(x is Transform)))
            {
                var instance = (Component) Serializer.NewInstance(component.GetType());
                instance.gameObject = copy;
                copy.components.Add(instance);
                map[component] = instance;
            }

            foreach (var child in original.transform.children)
            {
                Shell(child.gameObject, map).transform.SetParent(transform, false);
            }

            return copy;
        }
    }
}
