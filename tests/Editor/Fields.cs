using System;
using System.Reflection;

namespace Tests.Editor {

    /// <summary>
    /// Fills the private fields a scene would fill, as the engine's serializer does.
    /// </summary>
    internal static class Fields {

        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Sets the field of that name on target (a boxed struct works too), looked up through the
        /// base classes; with a Type as target, the static field.
        /// </summary>
        public static T Set<T>(T target, string name, object value) {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : (object)target;
            for(Type t = type; t != null; t = t.BaseType) {
                FieldInfo field = t.GetField(name, Any);
                if(field == null) continue;
                field.SetValue(instance, value);
                return target;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// A serialized struct or class with the given fields, as "m_Name", value pairs.
        /// </summary>
        public static T New<T>(params object[] namesAndValues) {
            object value = Activator.CreateInstance(typeof(T), true);
            for(int i = 0; i < namesAndValues.Length; i += 2) Set(value, (string)namesAndValues[i], namesAndValues[i + 1]);
            return (T)value;
        }
    }
}
