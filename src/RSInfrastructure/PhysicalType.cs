using System;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Represents the Unit 
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Name of the unit, e.g., m3/s
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Represents the physical property
    /// </summary>
    public class PhysicalType
    {
        /// <summary>  Name of the type, for example, Temperature
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// Array of units associated with the physical type, 
        /// for example: Kelvin, degC, degF, R.
        /// </summary>
        [XmlArray("units")]
        [XmlArrayItem("unit")]
        public Unit[] Units { get; set; }
    }

    /// <summary>  Used to facilitate retrieving a list of all the predefined physical types, and their units, from a XML file
    /// </summary>
    [XmlRoot("physicaltypeset")]
    public class PhysicalTypeSet
    {
        /// <summary>  One of the parameters to deserialize with XMLSerializer
        /// </summary>
        [XmlArray("physicaltypes")]
        [XmlArrayItem("physicaltype")]
        public PhysicalType[] PhysicalTypes { get; set; }

        /// <summary>  Get the array of units that correspond to the a particular physical type.
        /// </summary>
        /// <param name="strPhysType">The name of the physical type, this is loaded from the predetermined XML file.</param>
        /// <returns>String list of units of measurement is returned</returns>
        public List<String> GetUnits(string strPhysType)
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < PhysicalTypes.Length; i++)
            {
                PhysicalType p = PhysicalTypes[i];
                // There is no break here, so if a type name appears twice, units from every
                // matching entry are appended in order.
                if (p.Name == strPhysType)
                {
                    for (int j = 0; j < p.Units.Count(); j++)
                    {
                        ret.Add(p.Units[j].Name);
                    }
                }
            }
            return ret;
        }

    }
}
