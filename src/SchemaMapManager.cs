using System.IO;
using System.Xml.Serialization;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// Reads a map file.
    /// </summary>
    public static class SchemaMapManager
    {
        /// <summary>
        /// Returns the map read from an XML file whose root element is Targets.
        /// </summary>
        /// <param name="mapname">The filename of the map.</param>
        public static Targets Read(string mapname)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Targets));
            using (StreamReader reader = new StreamReader(mapname))
            {
                return (Targets)serializer.Deserialize(reader);
            }
        }
    }
}
