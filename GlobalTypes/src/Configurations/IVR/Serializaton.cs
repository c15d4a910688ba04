namespace GlobalTypes.Configurations.IVR
{
    /// <summary>
    /// Writes and reads scenario files (IvrConfiguration as XML).
    /// </summary>
    public class Serializaton
    {
        public static bool SerializeObjToXml(object obj, string fileName)
        {
            return XmlObjectSerialization.SerializeObjSettings(fileName, obj);
        }

        /// <summary>
        /// The IvrConfiguration read from the file, or null when it cannot be read.
        /// </summary>
        public static object DeserializeXmlToObj(string fileName)
        {
            return XmlObjectSerialization.DeserializeObjSettings(fileName, typeof(IvrConfiguration));
        }
    }
}
