using System.IO;
using System.Xml.Serialization;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <summary>
    /// New sections and copies of layout elements.
    /// </summary>
    internal static class BaseElementExtensions
    {
        /// <summary>
        /// A new empty element of the type of the (possibly null) receiver.
        /// </summary>
        public static T New<T>(this T @this) where T : BaseElement, new()
        {
            return new T();
        }

        /// <summary>
        /// A new empty element of the type of the (possibly null) receiver, belonging to doc.
        /// </summary>
        public static T New<T>(this T @this, CacheDoc doc) where T : BaseElement, new()
        {
            var element = new T();
            element.Init(doc);
            return element;
        }

        /// <summary>
        /// A deep copy made through the element's XML form; it belongs to the same document.
        /// </summary>
        public static T Copy<T>(this T @this) where T : BaseElement
        {
            var serializer = new XmlSerializer(@this.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, @this);
                stream.Position = 0;
                var copy = (T)serializer.Deserialize(stream);
                copy.Init(@this.CacheDoc);
                return copy;
            }
        }

        /// <summary>
        /// The copy that ICloneable.Clone gives, typed as the element.
        /// </summary>
        public static T Clone<T>(this T @this) where T : BaseElement
        {
            return @this.Copy();
        }
    }
}
