// Stand-in for the Unity engine (UnityEngine): Object, the base of engine objects, with cloning and destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// An engine object: false in a bool context, and equal to null, once destroyed.
    /// </summary>
    public class Object
    {
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)Clone(original, parent);
        public static Object Instantiate(Object original, Transform parent = null) => Clone(original, parent);

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Player.doomed.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Object =>
            Player.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Clones the GameObject (or the component's GameObject) with its components and children; references into
        /// the cloned hierarchy are pointed at the clone's own objects.
        /// </summary>
        private static Object Clone(Object original, Transform parent)
        {
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var tree = root.Tree(true).ToList();
            foreach (var g in tree)
            {
                map[g] = RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
                foreach (var c in g.components)
                    map[c] = Activator.CreateInstance(c.GetType(), true);
            }
            foreach (var pair in map.ToList())
                Copy(pair.Key, pair.Value, map);
            var clone = (GameObject)map[root];
            clone.name = root.name + "(Clone)";
            Player.objects.AddRange(tree.Select(g => (GameObject)map[g]));
            clone.transform.SetParent(parent);
            return (Object)map[original];
        }

        /// <summary>
        /// Copies what Unity serializes: public fields, and every field of the engine's own types, but no
        /// [NonSerialized] or delegate fields.
        /// </summary>
        private static void Copy(object source, object target, Dictionary<object, object> map)
        {
            for (var t = source.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.IsPublic || t.Assembly == typeof(Object).Assembly))
                        f.SetValue(target, Map(f.GetValue(source), map));
        }

        private static object Map(object value, Dictionary<object, object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (var i = 0; i < copy.Length; i++)
                    copy.SetValue(Map(a.GetValue(i), map), i);
                return copy;
            }
            var t = value?.GetType();
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list)
                    copy.Add(Map(item, map));
                return copy;
            }
            // Structs and [Serializable] classes of the game or the engine are copied member by member.
            if (t == null || t.IsPrimitive || t.IsEnum || !t.IsValueType && (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly))
                return value;
            var clone = t.IsValueType ? value : memberwiseClone.Invoke(value, null);
            Copy(value, clone, map);
            return clone;
        }
    }
}
