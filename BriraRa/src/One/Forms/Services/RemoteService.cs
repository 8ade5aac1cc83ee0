/*
 * Base for the HTTP API clients. It holds the service base URL and one shared Newtonsoft.Json
 * configuration that writes camelCase names, fills properties that have non-public setters, and
 * resolves "$type" names only against a fixed list of response types. Subclasses serialize
 * requests through SerializeObject, which omits type names, and read replies through
 * DeserializeObject, which honours them.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using LorleTec.Core.Net;

namespace One.Forms.Services
{
    public abstract class RemoteService
    {
        public const string ServiceUrl = "http://www.service-host.example/api";

        #region OneContractResolver class
        /// <summary>
        /// Makes properties writable when they have a setter of any visibility, so properties with
        /// private set are filled during deserialization. Properties with no setter at all stay
        /// read-only.
        /// </summary>
        private class OneContractResolver : CamelCasePropertyNamesContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                JsonProperty jsonProperty = base.CreateProperty(member, memberSerialization);
                // GetSetMethod(true) also returns non-public setters, so the check is true for any
                // property that has a setter.
                if (!jsonProperty.Writable) {
                    if (member is PropertyInfo pi) {
                        bool hasNotPublicSetter = pi.GetSetMethod(true) != null;
                        jsonProperty.Writable = hasNotPublicSetter;
                    }
                }
                return jsonProperty;
            }
        }
        #endregion
        #region OneSerializationBinder class
        /// <summary>
        /// Writes full type and assembly names when serializing. When deserializing, it accepts
        /// only the three exact type names below and ignores the assembly name.
        /// </summary>
        private class OneSerializationBinder : ISerializationBinder
        {
            public void BindToName(Type serializedType, out string assemblyName, out string typeName) {
                typeName = serializedType.FullName;
                assemblyName = serializedType.Assembly.FullName;
            }

            /// <summary>
            /// Any other type name throws TypeLoadException, which makes deserialization of that
            /// reply fail.
            /// </summary>
            public Type BindToType(string assemblyName, string typeName) {
                switch (typeName) {
                    case "LorleTec.Core.Net.ApiResponse`1[[System.Object, mscorlib]]":
                        return typeof(ApiResponse<object>);
                    case "LorleTec.Core.Net.ApiResponse`1[[System.String, mscorlib]]":
                        return typeof(ApiResponse<string>);
                    case "LorleTec.Core.Net.ResponseError":
                        return typeof(ResponseError);
                    default:
                        throw new TypeLoadException($"Tipo '{assemblyName}'-'{typeName}' sconosciuto");
                }
            }
        }
        #endregion

        /// <summary>
        /// Built on the first read of SerializerSettings and reused for every later call.
        /// </summary>
        private static JsonSerializerSettings serializerSettings;
        protected static JsonSerializerSettings SerializerSettings {
            get {
                if (serializerSettings == null) {
                    serializerSettings = new JsonSerializerSettings();
                    serializerSettings.TypeNameHandling = TypeNameHandling.Objects;
                    serializerSettings.SerializationBinder = new OneSerializationBinder();
                    serializerSettings.ContractResolver = new OneContractResolver();
                }
                return serializerSettings;
            }
        }

        /// <summary>
        /// Reading SerializerSettings first guarantees the field exists. Type names are then
        /// switched off on the shared instance just for this call and restored afterwards.
        /// </summary>
        protected static string SerializeObject(object data) {
            var oldTypeMode = SerializerSettings.TypeNameHandling;
            serializerSettings.TypeNameHandling = TypeNameHandling.None;
            string values = JsonConvert.SerializeObject(data, SerializerSettings);
            serializerSettings.TypeNameHandling = oldTypeMode;
            return values;
        }

        protected static T DeserializeObject<T>(string data) {
            return JsonConvert.DeserializeObject<T>(data, SerializerSettings);
        }
    }
}
