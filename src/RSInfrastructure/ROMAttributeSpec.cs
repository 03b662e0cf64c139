/*
 * Holds one attribute ID and value pair as public mutable strings, passed as arrays to template
 * variable lookups.
 */
namespace BelneLia.Artemis.RSInfrastructure
{
    public struct ROMAttributeSpec 
    {
        public string AttributeID;
        public string AttributeValue;
    }
}
