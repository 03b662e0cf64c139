using System;
using System.Linq;
using System.Xml.Serialization;
using System.Data;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// XML root of a tuning dataset file. Setting Reactor during deserialization also loads the
    /// matching template from rom.config, so the dataset carries its own template copy.
    /// </summary>
    [XmlRootAttribute("dataset")]
    public class ROMDataSet
    {
        /// <summary>
        /// Filled only by the Reactor setter. It stays null if the config lookup or template parse
        /// fails, or if Reactor is never set.
        /// </summary>
        private ROMTemplate _romTemplate;

        /// <summary>
        /// Template ID that also selects the template element in rom.config.
        /// </summary>
        private string _reactor;

        // modeltunesettings
        [XmlElement(ElementName = "modeltunesettings", Type = typeof(ModelTuningSettings))]
        public ModelTuningSettings ModelTuningSettings;

        #region ROM DataSet Primary Member Variables
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>The user.</value>
        [XmlAttribute("user")]
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        [XmlAttribute("date")]
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [XmlAttribute("mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Gets or sets the reactor.
        /// </summary>
        /// <value>The reactor.</value>
        [XmlAttribute("reactor")]
        public string Reactor
        {
            // Returns the stored ID even when loading its template failed.
            get { return this._reactor; }
            // Setting this property has side effects: it reads and parses rom.config from the
            // executable directory on every assignment, including each time the XmlSerializer
            // reads the "reactor" attribute.
            set 
            { 
                // Stored before the lookup, so the ID is kept even if the lookup below throws.
                this._reactor = value;
                // Every failure is swallowed: a missing file, an unknown ID (SelectSingleNode
                // returns null, so OuterXml throws) or a bad template. _romTemplate is then null.
                this._romTemplate = null;
                try
                {
                    RSUtility rsUtil = new RSUtility();
                    string romConfigFilePath = rsUtil.GetExeDir() + "\\rom.config";
                    System.Xml.XmlDocument config = new System.Xml.XmlDocument();
                    // With no resolver, external DTDs and entities referenced by rom.config are
                    // not fetched.
                    config.XmlResolver = null;
                    config.Load(romConfigFilePath);
                    // The ID goes into the XPath unescaped. An ID containing a double quote breaks
                    // the expression, and the catch below then hides the error.
                    string templateXML = config.SelectSingleNode("//rom/templates/template[@id=\"" + this._reactor + "\"]").OuterXml;
                    XmlSerializer serializer = new XmlSerializer(typeof(ROMTemplate));
                    // The template element is re-serialized and parsed as its own document, whose
                    // root must be <template>, matching the XmlRoot on ROMTemplate.
                    this._romTemplate = (ROMTemplate)serializer.Deserialize(new System.IO.StringReader(templateXML));
                }
                catch (Exception)
                {
                    // nothing to do here
                }

            }
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public DataSetAttribute[] Attributes { get; set; }

        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        /// <value>The inputs.</value>
        [XmlArray("inputs")]
        [XmlArrayItem("var")]
        public DataSetVariable[] Inputs { get; set; }

        /// <summary>
        /// Gets or sets the outputs.
        /// </summary>
        /// <value>The outputs.</value>
        [XmlArray("outputs")]
        [XmlArrayItem("var")]
        public DataSetVariable[] Outputs { get; set; }

        /// <summary>
        /// Gets or sets the constants.
        /// </summary>
        /// <value>The constants.</value>
        [XmlArray("constants")]
        [XmlArrayItem("var")]
        public DataSetConstantVariable[] Constants { get; set; }

        /// <summary>
        /// Gets or sets the tuning factor groups.
        /// </summary>
        /// <value>The tuning factor groups.</value>
        [XmlArray("tuningfactorgroups")]
        [XmlArrayItem("tuningfactorgroup")]
        public DataSetTuningFactorGroup[] TuningFactorGroups { get; set; }

        /// <summary>
        /// Name-value tuning factors that are not tied to a dependent variable. XML element names
        /// are "misctuningfactorgroup" / "misctuningfactor".
        /// </summary>
        [XmlArray("misctuningfactorgroup")]
        [XmlArrayItem("misctuningfactor")]
        public MiscTuningFactorSet[] MiscTuningFactorGroup { get; set; }



        #endregion

        /// <summary>
        /// Gets the number of records.
        /// </summary>
        /// <value>The number of records.</value>
        public int RecordCount
        {
            // Assumes every input holds the same number of samples, and uses the first input's
            // count. Throws when Inputs is null or empty, or when the first input has no
            // VarValues.
            get { return this.Inputs[0].VarValues.Length; }
        }

        /// <summary>
        /// Gets the input variable.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <returns></returns>
        public DataSetVariable GetInputVariable(string varID)
        {
            // Returns null when Inputs is null or holds no variable with this ID.
            return GetVariable(varID, this.Inputs);
        }

        /// <summary>
        /// Gets the output variable.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <returns></returns>
        public DataSetVariable GetOutputVariable(string varID)
        {
            // Returns null when Outputs is null or holds no variable with this ID.
            return GetVariable(varID, this.Outputs);
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <returns></returns>
        public DataSetVariable GetVariable(string varID)
        {
            // Inputs are searched first, so an ID present in both lists resolves to the input.
            // Constants are never searched here.
            return GetInputVariable(varID) ?? GetOutputVariable(varID);
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <param name="varArray">The var array.</param>
        /// <returns></returns>
        public DataSetVariable GetVariable(string varID, DataSetVariable[] varArray)
        {
            // An XML file that omits the array element leaves the property null, so null means no
            // match rather than an error.
            if (varArray == null)
            {
                return null;
            }

            // Exact, case-sensitive ID match. The first duplicate wins.
            return varArray.FirstOrDefault(it => it.ID == varID);
        }
        
        /// <summary>
        /// Gets the constant variable.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <returns></returns>
        public DataSetConstantVariable GetConstantVariable(string varID)
        {
            // Null when the file has no <constants> element.
            if (this.Constants == null)
            {
                return null;
            }

            // Exact, case-sensitive ID match. The first duplicate wins.
            return this.Constants.FirstOrDefault(it => it.ID == varID);
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <param name="attrID">The attr ID.</param>
        /// <returns></returns>
        public DataSetAttribute GetAttribute(string attrID)
        {
            // Null when the file has no <attributes> element.
            if (this.Attributes == null)
            {
                return null;
            }
            // Exact, case-sensitive ID match. The first duplicate wins.
            return this.Attributes.FirstOrDefault(it => it.ID == attrID);
        }

        /// <summary>
        /// Gets the tuning factor group.
        /// </summary>
        /// <param name="depID">The dep ID.</param>
        /// <returns></returns>
        public DataSetTuningFactorGroup GetTuningFactorGroup(string depID)
        {
            // Null when the file has no <tuningfactorgroups> element.
            if (this.TuningFactorGroups == null)
            {
                return null;
            }
            // Groups are keyed by dependent variable ID. The first group with this DepID is
            // returned.
            return this.TuningFactorGroups.FirstOrDefault(it => it.DepID == depID);
        }

    }

    /// <summary>
    /// Model tuning settings Class
    /// </summary>
    public class ModelTuningSettings
    {
        #region ModelTuningSettings Member Variables
        /// <summary>
        /// Gets or sets the lamda_beta.
        /// </summary>
        /// <value>The lamda_beta.</value>
        [XmlElement(ElementName = "lamda_beta")]
        public double LamdaBeta { get; set; }

        /// <summary>
        /// Gets or sets the lamda_gamma.
        /// </summary>
        /// <value>The lamda_gamma.</value>
        [XmlElement(ElementName = "lamda_gamma")]
        public double LamdaGamma { get; set; }

        /// <summary>
        /// Gets or sets the lamda_alpha.
        /// </summary>
        /// <value>The lamda_alpha.</value>
        [XmlElement(ElementName = "lamda_alpha")]
        public double LamdaAlpha { get; set; }

        /// <summary>
        /// Weight read from the &lt;lamda_misc&gt; element, with the same "lamda" spelling as the
        /// element names.
        /// </summary>
        [XmlElement(ElementName = "lamda_misc")]
        public double LamdaMisc { get; set; }

        /// <summary>
        /// Weight read from the &lt;lamda_bal&gt; element.
        /// </summary>
        [XmlElement(ElementName = "lamda_bal")]
        public double LamdaBal { get; set; }

        /// <summary>
        /// Gets or sets the alpha_lb.
        /// </summary>
        /// <value>The alpha_lb.</value>
        [XmlElement(ElementName = "alpha_lb")]
        public double AlphaLB { get; set; }

        /// <summary>
        /// Gets or sets the alpha_ub.
        /// </summary>
        /// <value>The alpha_ub.</value>
        [XmlElement(ElementName = "alpha_ub")]
        public double AlphaUB { get; set; }
        #endregion
    }

    /// <summary>
    /// ROM DataSet Attribute
    /// </summary>
    public class DataSetAttribute
    {
        #region DataSetAttribute Member Variables
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlAttribute("value")]
        public string Value { get; set; }
        #endregion
    }

    /// <summary>
    /// ROM DataSet Gamma variable
    /// </summary>
    public class DataSetGamma
    {
        /// <summary>
        /// Gets or sets the indep ID.
        /// </summary>
        /// <value>The indep ID.</value>
        [XmlAttribute("indepid")]
        public string IndepID { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlAttribute("value")]
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the lower bound.
        /// </summary>
        /// <value>The lower bound.</value>
        [XmlAttribute("lower_bound")]
        public double LowerBound { get; set; }

        /// <summary>
        /// Gets or sets the upper bound.
        /// </summary>
        /// <value>The upper bound.</value>
        [XmlAttribute("upper_bound")]
        public double UpperBound { get; set; }

        /// <summary>
        /// Gets or sets the gamma scale error.
        /// </summary>
        /// <value>The gamma scale error.</value>
        [XmlAttribute("GAMMA_SCALE_ERROR")]
        public double GammaScaleError { get; set; }
    }

    /// <summary>
    /// ROM DataSet Tuning Factor Group
    /// </summary>
    public class DataSetTuningFactorGroup
    {
        #region DataSetTuningFactorGroup Member Variables
        /// <summary>
        /// Gets or sets the dep ID.
        /// </summary>
        /// <value>The dep ID.</value>
        [XmlAttribute("depid")]
        public string DepID { get; set; }
        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>The alpha.</value>
        [XmlAttribute("alpha")]
        public double Alpha { get; set; }

        /// <summary>
        /// Gets or sets the alpha lower.
        /// </summary>
        /// <value>The alpha lower.</value>
        [XmlAttribute("alpha_lower")]
        public double AlphaLower { get; set; }

        /// <summary>
        /// Gets or sets the alpha upper.
        /// </summary>
        /// <value>The alpha upper.</value>
        [XmlAttribute("alpha_upper")]
        public double AlphaUpper { get; set; }

        /// <summary>
        /// Gets or sets the beta.
        /// </summary>
        /// <value>The beta.</value>
        [XmlAttribute("beta")]
        public double Beta { get; set; }

        /// <summary>
        /// Gets or sets the beta lower.
        /// </summary>
        /// <value>The beta lower.</value>
        [XmlAttribute("beta_lower")]
        public double BetaLower { get; set; }

        /// <summary>
        /// Gets or sets the beta upper.
        /// </summary>
        /// <value>The beta upper.</value>
        [XmlAttribute("beta_upper")]
        public double BetaUpper { get; set; }

        /// <summary>
        /// Gets or sets the alpha scale error.
        /// </summary>
        /// <value>The alpha scale error.</value>
        [XmlAttribute("ALPHA_SCALE_ERROR")]
        public double AlphaScaleError { get; set; }

        /// <summary>
        /// Gets or sets the beta scale error.
        /// </summary>
        /// <value>The beta scale error.</value>
        [XmlAttribute("BETA_SCALE_ERROR")]
        public double BetaScaleError { get; set; }

        /// <summary>
        /// Gets or sets the scale error.
        /// </summary>
        /// <value>The scale error.</value>
        [XmlAttribute("VAR_SCALE_ERROR")]
        public double ScaleError { get; set; }

        /// <summary>
        /// Gets or sets the gammas.
        /// </summary>
        /// <value>The gammas.</value>
        [XmlArray("gammas")]
        [XmlArrayItem("gamma")]
        public DataSetGamma [] Gammas { get; set; }

        #endregion
        /// <summary>
        /// Finds the gamma data set.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        private DataSetGamma FindGammaDataSet(string id)
        {
            // Throws NullReferenceException when Gammas is null, for example when the group has no
            // <gammas> element.
            for (int idx = 0; idx < this.Gammas.Length; idx++)
            {
                if (this.Gammas[idx].IndepID == id)
                {
                    return this.Gammas[idx];
                }
            }
            // An unknown ID returns a detached new object, so the setters below change nothing and
            // raise no error.
            return new DataSetGamma();
        }

        /// <summary>
        /// Sets the gamma value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetGammaValue(string id, double value)
        {
            // No effect when no gamma has this IndepID.
            FindGammaDataSet(id).Value = value;
        }

        /// <summary>
        /// Sets the gamma lower bound value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetGammaLowerBoundValue(string id, double value)
        {
            // No effect when no gamma has this IndepID.
            FindGammaDataSet(id).LowerBound = value;
        }

        /// <summary>
        /// Sets the gamma upper bound value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetGammaUpperBoundValue(string id, double value)
        {
            // No effect when no gamma has this IndepID.
            FindGammaDataSet(id).UpperBound = value;
        }

        /// <summary>
        /// Writes to the GAMMA_SCALE_ERROR attribute. No effect when no gamma has this IndepID.
        /// </summary>
        public void SetGammaScaleError(string indepId, double value)
        {
            FindGammaDataSet(indepId).GammaScaleError = value;
        }
    }

    /// <summary>
    /// ROM DataSet Variable
    /// </summary>
    public class DataSetVariable
    {
        #region DataSetVariable Member Variables
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the UOM.
        /// </summary>
        /// <value>The UOM.</value>
        [XmlAttribute("uom")]
        public string UOM { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is yield.
        /// </summary>
        /// <value><c>true</c> if this instance is yield; otherwise, <c>false</c>.</value>
        [XmlAttribute("isyield")]
        public bool IsYield { get; set; }

        /// <summary>
        /// Gets or sets the var values.
        /// </summary>
        /// <value>The var values.</value>
        [XmlArray("varvalues")]
        [XmlArrayItem("varvalue")]
        public DataSetVariableValue[] VarValues { get; set; }
        #endregion

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns></returns>
        public double[] GetValues()
        {
            // Returns null, not an empty array, when there are no values. Callers must check for
            // null.
            double[] values = null;
            // Throws when VarValues is null.
            if (this.VarValues.Length > 0)
            {
                values = new double[this.VarValues.Length];
                for (int idx = 0; idx < this.VarValues.Length; idx++)
                {
                    // The Set index on each value is ignored. Values come back in array order.
                    values[idx] = this.VarValues[idx].Value;
                }
            }            
            return values;
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="dval">The dval.</param>
        public void SetDefaultValues(int length, double dval)
        {
            // A length of zero still runs and replaces VarValues with an empty array. Only a
            // negative length leaves the current values in place.
            if (length < 0)
            {
                return;
            }
            DataSetVariableValue[] datasetVariableValues = new DataSetVariableValue[length];
            for (int idx = 0; idx < length; idx++)
            {
                DataSetVariableValue variableValue = new DataSetVariableValue();
                variableValue.Value = dval;
                // Set numbers follow array position from zero. For example, length 3 with a value
                // of 1.5 gives (1.5, 0), (1.5, 1), (1.5, 2).
                variableValue.Set = idx;
                datasetVariableValues[idx] = variableValue;
            }
            // Replaces the whole array, discarding any earlier values.
            this.VarValues = datasetVariableValues;
        }
    }

    /// <summary>
    /// ROM DataSet Constant Variable
    /// </summary>
    public class DataSetConstantVariable
    {

        #region DataSetConstantVariable Member varaible
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlAttribute("value")]
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the UOM.
        /// </summary>
        /// <value>The UOM.</value>
        [XmlAttribute("uom")]
        public string UOM { get; set; }

        #endregion
    }

    /// <summary>
    /// One sample of a variable. Set is the record index, written from zero by SetDefaultValues.
    /// </summary>
    public class DataSetVariableValue
    {
        #region DataSetVariableValue Member Variables
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlAttribute("value")]
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the set.
        /// </summary>
        /// <value>The set.</value>
        [XmlAttribute("set")]
        public int Set { get; set; }
        #endregion
    }
}
