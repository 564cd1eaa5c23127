/*
 * Serializes EasyNetQ message bodies as UTF-8 JSON through Json.NET, using shared settings that
 * keep object identity and runtime types. Both directions build a serializer per call from those
 * settings. The non-generic deserializer turns the type name into a Type through the injected type
 * name serializer before reading.
 */
using System;
using System.IO;
using System.Text;
using EasyNetQ;
using Newtonsoft.Json;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class EasyNetqTreeJsonSerializer : ISerializer
    {
        /// <summary>
        /// PreserveReferencesHandling.Objects writes $id/$ref markers, so shared or cyclic objects
        /// round-trip as one instance. TypeNameHandling.Auto adds $type only where the runtime type
        /// differs from the declared one.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        };

        /// <summary>
        /// No BOM is written, so the payload bytes begin directly with the JSON text.
        /// </summary>
        private static readonly UTF8Encoding Utf8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        private readonly ITypeNameSerializer _typeNameSerializer;

        public EasyNetqTreeJsonSerializer(ITypeNameSerializer typeNameSerializer)
        {
            Preconditions.CheckNotNull(typeNameSerializer, nameof(typeNameSerializer));

            _typeNameSerializer = typeNameSerializer;
        }

        public byte[] MessageToBytes<T>(T message) where T : class
        {
            Preconditions.CheckNotNull(message, nameof(message));

            using (var memoryStream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(memoryStream, Utf8Encoding))
                {
                    using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
                    {
                        var serializer = JsonSerializer.CreateDefault(SerializerSettings);

                        serializer.Serialize(jsonWriter, message);
                        // Flushing pushes text buffered in the JSON writer and the StreamWriter
                        // into the stream; without it, ToArray could return truncated JSON.
                        jsonWriter.Flush();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        public T BytesToMessage<T>(byte[] bytes)
        {
            Preconditions.CheckNotNull(bytes, nameof(bytes));

            using (var memoryStream = new MemoryStream(bytes))
            {
                using (StreamReader sr = new StreamReader(memoryStream, Utf8Encoding))
                {
                    using (JsonReader jsonReader = new JsonTextReader(sr))
                    {
                        var serializer = JsonSerializer.CreateDefault(SerializerSettings);

                        return serializer.Deserialize<T>(jsonReader);
                    }
                }
            }
        }

        public object BytesToMessage(string typeName, byte[] bytes)
        {
            Preconditions.CheckNotNull(typeName, nameof(typeName));
            Preconditions.CheckNotNull(bytes, nameof(bytes));

            using (var memoryStream = new MemoryStream(bytes))
            {
                using (StreamReader sr = new StreamReader(memoryStream, Utf8Encoding))
                {
                    using (JsonReader jsonReader = new JsonTextReader(sr))
                    {
                        var serializer = JsonSerializer.CreateDefault(SerializerSettings);

                        // Both sides must use compatible type name serializers, or the name cannot
                        // map back to the sent type.
                        var type = _typeNameSerializer.DeSerialize(typeName);

                        return serializer.Deserialize(jsonReader, type);
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException carrying the parameter name.
        /// </summary>
        internal class Preconditions
        {
            public static void CheckNotNull(object o, string name)
            {
                if (o == null)
                {
                    throw new ArgumentNullException(name);
                }
            }
        }
    }
}
