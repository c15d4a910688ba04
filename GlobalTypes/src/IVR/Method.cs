/*
 * Describes a selectable method by name, id and config file; its input parameters are left out of
 * XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    public class Method
    {
        public string Name { get; set; }

        public string MethodConfigFile { get; set; }

        public Methods MethodID { get; set; }

        public bool IsSelected { get; set; }

        [XmlIgnore]
        public List<InputParameter> InputParams { get; set; }
    }
}
