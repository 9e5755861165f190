// Stand-in for the engine's JsonUtility (the engine is not in the repository), handed on to
// Newtonsoft.Json with the engine's rules: only fields, the public ones and [SerializeField] ones;
// nested objects only of [Serializable] types; engine objects are not written; a type without a
// parameterless constructor is created without running one.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {

    public static class JsonUtility {

        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings {
            ContractResolver = new FieldContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint) {
            if(obj == null) return string.Empty;
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) {
            if(string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, s_Settings);
        }

        /// <summary>
        /// Reads the JSON's fields into an existing object, such as an asset.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            // A null target makes this return silently, whereas Unity throws ArgumentNullException
            // for it.
            if(string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }

        /// <summary>
        /// A type deriving from UnityEngine.Object is deserialized like any other type here,
        /// whereas Unity throws ArgumentException for it.
        /// </summary>
        public static object FromJson(string json, Type type) {
            if(string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }

        private sealed class FieldContractResolver : DefaultContractResolver {

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
                var members = new List<MemberInfo>();
                foreach(FieldInfo field in Cloner.SerializedFields(objectType, typeof(object))) {
                    if(IsWritten(field.FieldType)) members.Add(field);
                }
                return members;
            }

            private static bool IsWritten(Type type) {
                if(typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)) return false;
                // Every struct counts as written here, whereas Unity writes a field of a
                // user-defined struct only when that struct is marked [Serializable].
                if(type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
                if(type.IsArray) return IsWritten(type.GetElementType());
                if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsWritten(type.GetGenericArguments()[0]);
                return type.IsDefined(typeof(SerializableAttribute), false);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType) {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if(!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                contract.CreatorParameters.Clear();
                contract.OverrideCreator = null;
                return contract;
            }
        }
    }
}
