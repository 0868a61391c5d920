/*
 * Dictionary that XmlSerializer can read and write, as a root element holding one <item> per entry
 * with <key> and <value> children. Each key and value is written by its own XmlSerializer for its
 * type. ReadXml adds entries to whatever the dictionary already holds.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PELVOTO
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>  : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }
             
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty root element has no end tag, so reading stops right after it is consumed.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            // Reads items until the root's closing tag, which the final ReadEndElement consumes.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // A repeated key makes Add throw, which stops the whole read.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so the NodeType check sees the next element or
                // the end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }
        
        /// <summary>
        /// Writes only the items; the serializer calling it writes the root element around them.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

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
