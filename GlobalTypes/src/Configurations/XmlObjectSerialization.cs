/*
 * Converts objects to XML files or strings and back with XmlSerializer. The serializer is built
 * from the object's runtime type when writing and from a caller-given Type when reading. Every
 * method swallows all exceptions and signals failure only by its return value: false, null or an
 * empty string.
 */
namespace GlobalTypes.Configurations
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// The XML object serialization.
    /// </summary>
    public class XmlObjectSerialization
    {
        #region Implementation

        #region Public Methods

        /// <summary>
        /// Serilaize the setings object
        /// </summary>
        /// <returns>
        /// The serialize obj settings.
        /// </returns>
        public static bool SerializeObjSettings(string fileName, object obj_settings)
        {
            var result = false;
            try
            {
                // FileMode.Create creates or empties the file before serializing, so a failure
                // midway leaves it empty or partly written while false is returned.
                using (var objStream = new FileStream(fileName, FileMode.Create))
                {
                    var myXMLObj = new XmlSerializer(obj_settings.GetType());
                    myXMLObj.Serialize(objStream, obj_settings);
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            
            return result;
        }

        /// <summary>
        /// The deserialize obj settings.
        /// </summary>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public static object DeserializeObjSettings(string fileName, Type typeof_settings)
        {
            // Null comes back for a missing file, malformed XML or content that does not fit the
            // given type, and the caller casts the returned object.
            object settings = null;
            try
            {
                using (var objStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var myXMLObj = new XmlSerializer(typeof_settings);
                    settings = myXMLObj.Deserialize(objStream);
                }
            }
            catch
            {
            }
            
            return settings;
        }

        public static string SerializeObjToMemory(object objToXml)
        {
            string objFromXml = string.Empty;
            try
            {
                using (MemoryStream objStream = new MemoryStream())
                {
                    var myXMLObj = new XmlSerializer(objToXml.GetType());
                    myXMLObj.Serialize(objStream, objToXml);
                    // GetBuffer returns the whole internal buffer, which can be longer than the
                    // data written, so decoding stops at Length.
                    objFromXml = Encoding.UTF8.GetString(objStream.GetBuffer(), 0, (int)objStream.Length);
                }
            }
            catch
            {
            }

            return objFromXml;
        }

        public static object DeserializeObjFromString(string objFromXml, Type objFromXmlType)
        {
            // As with the file variant, any parse failure leaves this null.
            object objectDeserialized = null;
            try
            {
                using (StringReader objStream = new StringReader(objFromXml))
                {
                    var myXMLObj = new XmlSerializer(objFromXmlType);
                    objectDeserialized = myXMLObj.Deserialize(objStream);
                }
            }
            catch
            {
            }

            return objectDeserialized;
        }
        #endregion

        #endregion
    }
}
