/*
 * A Dictionary that XmlSerializer can write and read as a sequence of item elements. Each item
 * wraps a key element and a value element, whose contents come from XmlSerializer instances for
 * TKey and TValue. ReadXml and WriteXml must agree on this layout, so a change to one needs the
 * same change in the other.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GalteRo
{
    /// <summary>
    /// A dictionary implementation that can be serialized.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
            : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// See IXmlSerializable.GetSchema.
        /// </summary>
        /// <returns>Null. As defined by the interface spec.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// See IXmlSerializable.ReadXml.
        /// </summary>
        /// <param name="reader">Xml Reader.</param>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // IsEmptyElement must be read before Read moves past the start tag, because an empty
            // wrapper element has no end tag to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Entries are added to whatever the dictionary already holds, and a key read twice
            // makes Add throw.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so the loop test sees the next item or the
                // closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// See IXmlSerializable.WriteXml.
        /// </summary>
        /// <param name="writer">Xml Writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No wrapper element is written here; the enclosing element comes from the caller, and
            // ReadXml consumes its start and end tags.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
