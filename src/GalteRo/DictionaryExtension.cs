using System;
using System.IO;
using System.Xml.Serialization;

namespace GalteRo
{
    /// <summary>
    /// Turns the saved logins in the settings into dictionaries and back, as the XML text of a
    /// SerializableDictionary.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// An empty or missing text gives an empty dictionary.
        /// </summary>
        public static SerializableDictionary<string, string> parseToStringDictionary(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return new SerializableDictionary<string, string>();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
            using (StringReader reader = new StringReader(text))
            {
                return (SerializableDictionary<string, string>)serializer.Deserialize(reader);
            }
        }

        public static string stringDictionaryToString(SerializableDictionary<string, string> dictionary)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, dictionary);
                return writer.ToString();
            }
        }
    }
}
