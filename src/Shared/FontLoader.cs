/*
 * Deserializes a FontFile from the XML file at the given path and closes the reader when Load
 * returns. Malformed XML makes Deserialize throw.
 */
using System.IO;
using System.Xml.Serialization;

namespace Shared
{
    public class FontLoader
    {
        public static FontFile Load(string filename)
        {
            // Load from XML into a file
            XmlSerializer serializer = new XmlSerializer(typeof(FontFile));
            using TextReader textReader = new StreamReader(filename);
            return (FontFile)serializer.Deserialize(textReader);
        }
    }
}
