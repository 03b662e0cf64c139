using System.Xml.Serialization;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Feed or product stream of a template, an ID plus a display name.
    /// </summary>
    public class ROMStream
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [XmlAttribute("displayname")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Equipment section of a template, an ID plus a display name.
    /// </summary>
    public class ROMEquipmentSection
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [XmlAttribute("displayname")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Variable definition from a template. The nn flag marks variables used by the neural network:
    /// inputs are independent, while outputs and internals are dependent.
    /// </summary>
    public class ROMVariable
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ROMVariable"/> is NN.
        /// </summary>
        /// <value><c>true</c> if NN; otherwise, <c>false</c>.</value>
        [XmlAttribute("nn")]
        public bool NN { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [XmlAttribute("displayname")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        [XmlAttribute("defaultvalue")]
        public double DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the UOM.
        /// </summary>
        /// <value>The UOM.</value>
        [XmlAttribute("uom")]
        public string UOM { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the type of the physical.
        /// </summary>
        /// <value>The type of the physical.</value>
        [XmlAttribute("phystype")]
        public string PhysicalType { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        [XmlAttribute("group")]
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// FEED or PROD
        /// </value>
        [XmlAttribute("location")]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the FS display.
        /// </summary>
        /// <value>The FS display.</value>
        [XmlAttribute("fsdisplay")]
        public string FSDisplay { get; set; }

        /// <summary>
        /// Gets or sets the attr.
        /// </summary>
        /// <value>The attr.</value>
        [XmlAttribute("attr")]
        public string Attr { get; set; }

        /// <summary>
        /// Gets or sets the attr value.
        /// </summary>
        /// <value>The attr value.</value>
        [XmlAttribute("attrvalue")]
        public string AttrValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ROMVariable"/> is KPI.
        /// </summary>
        /// <value><c>true</c> if KPI; otherwise, <c>false</c>.</value>
        [XmlAttribute("kpi")]
        public bool KPI { get; set; }

        /// <summary>
        /// Gets or sets the delta PCT.
        /// </summary>
        /// <value>The delta PCT.</value>
        [XmlAttribute("deltapct")]
        public double DeltaPct { get; set; }

        /// <summary>
        /// Gets or sets the type of the tol.
        /// </summary>
        /// <value>The type of the tol.</value>
        [XmlAttribute("toltype")]
        public string TolType { get; set; }

        /// <summary>
        /// Gets or sets the tolerance.
        /// </summary>
        /// <value>The tolerance.</value>
        [XmlAttribute("tolerance")]
        public double Tolerance { get; set; }

        /// <summary>
        /// Gets or sets the name of the quality.
        /// </summary>
        /// <value>The name of the quality.</value>
        [XmlAttribute("qualityname")]
        public string QualityName { get; set; }

        /// <summary>
        /// Gets or sets the lower BND.
        /// </summary>
        /// <value>The lower BND.</value>
        [XmlAttribute("lowerbnd")]
        public double LowerBnd { get; set; }

        /// <summary>
        /// Gets or sets the upper BND.
        /// </summary>
        /// <value>The upper BND.</value>
        [XmlAttribute("upperbnd")]
        public double UpperBnd { get; set; }
    }

    /// <summary>
    /// The four variable lists of a template. Any of them is null when its element is missing, and
    /// most lookups do not check for that.
    /// </summary>
    public class ROMVarSet
    {
        /// <summary>
        /// Gets or sets the input vars.
        /// </summary>
        /// <value>The input vars.</value>
        [XmlArray("inputvars")]
        [XmlArrayItem("var")]
        public ROMVariable[] InputVars { get; set; }
        /// <summary>
        /// Gets or sets the output vars.
        /// </summary>
        /// <value>The output vars.</value>
        [XmlArray("outputvars")]
        [XmlArrayItem("var")]
        public ROMVariable[] OutputVars { get; set; }

        /// <summary>
        /// Gets or sets the con vars.
        /// </summary>
        /// <value>The con vars.</value>
        [XmlArray("convars")]
        [XmlArrayItem("var")]
        public ROMVariable[] ConVars { get; set; }

        /// <summary>
        /// Gets or sets the internal vars.
        /// </summary>
        /// <value>The internal vars.</value>
        [XmlArray("internalvars")]
        [XmlArrayItem("var")]
        public ROMVariable[] InternalVars { get; set; }
    }
}
