/*
 * One named numeric tuning factor, mapped to the XML attributes name and value.
 */
using System.Xml.Serialization;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class MiscTuningFactorSet
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("value")]
        public double value { get; set; }
    }
}
