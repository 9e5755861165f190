// Stand-in for the engine's script attributes (the engine is not in the repository). Only
// SerializeField changes behaviour here: JsonUtility and Instantiate copy the fields it marks.
using System;

namespace UnityEngine {

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public readonly Type[] m_Types;
        public RequireComponent(Type requiredComponent) { m_Types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Types = new[] { requiredComponent, requiredComponent2 }; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute {
        public readonly int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenu : Attribute {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class SpaceAttribute : PropertyAttribute {
        public SpaceAttribute() { }
        /// <summary>
        /// The height is dropped in this stub; Unity keeps it on the attribute.
        /// </summary>
        public SpaceAttribute(float height) { }
    }

    public sealed class MultilineAttribute : PropertyAttribute {
        public MultilineAttribute() { }
        /// <summary>
        /// The line count is dropped in this stub; Unity keeps it on the attribute.
        /// </summary>
        public MultilineAttribute(int lines) { }
    }
}
