// Stand-in for Android's Java.Lang (Object) and Android.Runtime (JavaList<T>, GeneratedEnumAttribute, ResourceIdManager)
// namespaces: plain .NET objects, with the value conversions Xamarin offers between .NET values and Java objects.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>Base of the Android objects. Wraps a plain .NET value when one is converted to it (tags, adapter items).</summary>
    public class Object : IDisposable
    {
        internal object Value { get; }

        public Object() { }
        internal Object(object value) { Value = value; }

        internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Object(value);
        internal static object Unwrap(Object o) => o == null ? null : o.Value ?? o;

        public override string ToString() => Value != null ? Value.ToString() : base.ToString();
        public override bool Equals(object obj) => Value != null && obj is Object o ? Equals(Value, o.Value) : base.Equals(obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();

        /// <summary>Xamarin frees the Java peer here; these objects have none.</summary>
        public void Dispose() { }

        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(long value) => new Object(value);
        public static explicit operator int(Object o) => Convert.ToInt32(o.Value);
    }
}

namespace Android.Runtime
{
    /// <summary>Marks a parameter whose int constants Xamarin turned into an enum; nothing to do at run time.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Xamarin renumbers library resource ids here; the app's generated ids are final, so nothing changes.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    /// <summary>A list shared with Java code; here a plain list.</summary>
    public class JavaList<T> : Java.Lang.Object
    {
        readonly List<T> items = new List<T>();

        public T this[int index] => items[index];
        public int Count => items.Count;
        public int Size() => items.Count;
        public Java.Lang.Object Get(int location) => Java.Lang.Object.Wrap(items[location]);
        public void Add(T item) => items.Add(item);
        public bool Remove(T item) => items.Remove(item);
    }
}
