// Stand-in for AbCommons, the maker's shared library, which can't be had here: only what AbSettingsKeeper calls.
using System;
using System.IO;
using System.Xml.Serialization;

namespace AbCommons.Serialization
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Writes the object to the file as XML, replacing what the file held.
        /// </summary>
        /// <returns>True once the object is written.</returns>
        public static Boolean Serialize(Object obj, String path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
            return true;
        }

        /// <summary>
        /// Reads an object of the given type from the XML file.
        /// </summary>
        public static Object Deserialize(Type type, String path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }
}
