/*
 * Saves any object to an XML file with XmlSerializer and loads it back into obj_settings, using
 * the runtime type captured at construction. Passing an object creates the file from it when the
 * path does not exist yet, so a first run leaves a file of defaults. Every I/O or serialization
 * error is swallowed. A failed save leaves no signal, and a failed load leaves obj_settings null,
 * which callers must check before casting.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace GlobalTypes.Configurations.ConfigurationManager
{
    public class ConfigurationManager:IDisposable
    {
        public object obj_settings;
        public Type typeof_settings;
        public string objSettingsFile=AppDomain.CurrentDomain.BaseDirectory + "def_settings.xml";
        /// <summary>
        /// A null object leaves typeof_settings null, so a later DeserializeObjSettings fails
        /// inside its catch and sets obj_settings null.
        /// </summary>
        public ConfigurationManager(string objSettings_file,object _obj_settings)
        {
            if(_obj_settings!=null)
            {
                typeof_settings = _obj_settings.GetType();
                obj_settings = _obj_settings;
                if(!string.IsNullOrWhiteSpace(objSettings_file)) objSettingsFile = objSettings_file;
                if(!File.Exists(objSettingsFile)) SerializeObjSettings(obj_settings);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(objSettings_file)) objSettingsFile = objSettings_file;
            }
        }
        public void SerializeObjSettings(object obj_settings)
        {
            try
            {
                // FileMode.Create replaces an existing file entirely.
                using (FileStream fs = new FileStream(objSettingsFile, FileMode.Create))
                {
                    System.Xml.Serialization.XmlSerializer ser = new XmlSerializer(obj_settings.GetType());
                    ser.Serialize(fs, obj_settings);
                }
            }
            catch(Exception)
            {
                
            }
        }
        /// <summary>
        /// Writes to the given path without changing objSettingsFile, so later loads still read the
        /// configured file.
        /// </summary>
        public void SerializeObjSettings(string fileName, object obj_settings)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    System.Xml.Serialization.XmlSerializer ser = new XmlSerializer(obj_settings.GetType());
                    ser.Serialize(fs, obj_settings);
                }
            }
            catch (Exception)
            {

            }
        }
        public void DeserializeObjSettings()
        {
            try
            {
                // FileMode.Open throws for a missing file, which the catch turns into a null
                // obj_settings.
                using (FileStream fs = new FileStream(objSettingsFile, FileMode.Open))
                {
                    System.Xml.Serialization.XmlSerializer ser = new XmlSerializer(typeof_settings);
                    obj_settings = ser.Deserialize(fs);
                }
            }
            catch(Exception)
            {
                obj_settings = null;
            }       
        }

        public void Dispose()
        {
            if (this.obj_settings != null) { this.obj_settings = null; }
        }
        /// <summary>
        /// The finalizer only drops the object reference; the using blocks above hold no file
        /// handle between calls.
        /// </summary>
        ~ConfigurationManager()
        {
            Dispose();
        }
    }
}
