/*
 * Exception for mashup load failures; the serialization constructor lets it be rebuilt after being
 * serialized, for example across remoting.
 */
namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    using System;
    using System.Runtime.Serialization;

    [SerializableAttribute()]
    public class MashupLoadException : System.Exception
    {
        public MashupLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public MashupLoadException() { }

        public MashupLoadException(string message)
            : base(message) { }
    }
}
