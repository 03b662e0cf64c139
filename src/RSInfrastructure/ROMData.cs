/*
 * Loads a reactor model dataset from XML, pairs it with the template whose id matches the
 * dataset's Reactor value in a rom.config file next to the executable, and fills the input,
 * output, constant, attribute and tuning dictionaries that callers read through the public
 * getters. Both load entry points read the file and the template first. LoadXMLForPrediction then
 * seeds every template variable with its default, overlays the dataset, and prunes by attributes,
 * internal flags and the outputs the dataset lists. LoadXMLForTuning starts the unit-conversion
 * service, loads NN-flagged inputs and outputs converted to template units, derives missing
 * quantities from other dataset values, screens mass-balance outputs and seeds tuning factors.
 * Steps report failure as a non-zero int, often a caught exception's hash code, and log a line to
 * LogFile.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Globalization;
using BelneLia.Artemis.UOM;
using System.Text;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Every dictionary is keyed by variable ID or factor name, and adding an existing key
    /// overwrites the earlier entry, so the order of the load steps decides which source wins.
    /// </summary>
    public class ROMData
    {
        /// <summary>
        /// Prefix for the missing-variable and unknown-type messages written through WriteLog;
        /// TypeError below is built from it when the instance is created.
        /// </summary>
        private static string errPrefix = "Error: ";
        /// <summary>
        /// Input series by variable ID: in prediction, template defaults overlaid by dataset
        /// inputs; in tuning, NN-flagged template inputs plus the special inputs added by
        /// CustomizeInputsForTuning, with values loaded or derived.
        /// </summary>
        private Dictionary<string, DataSetVariable> _Inputs = new Dictionary<string, DataSetVariable>();
        /// <summary>
        /// Output series by variable ID; in tuning the keys are mostly NN analog IDs (for example a
        /// FRAC or RELSUL name) created by the Calculate methods rather than the IDs found in the
        /// dataset.
        /// </summary>
        private Dictionary<string, DataSetVariable> _Outputs = new Dictionary<string, DataSetVariable>();
        private Dictionary<string, DataSetConstantVariable> _Constants = new Dictionary<string, DataSetConstantVariable>();
        /// <summary>
        /// Tuning factor groups keyed by dependent variable ID, filled from the dataset in
        /// LoadData, from a separate file in LoadTuningFactors, or with defaults in
        /// SetupTuningFactors.
        /// </summary>
        private Dictionary<string, DataSetTuningFactorGroup> _TuningFactors = new Dictionary<string, DataSetTuningFactorGroup>();
        /// <summary>
        /// Named scalar tuning factors; SetupTuningFactors writes defaults keyed by template family
        /// and LoadTuningFactors overwrites or adds from a file.
        /// </summary>
        private Dictionary<string, double> _MiscTuningFactors = new Dictionary<string, double>();
        /// <summary>
        /// Model tuning settings by name; LoadData uses fixed lower-case keys, LoadTuningSettings
        /// uses the XML element names, so only matching names replace one another.
        /// </summary>
        private Dictionary<string, double> _ModelTuningSettings = new Dictionary<string, double>();
        /// <summary>
        /// Dataset attribute ID to value. Tuning code reads BASIS_HL, BASIS_LE and BASIS_NA from it
        /// with the indexer, so a dataset lacking one throws KeyNotFoundException, which
        /// LoadTuningData turns into a non-zero result.
        /// </summary>
        private Dictionary<string, string> _Attributes = new Dictionary<string, string>();
        /// <summary>
        /// Starts true; ScreenOutputs is the only place that sets it false, when the template's
        /// tunable mass-balance set is not complete in the outputs.
        /// </summary>
        private bool _yieldTuning = true;

        private string _LogFile;
        private ROMTemplate _ROMTemplate;
        private ROMDataSet _ROMDataSet;
        private string _FilePath;
        /// <summary>
        /// Unit conversion interface, assigned only in Initialize, which only LoadXMLForTuning
        /// calls; every ConvertToInternalUOM call that reaches a real conversion dereferences it.
        /// </summary>
        private IUnitConversion _iuc;

        /// <summary>
        /// Starts the unit service and fetches its conversion interface. A non-zero code from the
        /// service's Initialize is returned as is; a zero code with a null interface is mapped to
        /// 1. The message string the service fills is not passed on or logged here.
        /// </summary>
        private int Initialize()
        {
            string sMsg = string.Empty;

            IUnitService us = new UnitService();

            int result = us.Initialize(ref sMsg);

            if (result == 0)
            {
                this._iuc = us.GetInterface(ref sMsg);

                if (this._iuc == null)
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads _FilePath with XmlResolver set to null so no external DTDs or entities are
        /// fetched, then hands the document's OuterXml to an XmlSerializer for ROMDataSet. A
        /// missing file, malformed XML or a shape the serializer rejects is caught, and the
        /// exception's hash code becomes the result that callers test against zero.
        /// </summary>
        private int ReadFile()
        {
            int result = 0;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(this._FilePath);

                string xmlStr = doc.OuterXml;

                XmlSerializer xs = new XmlSerializer(typeof(ROMDataSet));
                this._ROMDataSet = (ROMDataSet)xs.Deserialize(new StringReader(xmlStr));
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        private int LoadTemplate()
        {
            int result = 0;

            try
            {
                RSUtility utility = new RSUtility();

                string configFile = utility.GetExeDir() + @"\rom.config";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(configFile);

                // The Reactor value is placed inside double quotes in the XPath, so it must equal
                // the id attribute exactly, case included.
                string tempStr = doc.SelectSingleNode("//rom/templates/template[@id=\"" + this._ROMDataSet.Reactor + "\"]").OuterXml;

                XmlSerializer xs = new XmlSerializer(typeof(ROMTemplate));
                this._ROMTemplate = (ROMTemplate)xs.Deserialize(new StringReader(tempStr));
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Seeds the three dictionaries from the template's declared inputs, outputs and constants
        /// with defaults, display names and units, before LoadData overlays dataset values on the
        /// same keys. Input and output series get RecordCount copies of the default, and reading
        /// RecordCount needs the dataset's first input to hold values, otherwise the exception is
        /// caught into the result.
        /// </summary>
        private int InitializeDataDictionaries()
        {
            int result = 0;

            try
            {
                // initiailizing all inputs
                for (int i = 0; i < this._ROMTemplate.Vars.InputVars.Length; i++)
                {
                    string varID = this._ROMTemplate.Vars.InputVars[i].ID;

                    ROMVariable rv_rshell = this._ROMTemplate.GetInputVariable(varID);
                    DataSetVariable dsVar = new DataSetVariable();
                    dsVar.SetDefaultValues(this.RecordCount, rv_rshell.DefaultValue);
                    dsVar.ID = varID;
                    dsVar.Name = rv_rshell.DisplayName;
                    dsVar.UOM = rv_rshell.UOM;
                    // Keyed by the same ID held in varID, so a template listing one ID twice keeps
                    // only the last seeded entry.
                    this._Inputs[this._ROMTemplate.Vars.InputVars[i].ID] = dsVar;
                }

                // initializing all outputs
                for (int i = 0; i < this._ROMTemplate.Vars.OutputVars.Length; i++)
                {
                    string varID = this._ROMTemplate.Vars.OutputVars[i].ID;

                    ROMVariable rv_rshell = this._ROMTemplate.GetOutputVariable(varID);
                    DataSetVariable dsVar = new DataSetVariable();
                    dsVar.SetDefaultValues(this.RecordCount, rv_rshell.DefaultValue);
                    dsVar.ID = varID;
                    dsVar.Name = rv_rshell.DisplayName;
                    dsVar.UOM = rv_rshell.UOM;

                    // Outputs are seeded exactly like inputs; prediction later culls the ones the
                    // dataset does not list.
                    this._Outputs[varID] = dsVar;
                }


                // initializing all constants
                for (int i = 0; i < this._ROMTemplate.Vars.ConVars.Length; i++)
                {
                    string varID = this._ROMTemplate.Vars.ConVars[i].ID;

                    ROMVariable rv_rshell = this._ROMTemplate.GetConstantVariable(varID);
                    DataSetConstantVariable dsVar = new DataSetConstantVariable();
                    // Constants hold one value rather than a series, so they take the default
                    // directly and need no record count.
                    dsVar.Value = rv_rshell.DefaultValue;
                    dsVar.ID = varID;
                    dsVar.Name = rv_rshell.DisplayName;
                    dsVar.UOM = rv_rshell.UOM;

                    this._Constants[varID] = dsVar;
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Adds or replaces one input built from the template's default, display name and unit,
        /// looked up with GetVariable rather than GetInputVariable, so a variable outside the NN
        /// input set can be pulled into tuning. Its values are filled later by
        /// LoadIndepVarsForTuning, either from the dataset or by a Calculate method. An ID the
        /// template lacks makes rv_rshell null and throws; there is no catch here, so the caller's
        /// handler receives it.
        /// </summary>
        private void CustomizeInputsForTuning(string id)
        {
            ROMVariable rv_rshell = this._ROMTemplate.GetVariable(id);
            DataSetVariable dsVar = new DataSetVariable();
            dsVar.SetDefaultValues(this.RecordCount, rv_rshell.DefaultValue);
            dsVar.ID = id;
            dsVar.Name = rv_rshell.DisplayName;
            dsVar.UOM = rv_rshell.UOM;

            this._Inputs[id] = dsVar;
        }

        /// <summary>
        /// Runs independent variables before dependent ones because the fraction methods divide by
        /// _Inputs["FEEDMASS"] and relative sulfur divides by _Inputs["FEEDSUL"], both of which
        /// must already hold converted or derived values. The dependent step is skipped when the
        /// independent step returns non-zero, and any exception from either, such as a missing
        /// BASIS attribute, becomes a hash-code result.
        /// </summary>
        private int LoadTuningData()
        {
            int result = 0;

            try
            {
                result = LoadIndepVarsForTuning();

                if (result == 0)
                {
                    result = LoadDepVarsForTuning();
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Drops template variables whose attribute rule does not fit the dataset's attributes. For
        /// each dataset attribute, an input is marked when its template variable names that
        /// attribute ID and its AttrValue does not contain the dataset value; an output is marked
        /// when its AttrValue differs from the value. Variables the template does not know, or that
        /// carry no Attr or AttrValue, are always kept.
        /// </summary>
        private int ApplyAttributes()
        {
            int result = 0;

            try
            {
                // remove input variables
                DataSetAttribute[] dsAttrs = this._ROMDataSet.Attributes;
                // Removal is deferred to a list because removing from a Dictionary while
                // enumerating it throws InvalidOperationException; a key listed twice is harmless
                // since Remove on an absent key just returns false.
                List<string> inputsVarstoDelete = new List<string>();

                for (int i = 0; i < dsAttrs.Length; i++)
                {
                    foreach (KeyValuePair<string, DataSetVariable> entry in this._Inputs)
                    {
                        ROMVariable rvar = this._ROMTemplate.GetInputVariable(entry.Key);

                        if (rvar != null && rvar.Attr != null)
                        {
                            if (rvar.AttrValue != null)
                            {
                                if (rvar.Attr == dsAttrs[i].ID)
                                {
                                    // Inputs use a Contains test against AttrValue, whereas the
                                    // output loop below requires AttrValue to differ from the
                                    // value with !=, so the two sides apply different matching
                                    // rules.
                                    if (!rvar.AttrValue.Contains(dsAttrs[i].Value))
                                    {
                                        inputsVarstoDelete.Add(entry.Key);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (string varToDelete in inputsVarstoDelete)
                {
                    this._Inputs.Remove(varToDelete);
                }

                // remove output variables
                List<string> outputsVarstoDelete = new List<string>();

                for (int i = 0; i < dsAttrs.Length; i++)
                {
                    foreach (KeyValuePair<string, DataSetVariable> entry in this._Outputs)
                    {
                        ROMVariable rvar = this._ROMTemplate.GetOutputVariable(entry.Key);

                        if (rvar != null && rvar.Attr != null)
                        {
                            if (rvar.AttrValue != null)
                            {
                                if (rvar.Attr == dsAttrs[i].ID)
                                {
                                    // Outputs are kept only when AttrValue equals the dataset
                                    // value; any other value for a matching attribute ID marks
                                    // them for removal.
                                    if (rvar.AttrValue != dsAttrs[i].Value)
                                    {
                                        outputsVarstoDelete.Add(entry.Key);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (string varToDelete in outputsVarstoDelete)
                {
                    this._Outputs.Remove(varToDelete);
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }
         
        /// <summary>
        /// Overlays the dataset on the seeded dictionaries by ID, storing the dataset's own objects
        /// so they replace the template defaults; IDs the template never declared are added too. It
        /// also copies tuning factor groups, misc factors, model settings and attributes. Null or
        /// empty sections are skipped, so template defaults stay in place for them.
        /// </summary>
        private int LoadData()
        {
            int result = 0;

            try
            {
                if (this._ROMDataSet.Inputs != null && this._ROMDataSet.Inputs.Length > 0)
                {
                    // add or update input variables 
                    for (int i = 0; i < this._ROMDataSet.Inputs.Length; i++)
                    {
                        DataSetVariable dsVar = this._ROMDataSet.Inputs[i];
                        this._Inputs[dsVar.ID] = dsVar;
                    }
                }

                // add or update output variables
                if (this._ROMDataSet.Outputs != null && this._ROMDataSet.Outputs.Length > 0)
                {
                    for (int i = 0; i < this._ROMDataSet.Outputs.Length; i++)
                    {
                        DataSetVariable dsVar = this._ROMDataSet.Outputs[i];

                        // An output listed without values gets RecordCount zeros, not the template
                        // default used during seeding.
                        if (dsVar.GetValues() == null)  // if no values provided, use defaults
                        {
                            dsVar.SetDefaultValues(this.RecordCount, 0);
                        }

                        this._Outputs[dsVar.ID] = dsVar;
                    }
                }

                // add or update constant variables
                if (this._ROMDataSet.Constants != null && this._ROMDataSet.Constants.Length > 0)
                {
                    for (int i = 0; i < this._ROMDataSet.Constants.Length; i++)
                    {
                        DataSetConstantVariable dsVar = this._ROMDataSet.Constants[i];
                        this._Constants[dsVar.ID] = dsVar;
                    }
                }

                // load tuning factor groups
                if (this._ROMDataSet.TuningFactorGroups != null && this._ROMDataSet.TuningFactorGroups.Length > 0)
                {
                    for (int j = 0; j < this._ROMDataSet.TuningFactorGroups.Length; j++)
                    {
                        DataSetTuningFactorGroup tfg = this._ROMDataSet.TuningFactorGroups[j];
                        // Groups are keyed by DepID, so a later group with the same dependent ID
                        // replaces an earlier one.
                        this._TuningFactors[tfg.DepID] = tfg;
                    }
                }

                // load misc tuning factors
                if (this._ROMDataSet.MiscTuningFactorGroup != null && this._ROMDataSet.MiscTuningFactorGroup.Length > 0)
                {
                    for (int j = 0; j < this._ROMDataSet.MiscTuningFactorGroup.Length; j++)
                    {
                        MiscTuningFactorSet tfg = this._ROMDataSet.MiscTuningFactorGroup[j];
                        // Misc factors are keyed by name; a repeated name keeps the last value in
                        // the array.
                        this._MiscTuningFactors[tfg.name] = tfg.value;
                    }
                }

                // load model tuning settings
                if (this._ROMDataSet.ModelTuningSettings != null)
                {
                    // These seven keys are fixed strings; LoadTuningSettings stores under XML
                    // element names, so a file must use these exact names to replace them.
                    this._ModelTuningSettings["lamda_beta"] = this._ROMDataSet.ModelTuningSettings.LamdaBeta;
                    this._ModelTuningSettings["lamda_gamma"] = this._ROMDataSet.ModelTuningSettings.LamdaGamma;
                    this._ModelTuningSettings["lamda_alpha"] = this._ROMDataSet.ModelTuningSettings.LamdaAlpha;
                    this._ModelTuningSettings["lamda_misc"] = this._ROMDataSet.ModelTuningSettings.LamdaMisc;
                    this._ModelTuningSettings["lamda_bal"] = this._ROMDataSet.ModelTuningSettings.LamdaBal;
                    this._ModelTuningSettings["alpha_lb"] = this._ROMDataSet.ModelTuningSettings.AlphaLB;
                    this._ModelTuningSettings["alpha_ub"] = this._ROMDataSet.ModelTuningSettings.AlphaUB;
                }

                // load attributes
                if (this._ROMDataSet.Attributes != null && this._ROMDataSet.Attributes.Length > 0)
                {
                    for (int j = 0; j < this._ROMDataSet.Attributes.Length; j++)
                    {
                        // The same attribute copy appears in LoadXMLForTuning, because the tuning
                        // path never calls LoadData.
                        this._Attributes[this._ROMDataSet.Attributes[j].ID] = this._ROMDataSet.Attributes[j].Value;
                    }
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Runs the prediction steps in a fixed order; each failure logs a line and returns that
        /// step's code without running the rest. The unit service is not started on this path and
        /// none of these steps convert units, so values stay in the units the dataset supplied.
        /// </summary>
        public int LoadXMLForPrediction(string filepath)
        {
            this._FilePath = filepath;

            // ReadFile must come first: every later step reads _ROMDataSet, and LoadTemplate needs
            // its Reactor value.
            int result = this.ReadFile();

            if (result != 0)
            {
                // logger
                WriteLog("Error reading XML"); 

                return result;
            }

            result = this.LoadTemplate();

            if (result != 0)
            {
                // logger
                WriteLog("Error loading template"); 

                return result;
            }

            // Seeding precedes LoadData so dataset values overwrite template defaults rather than
            // the other way round.
            result = this.InitializeDataDictionaries();

            if (result != 0)
            {
                // logger
                WriteLog("Error initializing data"); 

                return result;
            }

            result = this.LoadData();

            if (result != 0)
            {
                // logger
                WriteLog("Error loading data"); 

                return result;
            }

            // Attribute pruning runs after LoadData so dataset-supplied entries for template
            // variables are pruned under the same rules as seeded ones.
            result = this.ApplyAttributes();

            if (result != 0)
            {
                // logger
                WriteLog("Error applying attributes"); 

                return result;
            }

            // Internal inputs are removed after LoadData, so an internal variable the dataset
            // supplies is dropped as well.
            result = this.RemoveInternalInputVars();

            if (result != 0)
            {
                // logger
                WriteLog("Error cleaning internal inputs"); 

                return result;
            }

            // Culling runs last and keeps only outputs the dataset itself lists, discarding
            // template-seeded outputs with no data.
            result = this.CullOutputsForPrediction();

            if (result != 0)
            {
                // logger
                WriteLog("Error while culling outputs"); 

                return result;
            }

            return result;
        }

        /// <summary>
        /// Runs the tuning steps in order, each returning early with its code after logging on
        /// failure: unit service, file, template, attribute copy, tuning data, yield screening,
        /// then default tuning factors.
        /// </summary>
        public int LoadXMLForTuning(string filepath)
        {
            int result = 0;

            this._FilePath = filepath;

            // The unit service must start before any loading, because ConvertToInternalUOM uses
            // _iuc while tuning data is loaded.
            result = this.Initialize();

            if (result != 0)
            {
                WriteLog("Error loading UOM conversion module");
                return result;
            }

            result = this.ReadFile();

            if (result != 0)
            {
                // logger
                WriteLog("Error reading XML"); 

                return result;
            }

            result = this.LoadTemplate();

            if (result != 0)
            {
                // logger
                WriteLog("Error loading template"); 

                return result;
            }


            // Attributes are copied before LoadTuningData because its branches read BASIS_HL,
            // BASIS_LE and BASIS_NA from _Attributes.
            if (this._ROMDataSet.Attributes != null && this._ROMDataSet.Attributes.Length > 0)
            {
                for (int j = 0; j < this._ROMDataSet.Attributes.Length; j++)
                {
                    this._Attributes[this._ROMDataSet.Attributes[j].ID] = this._ROMDataSet.Attributes[j].Value;
                }
            }

            result = this.LoadTuningData();

            if (result != 0)
            {
                // logger
                WriteLog("Error loading tuning data"); 

                return result;
            }


            // Screening tests _Outputs keys, so it must follow LoadDepVarsForTuning, which creates
            // the analog outputs.
            result = this.ScreenOutputsForYieldTuning();

            if (result != 0)
            {
                // logger
                WriteLog("Error while screening outputs for yield tuning"); 

                return result;
            }

            // Factor setup comes last so it builds one group for each output that survived
            // screening; it has no try block, so its exceptions reach the caller.
            result = this.SetupTuningFactors();

            if (result != 0)
            {
                // logger
                WriteLog("Error while setting up tuning factors"); 

                return result;
            }

            return result;
        }

        /// <summary>
        /// Builds a default tuning factor group (alpha 1, beta 0) for each output whose template
        /// variable is NN-flagged, with one zero gamma bounded by ±1e8 for each NN-flagged input,
        /// then adds misc factor defaults chosen by substrings of the template ID. Groups already
        /// in _TuningFactors under the same ID are replaced. With NN output LCNFRAC and NN inputs
        /// FEEDMASS and FEEDSG, the group for LCNFRAC gets two gammas, one for each input.
        /// </summary>
        private int SetupTuningFactors()
        {
            int result = 0;

            // dependent variables
            foreach (KeyValuePair<string, DataSetVariable> entry in this._Outputs)
            {
                string varID = entry.Key;

                if (this._ROMTemplate.GetVariable(varID).NN)
                {
                    DataSetTuningFactorGroup tfg = new DataSetTuningFactorGroup();
                    tfg.DepID = varID;

                    tfg.Alpha = 1.0;
                    tfg.Beta = 0.0;

                    List<DataSetGamma> dsGs = new List<DataSetGamma>();

                    // independent variables
                    foreach (KeyValuePair<string, DataSetVariable> entry2 in this._Inputs)
                    {
                        if (this._ROMTemplate.GetVariable(entry2.Key).NN)
                        {
                            DataSetGamma dsG = new DataSetGamma();
                            dsG.IndepID = entry2.Key;
                            dsG.Value = 0.0;
                            // 100e+6 and 100.0e+6 are both 1e8, so every gamma seeded here has the
                            // range -1e8 to 1e8.
                            dsG.LowerBound = -100e+6;
                            dsG.UpperBound = 100.0e+6;

                            dsGs.Add(dsG);
                        }
                    }

                    tfg.Gammas = dsGs.ToArray();

                    this._TuningFactors[varID] = tfg;
                }
            }

            // These are substring tests, so one template ID can match more than one block;
            // HYDBALBIAS is written by both the REF and HCR blocks with the same value 0.
            if (this._ROMTemplate.ID.Contains("FCC"))
            {
                this._MiscTuningFactors["C5S_OVERCRACK_PARAM"] = 1.0;
                this._MiscTuningFactors["C5S_OVERCRACK_RATE"] = 1.0;
                this._MiscTuningFactors["LCN_OVERCRACK_PARAM"] = 1.0;
                this._MiscTuningFactors["LCN_OVERCRACK_RATE"] = 1.0;

                // The MCN pair is added only for these four IDs, compared exactly, while the C5S,
                // LCN and HCN pairs go to every ID containing FCC.
                if (this._ROMTemplate.ID == "FCC_GO_3N" || this._ROMTemplate.ID == "FCC_GO_3N1H" || this._ROMTemplate.ID == "FCC_GOR_3N" || this._ROMTemplate.ID == "FCC_GOR_3N1H")
                {
                    this._MiscTuningFactors["MCN_OVERCRACK_PARAM"] = 1.0;
                    this._MiscTuningFactors["MCN_OVERCRACK_RATE"] = 1.0;
                }

                this._MiscTuningFactors["HCN_OVERCRACK_PARAM"] = 1.0;
                this._MiscTuningFactors["HCN_OVERCRACK_RATE"] = 1.0;
            }

            if (this._ROMTemplate.ID.Contains("REF"))
            {
                this._MiscTuningFactors["HYDBALBIAS"] = 0.0;
                this._MiscTuningFactors["HYDBALSLOPETARGETRON"] = 0.0;
                this._MiscTuningFactors["HYDBALSLOPENAPH"] = 0.0;
                this._MiscTuningFactors["HYDBALSLOPEAROM"] = 0.0;
            }
            
            if (this._ROMTemplate.ID.Contains("HCR"))
            {
                this._MiscTuningFactors["HYDBALBIAS"] = 0.0;
                this._MiscTuningFactors["HYDBALSLOPECONV"] = 0.0;
                this._MiscTuningFactors["HYDBALSLOPESG"] = 0.0;
            }

            // success
            return result;
        }

        /// <summary>
        /// Removes inputs the template reports as internal, collecting keys first so the dictionary
        /// is not changed during enumeration; exceptions are caught into a hash-code result.
        /// </summary>
        private int RemoveInternalInputVars()
        {
            int result = 0;

            try
            {
                List<string> varsToDelete = new List<string>();

                foreach (KeyValuePair<string, DataSetVariable> entry in this._Inputs)
                {
                    if (this._ROMTemplate.GetInternalVariable(entry.Key) != null)
                    {
                        varsToDelete.Add(entry.Key);
                    }
                }

                foreach (string s in varsToDelete)
                {
                    this._Inputs.Remove(s);
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Keeps only the outputs the dataset declares, so template-seeded outputs with no dataset
        /// entry are dropped. The Outputs getter returns _Outputs itself, so removal waits until
        /// enumeration ends.
        /// </summary>
        private int CullOutputsForPrediction()
        {
            int result = 0;

            try
            {
                List<string> varsToDelete = new List<string>();

                foreach (KeyValuePair<string, DataSetVariable> entry in this.Outputs)
                {
                    if (this._ROMDataSet.GetOutputVariable(entry.Key) == null)
                    {
                        varsToDelete.Add(entry.Key);
                    }
                }

                foreach (string s in varsToDelete)
                {
                    this._Outputs.Remove(s);
                }
            }
            catch (Exception e)
            {
                result = e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Record count taken from the length of the first dataset input's values; it throws if the
        /// dataset has no inputs or the first one has none. Many conversion and Calculate loops use
        /// _ROMDataSet.RecordCount instead, a separate member of the dataset.
        /// </summary>
        public int RecordCount
        {
            get
            {
                DataSetVariable dv = this._ROMDataSet.Inputs[0];
                return dv.GetValues().Length;
            }
        }

        /// <summary>
        /// This getter and the ones below return the live dictionaries, not copies, so a caller's
        /// edits change this object's state.
        /// </summary>
        public Dictionary<string, DataSetVariable> Inputs
        {
            get
            {
                return this._Inputs;
            }
        }

        public Dictionary<string, DataSetVariable> Outputs
        {
            get
            {
                return this._Outputs;
            }
        }

        public Dictionary<string, DataSetConstantVariable> Constants
        {
            get
            {
                return this._Constants;
            }
        }

        public Dictionary<string, string> Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        public Dictionary<string, DataSetTuningFactorGroup> TuningFactors
        {
            get
            {
                return this._TuningFactors;
            }
        }

        public Dictionary<string, double> MiscTuningFactors
        {
            get
            {
                return this._MiscTuningFactors;
            }
        }

        public Dictionary<string, double> ModelTuningSettings
        {
            get
            {
                return this._ModelTuningSettings;
            }
        }

        /// <summary>
        /// Must be set before any load or calculation that can log, since WriteLog passes it
        /// straight to File.AppendAllText, which throws for a null path.
        /// </summary>
        public string LogFile
        {
            get
            {
                return this._LogFile;
            }
            set
            {
                this._LogFile = value;
            }
        }

        /// <summary>
        /// False when ScreenOutputs found the tunable mass-balance outputs incomplete; stays true
        /// if screening found all of them or had no list for the template.
        /// </summary>
        public bool YieldTuning
        {
            get
            {
                return this._yieldTuning;
            }
        }

        /// <summary>
        /// Empties and nulls five of the dictionaries, leaving _MiscTuningFactors and
        /// _ModelTuningSettings as they are. Afterwards the getters for those five return null, and
        /// any later load step that writes to them would throw.
        /// </summary>
        public void Clear()
        {
            this._Inputs.Clear();
            this._Inputs = null;

            this._Outputs.Clear();
            this._Outputs = null;

            this._Constants.Clear();
            this._Constants = null;

            this._Attributes.Clear();
            this._Attributes = null;

            this._TuningFactors.Clear();
            this._TuningFactors = null;
        }

        /// <summary>
        /// Appends the message and a line break in two writes with no timestamp; I/O exceptions are
        /// not caught and go to whichever step was logging.
        /// </summary>
        private void WriteLog(string msg)
        {
            File.AppendAllText(this._LogFile, msg);
            File.AppendAllText(this._LogFile, Environment.NewLine);
        }


        // calculations
        private List<string> HL_VOL_VARS = new List<string>() { "FEEDVOL", "LCNVOL", "MCNVOL", "HCNVOL", "LCOVOL", "HCOVOL", "BOTVOL", "RFTVOL", "RF1VOL", "RF2VOL", "AROVOL", "RAFVOL", "NAPVOL", "LGOVOL", "HGOVOL", "TARVOL", "KERVOL", "DSLVOL", "UCOVOL" };

        /// <summary>
        /// Light-end volume IDs whose fraction uses one SG value from GetValueOrDefault(name),
        /// while the volume IDs in HL_VOL_VARS above use the dataset's SG series or constant for
        /// each record.
        /// </summary>
        private List<string> LE_VOL_VARS_CONST_SG = new List<string>() { "C3VOL", "C32VOL", "NC4VOL", "IC4VOL", "UC4VOL", "C5SVOL", "H2VOL", "FGSVOL", "H2SVOL", "COKVOL" };

        /// <summary>
        /// Sulfur IDs that LoadDepVarsForTuning turns into relative sulfur outputs divided by feed
        /// sulfur.
        /// </summary>
        private List<string> SUL_VARS = new List<string>() { "C5SSUL", "LCNSUL", "MCNSUL", "HCNSUL", "LCOSUL", "HCOSUL", "BOTSUL", "COKSUL", "NAPSUL", "LGOSUL", "HGOSUL", "TARSUL" };

        /// <summary>
        /// Mass-flow IDs used when BASIS_HL is MASS; the light-end mass lists below are used when
        /// BASIS_LE is MASS.
        /// </summary>
        private List<string> HL_MASS_VARS = new List<string>() { "C3MASS", "C32MASS", "NC4MASS", "IC4MASS", "UC4MASS", "C5SMASS", "LCNMASS", "MCNMASS", "HCNMASS", "LCOMASS", "HCOMASS", "BOTMASS", "COKMASS", "RFTMASS", "RF1MASS", "RF2MASS", "AROMASS", "RAFMASS", "NAPMASS", "LGOMASS", "HGOMASS", "TARMASS", "KERMASS", "DSLMASS", "UCOMASS" };

        /// <summary>
        /// Molar and light-end mass lists exist per template family; LoadDepVarsForTuning picks the
        /// HCR pair, then the REF pair, else the OTHER pair.
        /// </summary>
        private List<string> MOL_VARS_HCR = new List<string>() { "H2MOL", "FGSMOL", "H2SMOL" };

        private List<string> LE_MASS_VARS_HCR = new List<string>() { "H2MASS", "FGSMASS", "H2SMASS" };

        private List<string> MOL_VARS_REF = new List<string>() { "FGSMOL", "H2MOL" };

        private List<string> LE_MASS_VARS_REF = new List<string>() { "FGSMASS", "H2MASS" };

        private List<string> MOL_VARS_OTHER = new List<string>() { "FGSMOL", "H2SMOL" };

        private List<string> LE_MASS_VARS_OTHER = new List<string>() { "FGSMASS", "H2SMASS" };

        /// <summary>
        /// Stream prefixes that GetStdRho pairs with the RHOAIR constant; every other prefix is
        /// paired with RHOH2O.
        /// </summary>
        private List<string> AIR_STDCOND = new List<string>() { "FGS", "H2S", "H2" };

        /// <summary>
        /// Format for the unknown-type log line: {0} is the caller's label for the value, {1} its
        /// runtime type, which formats as empty when the value is null.
        /// </summary>
        private string TypeError = errPrefix + "{0} is an unknown data type: {1}";

        /// <summary>
        /// Maps a measured variable ID to the ID the model is tuned on by replacing the first
        /// matching suffix, tested as MASS, VOL, MOL then SUL. Replace changes every occurrence in
        /// the string. LCNVOL becomes LCNFRAC, H2SMOL becomes H2SFRAC, C5SSUL becomes C5SRELSUL,
        /// and an ID with none of the four comes back unchanged.
        /// </summary>
        private string GetNNAnalog(string varID)
        {
            string NNVarID = varID;

            if (varID.Contains("MASS"))
            {
                NNVarID = NNVarID.Replace("MASS", "FRAC");
            }
            else if (varID.Contains("VOL"))
            {
                NNVarID = NNVarID.Replace("VOL", "FRAC");
            }
            else if (varID.Contains("MOL"))
            {
                NNVarID = NNVarID.Replace("MOL", "FRAC");
            }
            else if (varID.Contains("SUL"))
            {
                NNVarID = NNVarID.Replace("SUL", "RELSUL");
            }

            return NNVarID;
        }

        /// <summary>
        /// Asks ROMTemplateHelper for the template's tunable mass-balance variable list and screens
        /// the outputs against it. A null list means no screening, and YieldTuning stays true.
        /// </summary>
        private int ScreenOutputsForYieldTuning()
        {
            int result = 0;

            List<string> varlist = null;
            ROMTemplateHelper tempHelper = new ROMTemplateHelper();

            varlist = tempHelper.GetTunableMassBalanceVariables(this._ROMTemplate.ID);

            if (varlist != null)
            {
                result = ScreenOutputs(varlist);
            }
            
            return result;
        }

        /// <summary>
        /// Splits the list into IDs present in _Outputs and IDs missing. If none are missing it
        /// returns with YieldTuning still true. Otherwise YieldTuning is cleared; when some but not
        /// all are present, the present ones are also removed from _Outputs and both lists are
        /// logged. For a list of A, B and C with outputs holding A and B, A and B are removed, the
        /// log names A and B as skipped and asks for C.
        /// </summary>
        private int ScreenOutputs(List<string> varlist)
        {
            int result = 0;

            List<string> removeitems = new List<string>();
            List<string> keepitems = new List<string>();

            for (int i = 0; i < varlist.Count; i++)
            {
                // Keys.Contains here is the LINQ extension on the key collection, so it checks the
                // list entry against every key with default string equality, case included.
                if (this._Outputs.Keys.Contains(varlist[i]))
                {
                    keepitems.Add(varlist[i]);
                }
                else
                {
                    removeitems.Add(varlist[i]);
                }
            }

            if (removeitems.Count == 0)
            {
                return result;
            }


            // When none of the list is present nothing is removed or logged, but the flag below is
            // still cleared.
            if (keepitems.Count > 0 && keepitems.Count < varlist.Count)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < keepitems.Count; i++)
                {
                    this._Outputs.Remove(keepitems[i]);

                    if (i == 0)
                    {
                        sb.Append(keepitems[i]);
                    }
                    else
                    {
                        sb.Append(", " + keepitems[i]);
                    }
                }

                this.WriteLog("Tuning factors will not be estimated for the following variables due to an incomplete dataset: " + sb.ToString() + ".");

                sb.Clear();

                for (int i = 0; i < removeitems.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(removeitems[i]);
                    }
                    else
                    {
                        sb.Append(", " + removeitems[i]);
                    }
                }

                this.WriteLog("Provide data for the following variables to estimate these tuning factors: " + sb.ToString() + ".");
            }

            // Reached whenever at least one listed variable is missing, whether or not anything
            // was removed.
            this._yieldTuning = false;

            return result;
        }

        /// <summary>
        /// Reads a named attribute from a node as a double in invariant culture, so "1.5" parses
        /// the same on any machine locale. It returns false with value 0.0 when the attribute is
        /// absent; an unparseable value throws FormatException, which is not caught here.
        /// </summary>
        public bool ReadTuningFactorValue(XmlNode tfgNode, string attributeName, out double value)
        {
            value = 0.0;

            XmlAttribute attr = tfgNode.Attributes[attributeName];

            if (attr != null)
            {
                value = Convert.ToDouble(attr.Value, CultureInfo.InvariantCulture);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds tuning factor groups and misc factors from a separate XML file and merges them
        /// into the dictionaries by key. It needs _ROMTemplate loaded, since gammas are seeded from
        /// the template's independent variables. File and parse errors are not caught, so they
        /// reach the caller; the return value is always 0 when the method completes.
        /// </summary>
        public int LoadTuningFactors(string filepath)
        {
            int result = 0;

            ROMVariable[] indepVars = this._ROMTemplate.GetIndepVars();

            // open the file
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filepath);

            // get all tuning factor groups
            XmlNodeList tfGroupNodeLst = doc.GetElementsByTagName("tuningfactorgroup");

            for (int i = 0; i < tfGroupNodeLst.Count; i++)
            {
                XmlNode tfgNode = tfGroupNodeLst.Item(i);

                // mandatory attribute - dependent variable ID
                XmlAttribute depNodeAttr = tfgNode.Attributes["depid"];

                // A group without depid is skipped entirely, because the dependent ID is the
                // dictionary key.
                if (depNodeAttr != null)
                {
                    // this tuning factor group id
                    string depVarID = depNodeAttr.Value;

                    // new tuning factor group
                    DataSetTuningFactorGroup dstfg = new DataSetTuningFactorGroup();
                    dstfg.DepID = depVarID;
                    dstfg.Alpha = 1.0;
                    // Defaults used when the file omits an attribute: alpha 1 within 0.0001 to
                    // 1000, beta 0 within ±1e8.
                    dstfg.AlphaLower = 0.0001;
                    dstfg.AlphaUpper = 1000.0;
                    dstfg.Beta = 0.0;
                    dstfg.BetaLower = -1.0e+8;
                    dstfg.BetaUpper = 1.0e+8;

                    // gammas are initialized to zero
                    List<DataSetGamma> dsgammas = new List<DataSetGamma>();
                    // Gammas are seeded for every independent variable of the template, so the
                    // file's gamma entries only adjust these through the Set calls below.
                    for (int j = 0; j < indepVars.Length; j++)
                    {
                        DataSetGamma gam = new DataSetGamma();
                        gam.IndepID = indepVars[j].ID;
                        gam.Value = 0.0;
                        gam.LowerBound = -1.0e+8;
                        gam.UpperBound = 1.0e+8;
                        dsgammas.Add(gam);
                    }
                    dstfg.Gammas = dsgammas.ToArray();


                    // load up the values from file (if they exist)
                    double value;

                    #region   tuning factor group attributes

                    // alpha
                    if (this.ReadTuningFactorValue(tfgNode, "alpha", out value))
                    {
                        dstfg.Alpha = value;
                    }
                    // alpha lower
                    if (this.ReadTuningFactorValue(tfgNode, "alpha_lower", out value))
                    {
                        dstfg.AlphaLower = value;
                    }
                    // alpha upper
                    if (this.ReadTuningFactorValue(tfgNode, "alpha_upper", out value))
                    {
                        dstfg.AlphaUpper = value;
                    }
                    // beta
                    if (this.ReadTuningFactorValue(tfgNode, "beta", out value))
                    {
                        dstfg.Beta = value;
                    }
                    // beta lower
                    if (this.ReadTuningFactorValue(tfgNode, "beta_lower", out value))
                    {
                        dstfg.BetaLower = value;
                    }
                    // beta upper
                    if (this.ReadTuningFactorValue(tfgNode, "beta_upper", out value))
                    {
                        dstfg.BetaUpper = value;
                    }
                    // var score
                    if (this.ReadTuningFactorValue(tfgNode, "VAR_SCALE_ERROR", out value))
                    {
                        dstfg.ScaleError = value;
                    }
                    // beta score
                    if (this.ReadTuningFactorValue(tfgNode, "BETA_SCALE_ERROR", out value))
                    {
                        dstfg.BetaScaleError = value;
                    }
                    // alpha score
                    if (this.ReadTuningFactorValue(tfgNode, "ALPHA_SCALE_ERROR", out value))
                    {
                        dstfg.AlphaScaleError = value;
                    }

                    #endregion

                    #region   tuning factor group gammas

                    // all gammas for a depVar
                    XmlNode gammaNodes = tfgNode.SelectSingleNode("gammas");

                    // Each gamma child needs both value and indepid, and others are skipped; the
                    // value attribute is then parsed again through ReadTuningFactorValue so it
                    // shares the invariant-culture rule.
                    if (gammaNodes != null && gammaNodes.HasChildNodes)
                    {
                        for (int j = 0; j < gammaNodes.ChildNodes.Count; j++)
                        {
                            XmlNode gamNode = gammaNodes.ChildNodes[j];

                            XmlAttribute gamNodeAttr = gamNode.Attributes["value"];

                            XmlAttribute indepIDAttr = gamNode.Attributes["indepid"];

                            if (gamNodeAttr != null && indepIDAttr != null)
                            {
                                // value
                                if (this.ReadTuningFactorValue(gamNode, "value", out value))
                                {
                                    dstfg.SetGammaValue(indepIDAttr.Value, value);
                                }
                                // lower bound
                                if (this.ReadTuningFactorValue(gamNode, "lower_bound", out value))
                                {
                                    dstfg.SetGammaLowerBoundValue(indepIDAttr.Value, value);
                                }
                                // upper bound
                                if (this.ReadTuningFactorValue(gamNode, "upper_bound", out value))
                                {
                                    dstfg.SetGammaUpperBoundValue(indepIDAttr.Value, value);
                                }
                                // score
                                if (this.ReadTuningFactorValue(gamNode, "GAMMA_SCALE_ERROR", out value))
                                {
                                    dstfg.SetGammaScaleError(indepIDAttr.Value, value);
                                }
                            }
                        }
                    }

                    #endregion

                    // add it to the dictionary
                    this._TuningFactors[depVarID] = dstfg;
                }
            }

            // get all misc tuning factor groups
            tfGroupNodeLst = doc.GetElementsByTagName("misctuningfactorgroup");
            
            // Each child of a misctuningfactorgroup becomes one name-to-value entry. A missing
            // name or value attribute leaves that local at its initial value, and a later child
            // with the same name overwrites an earlier one, including across groups.
            for (int i = 0; i < tfGroupNodeLst.Count; i++)
            {
                // the misc tuning factor group node
                XmlNode tfgNode = tfGroupNodeLst.Item(i);

                if (tfgNode.HasChildNodes)
                {
                    for (int j = 0; j < tfgNode.ChildNodes.Count; j++)
                    { 
                        // all misc factors
                        string name = "";
                        double value = 0.0;

                        // this misc tf node
                        XmlNode miscFacNode = tfgNode.ChildNodes[j];

                        // mandatory attribute - name
                        XmlAttribute miscFacNamedAttr = miscFacNode.Attributes["name"];

                        // load up the values from file (if it exist)
                        if (miscFacNamedAttr != null)
                        {
                            name = miscFacNamedAttr.Value;
                        }

                        // value
                        XmlAttribute miscFacValueAttr = miscFacNode.Attributes["value"];

                        if (miscFacValueAttr != null)
                        {
                            value = Convert.ToDouble(miscFacValueAttr.Value, CultureInfo.InvariantCulture);
                        }

                        // add it to the dictionary
                        this._MiscTuningFactors[name] = value;
                    }
                }
            }

            // success
            return result;
        }

        /// <summary>
        /// Builds the tuning inputs: every NN-flagged template input with defaults, plus special
        /// inputs per template family. It then fills each one from the dataset after unit
        /// conversion, or derives it from other dataset variables when the dataset lacks it. The
        /// first failing conversion or derivation stops the loop and its code is returned; inputs
        /// that match no rule keep the template default series.
        /// </summary>
        public int LoadIndepVarsForTuning()
        {
            int result = 0;

            // initializing all inputs with attribute NN
            foreach (ROMVariable rv_rshell in this._ROMTemplate.GetNNVars(this._ROMTemplate.Vars.InputVars))
            {
                DataSetVariable dsVar = new DataSetVariable();
                dsVar.SetDefaultValues(this.RecordCount, rv_rshell.DefaultValue);
                dsVar.ID = rv_rshell.ID;
                dsVar.Name = rv_rshell.DisplayName;
                dsVar.UOM = rv_rshell.UOM;
                this._Inputs[rv_rshell.ID] = dsVar;
            }

            // customize special cases
            if (this._ROMTemplate.ID.Contains("REF_"))
            {
                this.CustomizeInputsForTuning("MEABP");
                this.CustomizeInputsForTuning("FEEDHYD");
            }
            if (this._ROMTemplate.ID.Contains("VB_"))
            {
                this.CustomizeInputsForTuning("FURNACETEMP");
            }
            if (this._ROMTemplate.ID.Contains("HCR_"))
            {
                this.CustomizeInputsForTuning("CONVERSION");
            }

            // loading available data
            foreach (KeyValuePair<string, DataSetVariable> entry in this._Inputs)
            {
                DataSetVariable rshellVar = this._ROMDataSet.GetVariable(entry.Key);

                if (rshellVar != null)
                {
                    // Conversion changes the dataset variable in place, so later methods that read
                    // the same dataset variable see values already in template units and skip
                    // converting again.
                    result = this.ConvertToInternalUOM(rshellVar);

                    if (result != 0)
                    {
                        // break out of the loop
                        break;
                    }

                    // Assigns the dataset's VarValues reference, so the input and the dataset
                    // variable then share the same record objects.
                    entry.Value.VarValues = rshellVar.VarValues;
                }
                else
                {
                    // feed mass from volume
                    if (entry.Key.ToUpper() == "FEEDMASS" && this._Attributes["BASIS_HL"].ToUpper() == "VOLUME")
                    {
                        result = this.CalculateMassFlowFromVolumeFlow(entry.Value.ID);

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    // With BASIS_NA other than NA, the dataset holds a combined FEEDNA value, and
                    // FEEDAROM and FEEDNAPH are split from it.
                    if (this._ROMTemplate.ID.Contains("REF_") && this._Attributes["BASIS_NA"].ToUpper() != "NA" && entry.Key.ToUpper() == "FEEDAROM")  // feed aromatics
                    {
                        result = this.CalculateFEEDAROM();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    if (this._ROMTemplate.ID.Contains("REF_") && this._Attributes["BASIS_NA"].ToUpper() != "NA" && entry.Key.ToUpper() == "FEEDNAPH")  // feed naphthenes
                    {
                        result = this.CalculateFEEDNAPH();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    // CalculateMEABP and CalculateFEEDHYD read FEEDNAPH and FEEDAROM from _Inputs
                    // when BASIS_NA is not NA, so those two entries must already have been derived
                    // when these keys are reached in the loop.
                    if (this._ROMTemplate.ID.Contains("REF_") && entry.Key.ToUpper() == "MEABP")  // mean average boiling point
                    {
                        result = this.CalculateMEABP();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    if (this._ROMTemplate.ID.Contains("REF_") && entry.Key.ToUpper() == "FEEDHYD")  // feed hydrogen
                    {
                        result = this.CalculateFEEDHYD();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    if (this._ROMTemplate.ID.Contains("VB_") && entry.Key.ToUpper() == "FURNACETEMP")  // furnace temperature
                    {
                        result = this.CalculateFURNACETEMP();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }

                    if (this._ROMTemplate.ID.Contains("HCR_") && entry.Key.ToUpper() == "CONVERSION")  // conversion
                    {
                        result = this.CalculateHCRCONVERSION();

                        if (result != 0)
                        {
                            // break out of the loop
                            break;
                        }

                        continue;
                    }
                }
            }

            // success
            return result;
        }

        /// <summary>
        /// Loads outputs for tuning from the dataset's outputs. NN-flagged ones are converted and
        /// stored as they are. Others are turned into their NN analog (a mass fraction, relative
        /// sulfur or viscosity index) by the first rule that matches the ID and basis attribute.
        /// IDs unknown to the template are logged and skipped, and IDs matching no rule are left
        /// out.
        /// </summary>
        public int LoadDepVarsForTuning()
        {
            int result = 0;

            // load up only the NN variables that are available in data
            for (int i = 0; i < this._ROMDataSet.Outputs.Length; i++)
            {
                DataSetVariable rshellVar = this._ROMDataSet.Outputs[i];

                ROMVariable rv_rs = this._ROMTemplate.GetVariable(rshellVar.ID);

                if (rv_rs == null)
                {
                    this.WriteLog(errPrefix + rshellVar.ID + " does not exist in template");
                    continue;
                }

                // The stored entry is the dataset's own object, now in template units.
                if (rv_rs.NN)
                {
                    result = this.ConvertToInternalUOM(rshellVar);

                    if (result != 0)
                    {
                        // break out of the loop
                        break;
                    }

                    this._Outputs[rshellVar.ID] = rshellVar;
                }
                else
                {
                    List<string> molVars;
                    List<string> leMassVars;

                    // HCR is tested before REF, so an ID containing both uses the HCR lists.
                    if (this._ROMTemplate.ID.Contains("HCR"))
                    {
                        molVars = this.MOL_VARS_HCR;
                        leMassVars = this.LE_MASS_VARS_HCR;
                    }
                    else if (this._ROMTemplate.ID.Contains("REF"))
                    {
                        molVars = this.MOL_VARS_REF;
                        leMassVars = this.LE_MASS_VARS_REF;
                    }
                    else // everything else
                    {
                        molVars = this.MOL_VARS_OTHER;
                        leMassVars = this.LE_MASS_VARS_OTHER;
                    }

                    // if basis is volume, then calculate mass
                    if (this.HL_VOL_VARS.Contains(rshellVar.ID) && this._Attributes["BASIS_HL"].ToUpper() == "VOLUME")
                    {
                        result = this.CalculateMassFractionFromVolumeFlowAndSG(rshellVar.ID);

                        if (result == 0)
                        {
                            continue;   // continue on success
                        }
                        else
                        {
                            break;      // break out of the loop
                        }
                    }

                    // if basis is volume, then calculate mass
                    if (this.LE_VOL_VARS_CONST_SG.Contains(rshellVar.ID) && this._Attributes["BASIS_HL"].ToUpper() == "VOLUME")
                    {
                        result = this.CalculateMassFractionFromVolumeFlowAndConstantSG(rshellVar.ID);

                        if (result == 0)
                        {
                            continue;   // continue on success
                        }
                        else
                        {
                            break;      // break out of the loop
                        }
                    }

                    // if basis is molar, then calculate mass
                    if (molVars.Contains(rshellVar.ID) && this._Attributes["BASIS_LE"].ToUpper() == "MOLAR")
                    {
                        result = this.CalculateMassFractionFromMolarFlowAndMW(rshellVar.ID);

                        if (result == 0)
                        {
                            continue;   // continue on success
                        }
                        else
                        {
                            break;      // break out of the loop
                        }
                    }

                    // if basis is mass, then calculate mass
                    if ((HL_MASS_VARS.Contains(rshellVar.ID) && this._Attributes["BASIS_HL"].ToUpper() == "MASS") ||
                        (leMassVars.Contains(rshellVar.ID) && this._Attributes["BASIS_LE"].ToUpper() == "MASS"))
                    {
                        result = this.CalculateMassFractionFromMassFlow(rshellVar.ID);

                        if (result == 0)
                        {
                            continue;   // continue on success
                        }
                        else
                        {
                            break;      // break out of the loop
                        }
                    }

                    // convert to relative sulfur
                    if (this.SUL_VARS.Contains(rshellVar.ID))
                    {
                        result = this.CalculateRelativeSulfurFromSulfur(rshellVar.ID);

                        if (result == 0)
                        {
                            continue;   // continue on success
                        }
                        else
                        {
                            break;      // break out of the loop
                        }
                    }

                    // viscosity index
                    if (this._ROMTemplate.ID.Contains("VB_") && rshellVar.ID.ToUpper().Contains("VISC_122"))
                    {
                        string colname = rshellVar.ID.ToUpper().Substring(0, 3);
                        result = this.CalculateVBViscIdx(colname);

                        if (result != 0)
                        {
                            break;      // break out of the loop
                        }

                        continue;
                    }
                }
            }

            // special cases
            if (this._ROMTemplate.ID == "REF_SEMI_A" || this._ROMTemplate.ID == "REF_CONT_A")
            {
                result = this.CalculateAROHYD();
            }

            // success
            return result;
        }

        /// <summary>
        /// Reads the first modeltunesettings element anywhere in the file and stores each child
        /// under its element name as a double parsed from its inner XML in invariant culture. If
        /// the file has no such element the [0] indexer returns null and the enumerator call
        /// throws; nothing here catches it.
        /// </summary>
        public int LoadTuningSettings(string filepath)
        {
            int result = 0;

            // all independent variables
            ROMVariable[] indepVars = this._ROMTemplate.GetIndepVars();

            // open the file
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filepath);

            // get all model tuning setting
            IEnumerator xnlstenum = doc.GetElementsByTagName("modeltunesettings")[0].GetEnumerator();

            while (xnlstenum.MoveNext())
            {
                // this tuning factor group node
                XmlNode setNode = (XmlNode)xnlstenum.Current;

                if (setNode != null)
                {
                    // load up the values
                    this._ModelTuningSettings[setNode.Name] = Convert.ToDouble(setNode.InnerXml, CultureInfo.InvariantCulture);
                }
            }

            // success
            return result;
        }

        /// <summary>
        /// Converts a dataset series in place to the template's unit for that ID. An unknown ID
        /// logs and returns 1; units equal ignoring case return 0 with no work, which is what makes
        /// a repeated call on the same variable a no-op. The first failing record is logged and
        /// stops the loop with 1.
        /// </summary>
        private int ConvertToInternalUOM(DataSetVariable dsvar)
        {
            int result = 0;

            string varid = dsvar.ID;

            ROMVariable rv_rs = this._ROMTemplate.GetVariable(varid);

            if (rv_rs == null)
            {
                this.WriteLog(errPrefix + varid + " does not exist in template");
                return 1;
            }

            // skip uom conversion
            if (rv_rs.UOM.ToUpper() == dsvar.UOM.ToUpper())
            {
                return 0;
            }

            // The loop runs to the dataset's RecordCount, so VarValues must have at least that
            // many entries; the physical type is set before each call because _iuc's conversion
            // depends on it.
            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double result1 = 0.0;

                double var1 = dsvar.VarValues[i].Value;

                this._iuc.SetPhysicalType(rv_rs.PhysicalType);
                result = this._iuc.Convert(dsvar.UOM, var1, rv_rs.UOM, ref result1);

                if (result == 0)
                {
                    dsvar.VarValues[i].Value = result1;
                }
                else
                {
                    this.WriteLog("Error converting " + varid + " from " + dsvar.UOM + " to " + rv_rs.UOM);
                    result = 1;
                    break;
                }
            }

            // The unit is set to the template's after the loop, whatever the loop's outcome.
            dsvar.UOM = rv_rs.UOM;

            return result;
        }

        /// <summary>
        /// Same rule for one constant value: unknown ID gives 1, equal units ignoring case give 0,
        /// and the value and unit change only when the conversion succeeds; on failure the
        /// service's code is returned as it is.
        /// </summary>
        private int ConvertToInternalUOM(DataSetConstantVariable var)
        {
            int result = 0;

            string varid = var.ID;

            ROMVariable rv_rs = this._ROMTemplate.GetVariable(varid);

            if (rv_rs == null)
            {
                this.WriteLog(errPrefix + varid + " does not exist in template");
                return 1;
            }

            // skip uom conversion
            if (var.UOM.ToUpper() == rv_rs.UOM.ToUpper())
            {
                return 0;
            }

            double result1 = 0.0;
            double var1 = var.Value;

            this._iuc.SetPhysicalType(rv_rs.PhysicalType);
            result = this._iuc.Convert(var.UOM, var1, rv_rs.UOM, ref result1);

            if (result == 0)
            {
                var.Value = result1;
                var.UOM = rv_rs.UOM;
            }
            else
            {
                this.WriteLog("Error converting " + varid + " from " + var.UOM + " to " + rv_rs.UOM);
            }

            return result;
        }

        /// <summary>
        /// Lets callers that hold a variable or a constant as object convert either; any other
        /// type, null included, logs TypeError with the given label and returns 1.
        /// </summary>
        private int ConvertToInternalUOM(object var, string name)
        {
            if (var is DataSetVariable)
            {
                return ConvertToInternalUOM(var as DataSetVariable);
            }
            else if (var is DataSetConstantVariable)
            {
                return ConvertToInternalUOM(var as DataSetConstantVariable);
            }
            else
            {
                this.WriteLog(string.Format(TypeError, name, var != null ? var.GetType() : null));
            }

            return 1;
        }

        /// <summary>
        /// Per-record value: the series entry at record for a variable, the single value for a
        /// constant, otherwise the template default of varname as a variable, then as a constant,
        /// then 0.0. The dataset's objects are read as they are, so callers convert them first.
        /// </summary>
        private double GetValueOrDefault(object var, string varname, int record)
        {
            if (var is DataSetVariable)
            {
                return (var as DataSetVariable).VarValues[record].Value;
            }
            else if (var is DataSetConstantVariable)
            {
                return (var as DataSetConstantVariable).Value;
            }
            else
            {
                ROMVariable rv_rshellVar = this._ROMTemplate.GetVariable(varname);

                if (rv_rshellVar == null)
                {
                    rv_rshellVar = this._ROMTemplate.GetConstantVariable(varname);

                    // no default value
                    if (rv_rshellVar == null)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return rv_rshellVar.DefaultValue;
                    }
                }
                else
                {
                    return rv_rshellVar.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Like the overload above without a record index, but it checks the template's constants
        /// before its variables for the default.
        /// </summary>
        private double GetValueOrDefault(object var, string varname)
        {
            if (var is DataSetConstantVariable)
            {
                return (var as DataSetConstantVariable).Value;
            }
            else
            {
                ROMVariable rv_rshellVar = this._ROMTemplate.GetConstantVariable(varname);

                if (rv_rshellVar == null)
                {
                    rv_rshellVar = this._ROMTemplate.GetVariable(varname);

                    // no default value
                    if (rv_rshellVar == null)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return rv_rshellVar.DefaultValue;
                    }
                }
                else
                {
                    return rv_rshellVar.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Looks up a dataset constant by name and returns its value without any unit conversion;
        /// if absent it falls back to the template constant's default, then to 0.0.
        /// </summary>
        private double GetValueOrDefault(string varname)
        {
            DataSetConstantVariable var = this._ROMDataSet.GetConstantVariable(varname);

            if (var == null)
            {
                ROMVariable rv_rshellVar = this._ROMTemplate.GetConstantVariable(varname);

                // no default value
                if (rv_rshellVar == null)
                {
                    return 0.0;
                }
                else
                {
                    return rv_rshellVar.DefaultValue;
                }
            }
            else
            {
                return var.Value;
            }
        }

        /// <summary>
        /// Picks RHOAIR for streams in AIR_STDCOND and RHOH2O otherwise. A dataset constant is
        /// converted in place to template units and returned; without one the template constant's
        /// default is used, which requires the template to declare it.
        /// </summary>
        private double GetStdRho(string strmID)
        {
            string rho = AIR_STDCOND.Contains(strmID) ? "RHOAIR" : "RHOH2O";

            DataSetConstantVariable var = this._ROMDataSet.GetConstantVariable(rho);

            // only read from the constant value
            if (var != null)
            {
                this.ConvertToInternalUOM(var);
                return var.Value;
            }

            return this._ROMTemplate.GetConstantVariable(rho).DefaultValue;
        }

        /// <summary>
        /// Fills the FEEDMASS input from volume and SG as volume times SG times standard density,
        /// record by record. From FEEDMASS it derives FEED, FEEDVOL and FEEDSG, so GetStdRho uses
        /// RHOH2O. SG may be a dataset series or a constant. Example: volume 100, SG 0.9 and a
        /// standard density of 1000 give 90000.
        /// </summary>
        private int CalculateMassFlowFromVolumeFlow(string varID)
        {
            int result = 0;

            DataSetVariable massVar = this._Inputs[varID];
            // The entry's series is reset to template defaults and the template unit first, so
            // records are sized to the dataset count before being overwritten.
            massVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(massVar.ID).DefaultValue);
            massVar.UOM = this._ROMTemplate.GetVariable(massVar.ID).UOM;

            string baseStrmID = massVar.ID.Substring(0, massVar.ID.Length - "MASS".Length);
            string volVarName = massVar.ID.Replace("MASS", "VOL");
            string sgVarName = massVar.ID.Replace("MASS", "SG");
            double rho_std = this.GetStdRho(baseStrmID);

            DataSetVariable volVar = this._ROMDataSet.GetVariable(volVarName);
            object sgVar = this._ROMDataSet.GetVariable(sgVarName);

            // look in contants
            if (sgVar == null)
            {
                sgVar = this._ROMDataSet.GetConstantVariable(sgVarName);
            }

            if (volVar == null)
            {
                this.WriteLog(errPrefix + volVarName + " does not exist in dataset");
                return 1;
            }

            if (sgVar == null)
            {
                this.WriteLog(errPrefix + sgVarName + " does not exist in dataset");
                return 1;
            }

            // convert volume
            result = this.ConvertToInternalUOM(volVar);

            if (result != 0)
            {
                return result;
            }

            // convert gravity
            result = this.ConvertToInternalUOM(sgVar, "SG Variable");

            if (result != 0)
            {
                return result;
            }

            // it has to be an independent variable
            if (sgVar is DataSetVariable)
            {
                for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
                {
                    massVar.VarValues[i].Value = volVar.VarValues[i].Value * (sgVar as DataSetVariable).VarValues[i].Value * rho_std;
                }
            }
            else if (sgVar is DataSetConstantVariable)
            {
                for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
                {
                    massVar.VarValues[i].Value = volVar.VarValues[i].Value * (sgVar as DataSetConstantVariable).Value * rho_std;
                }
            }
            else
            {
                this.WriteLog(string.Format(TypeError, "SG Variable", sgVar != null ? sgVar.GetType() : null));
            }

            return result;
        }

        /// <summary>
        /// Creates the NN analog output for a heavy volume ID: mass is volume times SG times
        /// standard density, divided by the converted or derived FEEDMASS input for the same
        /// record. LCNVOL gives LCNFRAC, base LCN, LCNVOL and LCNSG. A zero feed mass yields an
        /// infinite or NaN fraction, since double division does not throw.
        /// </summary>
        private int CalculateMassFractionFromVolumeFlowAndSG(string varID)
        {
            int result = 0;

            DataSetVariable fracVar = new DataSetVariable();
            fracVar.ID = this.GetNNAnalog(varID);
            fracVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(fracVar.ID).DefaultValue);
            fracVar.UOM = this._ROMTemplate.GetVariable(fracVar.ID).UOM;

            string baseStrmID = fracVar.ID.Substring(0, fracVar.ID.Length - "FRAC".Length);
            string volVarName = fracVar.ID.Replace("FRAC", "VOL");
            string sgVarName = fracVar.ID.Replace("FRAC", "SG");
            double rho_std = this.GetStdRho(baseStrmID);

            DataSetVariable volVar = this._ROMDataSet.GetVariable(volVarName);
            object sgVar = this._ROMDataSet.GetVariable(sgVarName);

            // look in contants
            if (sgVar == null)
            {
                sgVar = this._ROMDataSet.GetConstantVariable(sgVarName);
            }

            if (volVar == null)
            {
                this.WriteLog(errPrefix + volVarName + " does not exist in dataset");
                return 1;
            }

            if (sgVar == null)
            {
                this.WriteLog(errPrefix + sgVarName + " does not exist in dataset");
                return 1;
            }

            // convert volume
            result = this.ConvertToInternalUOM(volVar);

            if (result != 0)
            {
                return result;
            }

            // convert gravity
            result = this.ConvertToInternalUOM(sgVar, "SG Variable");

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double _sgvalue = this.GetValueOrDefault(sgVar, sgVarName, i);

                double mass = volVar.VarValues[i].Value * _sgvalue * rho_std;
                // _Inputs["FEEDMASS"] must exist; without it the indexer throws
                // KeyNotFoundException, which LoadTuningData's catch turns into the result.
                double mass_total = this._Inputs["FEEDMASS"].GetValues()[i];

                fracVar.VarValues[i].Value = mass / mass_total;
            }

            this._Outputs[fracVar.ID] = fracVar;

            return result;
        }

        /// <summary>
        /// Same fraction as above for light ends, but SG comes from GetValueOrDefault(name): a
        /// dataset constant, else the template constant default, else 0.0. H2VOL maps to H2FRAC and
        /// base H2, which GetStdRho pairs with RHOAIR.
        /// </summary>
        private int CalculateMassFractionFromVolumeFlowAndConstantSG(string varID)
        {
            int result = 0;

            DataSetVariable fracVar = new DataSetVariable();
            fracVar.ID = this.GetNNAnalog(varID);
            fracVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(fracVar.ID).DefaultValue);
            fracVar.UOM = this._ROMTemplate.GetVariable(fracVar.ID).UOM;

            string volVarName = fracVar.ID.Replace("FRAC", "VOL");
            string sgVarName = fracVar.ID.Replace("FRAC", "SG");
            string baseStrmID = fracVar.ID.Substring(0, fracVar.ID.Length - "FRAC".Length);
            double rho_std = this.GetStdRho(baseStrmID);

            DataSetVariable volVar = this._ROMDataSet.GetVariable(volVarName);

            if (volVar == null)
            {
                this.WriteLog(errPrefix + volVarName + " does not exist in dataset");
                return 1;
            }

            double sgConstVar = this.GetValueOrDefault(sgVarName);

            // convert volume
            result = this.ConvertToInternalUOM(volVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double mass = volVar.VarValues[i].Value * sgConstVar * rho_std;
                double mass_total = this._Inputs["FEEDMASS"].GetValues()[i];

                fracVar.VarValues[i].Value = mass / mass_total;
            }

            this._Outputs[fracVar.ID] = fracVar;

            return result;
        }

        /// <summary>
        /// Mass fraction from volume times standard density times a factor named after the stream
        /// with FOEFACTOR, found through GetValueOrDefault(name), divided by FEEDMASS per record,
        /// and stored as the NN analog output.
        /// </summary>
        private int CalculateMassFractionFromVolumeFlowAndFOEFactor(string varID)
        {
            int result = 0;

            DataSetVariable fracVar = new DataSetVariable();
            fracVar.ID = this.GetNNAnalog(varID);
            fracVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(fracVar.ID).DefaultValue);
            fracVar.UOM = this._ROMTemplate.GetVariable(fracVar.ID).UOM;

            string baseStrmID = fracVar.ID.Substring(0, fracVar.ID.Length - "FRAC".Length);
            string volVarName = fracVar.ID.Replace("FRAC", "VOL");
            string foeVarName = fracVar.ID.Replace("FRAC", "FOEFACTOR");       

            DataSetVariable volVar = this._ROMDataSet.GetVariable(volVarName);

            if (volVar == null)
            {
                this.WriteLog(errPrefix + volVarName + " does not exist in dataset");
                return 1;
            }

            // convert volume
            result = this.ConvertToInternalUOM(volVar);

            if (result != 0)
            {
                return result;
            }

            double foevar = this.GetValueOrDefault(foeVarName);
            double rho_std = this.GetStdRho(baseStrmID);

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double mass =  rho_std * volVar.VarValues[i].Value * foevar;
                double mass_total = this._Inputs["FEEDMASS"].GetValues()[i];

                fracVar.VarValues[i].Value = mass / mass_total;
            }

            this._Outputs[fracVar.ID] = fracVar;

            return result;
        }

        /// <summary>
        /// Mass fraction from molar flow times molecular weight divided by FEEDMASS per record.
        /// H2SMOL maps to H2SFRAC and H2SMW; the MW comes from a dataset constant or template
        /// default and is used without unit conversion.
        /// </summary>
        private int CalculateMassFractionFromMolarFlowAndMW(string varID)
        {
            int result = 0;

            DataSetVariable fracVar = new DataSetVariable();
            fracVar.ID = this.GetNNAnalog(varID);
            fracVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(fracVar.ID).DefaultValue);
            fracVar.UOM = this._ROMTemplate.GetVariable(fracVar.ID).UOM;

            string molVarName = fracVar.ID.Replace("FRAC", "MOL");
            string mwVarName = fracVar.ID.Replace("FRAC", "MW");

            DataSetVariable molVar = this._ROMDataSet.GetVariable(molVarName);

            if (molVar == null)
            {
                this.WriteLog(errPrefix + molVarName + " does not exist in dataset");
                return 1;
            }

            // convert molar flow
            result = this.ConvertToInternalUOM(molVar);

            if (result != 0)
            {
                return result;
            }

            double mw = this.GetValueOrDefault(mwVarName);

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double mass = molVar.VarValues[i].Value * mw;
                double mass_total = this._Inputs["FEEDMASS"].GetValues()[i];

                fracVar.VarValues[i].Value = mass / mass_total;
            }

            this._Outputs[fracVar.ID] = fracVar;

            return result;
        }

        /// <summary>
        /// Mass fraction from a dataset mass flow after unit conversion, divided by FEEDMASS per
        /// record; LCNMASS gives LCNFRAC.
        /// </summary>
        private int CalculateMassFractionFromMassFlow(string varID)
        {
            int result = 0;

            DataSetVariable fracVar = new DataSetVariable();
            fracVar.ID = this.GetNNAnalog(varID);
            fracVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(fracVar.ID).DefaultValue);
            fracVar.UOM = this._ROMTemplate.GetVariable(fracVar.ID).UOM;
            string massVarName = fracVar.ID.Replace("FRAC", "MASS");

            DataSetVariable massVar = this._ROMDataSet.GetVariable(massVarName);

            if (massVar == null)
            {
                this.WriteLog(errPrefix + massVarName + " does not exist in dataset");
                return 1;
            }

            // convert mass
            result = this.ConvertToInternalUOM(massVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double mass = massVar.VarValues[i].Value;
                double mass_total = this._Inputs["FEEDMASS"].GetValues()[i];

                fracVar.VarValues[i].Value = mass / mass_total;
            }

            this._Outputs[fracVar.ID] = fracVar;

            return result;
        }

        /// <summary>
        /// Relative sulfur is product sulfur divided by feed sulfur per record, with zero feed
        /// sulfur giving 0 rather than a division. Example: 0.5 over 2.0 gives 0.25. C5SSUL maps to
        /// C5SRELSUL and back to C5SSUL for lookup. FEEDSUL is read from _Inputs, where it was
        /// converted during input loading.
        /// </summary>
        private int CalculateRelativeSulfurFromSulfur(string varID)
        {
            int result = 0;

            DataSetVariable relsulVar = new DataSetVariable();
            relsulVar.ID = this.GetNNAnalog(varID);
            relsulVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(relsulVar.ID).DefaultValue);
            relsulVar.UOM = this._ROMTemplate.GetVariable(relsulVar.ID).UOM;
            string sulVarName = relsulVar.ID.Replace("RELSUL", "SUL");

            DataSetVariable sulVar = this._ROMDataSet.GetVariable(sulVarName);

            if (sulVar == null)
            {
                this.WriteLog(errPrefix + sulVarName + " does not exist in dataset");
                return 1;
            }

            // convert sulfur
            result = this.ConvertToInternalUOM(sulVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double relsul = 0.0;
                double sul = this._Inputs["FEEDSUL"].GetValues()[i];

                if (sul == 0.0)
                {
                    relsul = 0.0;
                }
                else
                {
                    relsul = sulVar.VarValues[i].Value / sul;
                }

                relsulVar.VarValues[i].Value = relsul;
            }

            this._Outputs[relsulVar.ID] = relsulVar;

            return result;
        }

        /// <summary>
        /// Fills the MEABP input as a linear function of feed naphthenes, aromatics and SG. With
        /// BASIS_NA of NA the N and A series come from the dataset; otherwise from the inputs split
        /// earlier from FEEDNA. Example: N 30, A 10 and SG 0.75 give about 248.29. All three
        /// sources are converted to template units first.
        /// </summary>
        private int CalculateMEABP()
        {
            int result = 0;

            DataSetVariable meabpVar = this._Inputs["MEABP"];
            meabpVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(meabpVar.ID).DefaultValue);
            meabpVar.UOM = this._ROMTemplate.GetVariable(meabpVar.ID).UOM;

            DataSetVariable feedsgVar = this._ROMDataSet.GetVariable("FEEDSG");
            DataSetVariable feednapVar = null; 
            DataSetVariable feedaroVar = null;

            if (this._Attributes["BASIS_NA"].ToUpper() == "NA")
            {
                feednapVar = this._ROMDataSet.GetVariable("FEEDNAPH");
                feedaroVar = this._ROMDataSet.GetVariable("FEEDAROM");
            }
            else
            {
                feednapVar = this._Inputs["FEEDNAPH"];
                feedaroVar = this._Inputs["FEEDAROM"];
            }

            if (feedsgVar == null)
            {
                this.WriteLog(errPrefix + "FEEDSG" + " does not exist in dataset");
                return 1;
            }

            if (feednapVar == null)
            {
                this.WriteLog(errPrefix + "FEEDNAPH" + " does not exist in dataset");
                return 1;
            }

            if (feedaroVar == null)
            {
                this.WriteLog(errPrefix + "FEEDAROM" + " does not exist in dataset");
                return 1;
            }

            // convert gravity
            result = this.ConvertToInternalUOM(feedsgVar);

            if (result != 0)
            {
                return result;
            }

            // convert naphthenes
            result = this.ConvertToInternalUOM(feednapVar);

            if (result != 0)
            {
                return result;
            }

            // convert aromatics
            result = this.ConvertToInternalUOM(feedaroVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedN = feednapVar.VarValues[i].Value;
                double feedA = feedaroVar.VarValues[i].Value;
                double feedSG = feedsgVar.VarValues[i].Value;

                double meabp = -1773.91461365548 + (-2.01694453409429 * (feedN)) + (-4.61132832958926 * (feedA)) + (2838.4367747834 * (feedSG));

                meabpVar.VarValues[i].Value = meabp;
            }

            return result;
        }

        /// <summary>
        /// Splits the combined FEEDNA value into naphthenes using factor 1, 1.5, 2 or 3 from
        /// BASIS_NA (any other value keeps 1) and the fixed 7.0. With N+1.5A and FEEDNA 100,
        /// naphthenes are 100 × 7 / 8.5 ≈ 82.35 and CalculateFEEDAROM gives 100 / 8.5 ≈ 11.76, so N
        /// plus 1.5 A returns 100.
        /// </summary>
        private int CalculateFEEDNAPH()
        {
            int result = 0;

            DataSetVariable feednapVar = this._Inputs["FEEDNAPH"];
            feednapVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(feednapVar.ID).DefaultValue);
            feednapVar.UOM = this._ROMTemplate.GetVariable(feednapVar.ID).UOM;

            DataSetVariable feednVar = this._ROMDataSet.GetVariable("FEEDNA");

            if (feednVar == null)
            {
                this.WriteLog(errPrefix + "FEEDNA" + " does not exist in dataset");
                return 1;
            }

            // convert feed N+A
            result = this.ConvertToInternalUOM(feednVar);

            if (result != 0)
            {
                return result;
            }

            double factor = 1.0;

            if (this._Attributes["BASIS_NA"].ToUpper() == "N+1.5A")
            {
                factor = 1.5;
            }
            else if (this._Attributes["BASIS_NA"].ToUpper() == "N+2A")
            {
                factor = 2.0;
            }
            else if (this._Attributes["BASIS_NA"].ToUpper() == "N+3A")
            {
                factor = 3.0;
            }

            double ARCF = 7.0;

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedN = feednVar.VarValues[i].Value * ARCF / (factor + ARCF);

                feednapVar.VarValues[i].Value = feedN;
            }

            return result;
        }

        /// <summary>
        /// Aromatics part of the same split: FEEDNA divided by the factor plus 7.0, so naphthenes
        /// plus factor times aromatics gives back FEEDNA for each record.
        /// </summary>
        private int CalculateFEEDAROM()
        {
            int result = 0;

            DataSetVariable feedaroVar = this._Inputs["FEEDAROM"];
            feedaroVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(feedaroVar.ID).DefaultValue);
            feedaroVar.UOM = this._ROMTemplate.GetVariable(feedaroVar.ID).UOM;

            DataSetVariable feednVar = this._ROMDataSet.GetVariable("FEEDNA");

            if (feednVar == null)
            {
                this.WriteLog(errPrefix + "FEEDNA" + " does not exist in dataset");
                return 1;
            }

            // convert feed N+A
            result = this.ConvertToInternalUOM(feednVar);

            if (result != 0)
            {
                return result;
            }

            double factor = 1.0;

            if (this._Attributes["BASIS_NA"].ToUpper() == "N+1.5A")
            {
                factor = 1.5;
            }
            else if (this._Attributes["BASIS_NA"].ToUpper() == "N+2A")
            {
                factor = 2.0;
            }
            else if (this._Attributes["BASIS_NA"].ToUpper() == "N+3A")
            {
                factor = 3.0;
            }

            double ARCF = 7.0;

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedA = feednVar.VarValues[i].Value / (factor + ARCF);

                feedaroVar.VarValues[i].Value = feedA;
            }

            return result;
        }

        /// <summary>
        /// Fills the FEEDHYD input from SG (series or constant), naphthenes and aromatics. It first
        /// forms H from a linear fit, then weights the remainder 100 − A − N by (2H+2)/(14H+2),
        /// naphthenes by 1/7 and aromatics by (2H−6)/(14H−6). Naphthenes and aromatics come from
        /// the dataset when BASIS_NA is NA, otherwise from the derived inputs.
        /// </summary>
        private int CalculateFEEDHYD()
        {
            int result = 0;

            object feedsgVar = this._ROMDataSet.GetVariable("FEEDSG");

            if (feedsgVar == null)
            {
                feedsgVar = this._ROMDataSet.GetConstantVariable("FEEDSG");
            }

            DataSetVariable feedhydVar = this._Inputs["FEEDHYD"];
            feedhydVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(feedhydVar.ID).DefaultValue);
            feedhydVar.UOM = this._ROMTemplate.GetVariable(feedhydVar.ID).UOM;
            DataSetVariable feednapVar = null;
            DataSetVariable feedaroVar = null;

            if (this._Attributes["BASIS_NA"].ToUpper() == "NA")
            {
                feednapVar = this._ROMDataSet.GetVariable("FEEDNAPH");
                feedaroVar = this._ROMDataSet.GetVariable("FEEDAROM");
            }
            else
            {
                feednapVar = this._Inputs["FEEDNAPH"];
                feedaroVar = this._Inputs["FEEDAROM"];
            }

            if (feedsgVar == null)
            {
                this.WriteLog(errPrefix + "FEEDSG" + " does not exist in dataset");
                return 1;
            }

            if (feednapVar == null)
            {
                this.WriteLog(errPrefix + "FEEDNAPH" + " does not exist in dataset");
                return 1;
            }

            if (feedaroVar == null)
            {
                this.WriteLog(errPrefix + "FEEDAROM" + " does not exist in dataset");
                return 1;
            }

            // convert gravity
            result = this.ConvertToInternalUOM(feedsgVar, "FEEDSG");

            if (result != 0)
            {
                return result;
            }

            // convert naphthenes
            result = this.ConvertToInternalUOM(feednapVar);

            if (result != 0)
            {
                return result;
            }

            // convert aromatics
            result = this.ConvertToInternalUOM(feedaroVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                // The object overload reads the SG series at this record, or the constant's single
                // value when SG was supplied as a constant.
                double feedSG = this.GetValueOrDefault(feedsgVar, "FEEDSG", i);
                double feedN = feednapVar.VarValues[i].Value;
                double feedA = feedaroVar.VarValues[i].Value;

                double H = 80.6049 * feedSG - 0.0408532 * feedN - 0.131756 * feedA - 49.5094;

                double feedhyd = (2.0 * H + 2.0) / (14.0 * H + 2.0) * (100.0 - feedA - feedN) +
                                 (1.0 / 7.0) * feedN +
                                 (2.0 * H - 6.0) / (14.0 * H - 6.0) * feedA;

                feedhydVar.VarValues[i].Value = feedhyd;
            }

            return result;
        }

        /// <summary>
        /// Builds the RFTHYD output as 100 times a linear fit of SG, benzene, aromatics, olefins
        /// and RON for each record. All five dataset series must exist and are converted to
        /// template units first. Any missing series logs its name and returns 1 before anything is
        /// stored.
        /// </summary>
        private int CalculateRFTHYD()
        {
            int result = 0;

            DataSetVariable rfthydVar = new DataSetVariable();
            rfthydVar.ID = "RFTHYD";
            rfthydVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(rfthydVar.ID).DefaultValue);
            rfthydVar.UOM = this._ROMTemplate.GetVariable(rfthydVar.ID).UOM;

            DataSetVariable rftsgVar = this._ROMDataSet.GetVariable("RFTSG");
            DataSetVariable rftbenzVar = this._ROMDataSet.GetVariable("RFTBENZ");
            DataSetVariable rftaromVar = this._ROMDataSet.GetVariable("RFTAROM");
            DataSetVariable rftolefVar = this._ROMDataSet.GetVariable("RFTOLEF");
            DataSetVariable rftronVar = this._ROMDataSet.GetVariable("RFTRON");

            if (rftsgVar == null)
            {
                this.WriteLog(errPrefix + "RFTSG" + " does not exist in dataset");
                return 1;
            }

            if (rftbenzVar == null)
            {
                this.WriteLog(errPrefix + "RFTBENZ" + " does not exist in dataset");
                return 1;
            }

            if (rftaromVar == null)
            {
                this.WriteLog(errPrefix + "RFTAROM" + " does not exist in dataset");
                return 1;
            }

            if (rftolefVar == null)
            {
                this.WriteLog(errPrefix + "RFTOLEF" + " does not exist in dataset");
                return 1;
            }

            if (rftronVar == null)
            {
                this.WriteLog(errPrefix + "RFTRON" + " does not exist in dataset");
                return 1;
            }

            // convert sg
            result = this.ConvertToInternalUOM(rftsgVar);

            if (result != 0)
            {
                return result;
            }

            // convert benz
            result = this.ConvertToInternalUOM(rftbenzVar);

            if (result != 0)
            {
                return result;
            }

            // convert arom
            result = this.ConvertToInternalUOM(rftaromVar);

            if (result != 0)
            {
                return result;
            }

            // convert olef
            result = this.ConvertToInternalUOM(rftolefVar);

            if (result != 0)
            {
                return result;
            }

            // convert ron
            result = this.ConvertToInternalUOM(rftronVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedSG = rftsgVar.VarValues[i].Value;
                double feedA = rftaromVar.VarValues[i].Value;
                double feedB = rftbenzVar.VarValues[i].Value;
                double feedO = rftolefVar.VarValues[i].Value;
                double feedR = rftronVar.VarValues[i].Value;

                double rfthyd = 100.0 * (-0.000309534257435 * feedA - 0.000365895140371 * feedB + 0.00158521901266 * feedO + 0.0737924937712 * feedSG - 0.000555597848868 * feedR + 0.125755521171);

                rfthydVar.VarValues[i].Value = rfthyd;
            }

            this._Outputs[rfthydVar.ID] = rfthydVar;

            return result;
        }

        /// <summary>
        /// Same pattern as RFTHYD for the RF1 stream with its own coefficients; the result goes to
        /// the RF1HYD output.
        /// </summary>
        private int CalculateRF1HYD()
        {
            int result = 0;

            DataSetVariable rfthydVar = new DataSetVariable();
            rfthydVar.ID = "RF1HYD";
            rfthydVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(rfthydVar.ID).DefaultValue);
            rfthydVar.UOM = this._ROMTemplate.GetVariable(rfthydVar.ID).UOM;

            DataSetVariable rftsgVar = this._ROMDataSet.GetVariable("RF1SG");
            DataSetVariable rftbenzVar = this._ROMDataSet.GetVariable("RF1BENZ");
            DataSetVariable rftaromVar = this._ROMDataSet.GetVariable("RF1AROM");
            DataSetVariable rftolefVar = this._ROMDataSet.GetVariable("RF1OLEF");
            DataSetVariable rftronVar = this._ROMDataSet.GetVariable("RF1RON");

            if (rftsgVar == null)
            {
                this.WriteLog(errPrefix + "RF1SG" + " does not exist in dataset");
                return 1;
            }

            if (rftbenzVar == null)
            {
                this.WriteLog(errPrefix + "RF1BENZ" + " does not exist in dataset");
                return 1;
            }

            if (rftaromVar == null)
            {
                this.WriteLog(errPrefix + "RF1AROM" + " does not exist in dataset");
                return 1;
            }

            if (rftolefVar == null)
            {
                this.WriteLog(errPrefix + "RF1OLEF" + " does not exist in dataset");
                return 1;
            }

            if (rftronVar == null)
            {
                this.WriteLog(errPrefix + "RF1RON" + " does not exist in dataset");
                return 1;
            }

            // convert sg
            result = this.ConvertToInternalUOM(rftsgVar);

            if (result != 0)
            {
                return result;
            }

            // convert arom
            result = this.ConvertToInternalUOM(rftaromVar);

            if (result != 0)
            {
                return result;
            }

            // convert benz
            result = this.ConvertToInternalUOM(rftbenzVar);

            if (result != 0)
            {
                return result;
            }

            // convert olef
            result = this.ConvertToInternalUOM(rftolefVar);

            if (result != 0)
            {
                return result;
            }

            // convert ron
            result = this.ConvertToInternalUOM(rftronVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedA = rftaromVar.VarValues[i].Value;
                double feedB = rftbenzVar.VarValues[i].Value;
                double feedO = rftolefVar.VarValues[i].Value;
                double feedSG = rftsgVar.VarValues[i].Value;
                double feedR = rftronVar.VarValues[i].Value;

                double rfthyd = 100.0 * (-0.000361369176479 * feedA - 0.000193150805194 * feedB - 0.000184984685364 * feedO - 0.120295737975 * feedSG - 0.000145799835201 * feedR + 0.247394910972);

                rfthydVar.VarValues[i].Value = rfthyd;
            }

            this._Outputs[rfthydVar.ID] = rfthydVar;

            return result;
        }

        /// <summary>
        /// Same pattern for the RF2 stream, storing RF2HYD; the five inputs are required and
        /// converted in the same order as RF1.
        /// </summary>
        private int CalculateRF2HYD()
        {
            int result = 0;

            DataSetVariable rfthydVar = new DataSetVariable();
            rfthydVar.ID = "RF2HYD";
            rfthydVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(rfthydVar.ID).DefaultValue);
            rfthydVar.UOM = this._ROMTemplate.GetVariable(rfthydVar.ID).UOM;

            DataSetVariable rftsgVar = this._ROMDataSet.GetVariable("RF2SG");
            DataSetVariable rftbenzVar = this._ROMDataSet.GetVariable("RF2BENZ");
            DataSetVariable rftaromVar = this._ROMDataSet.GetVariable("RF2AROM");
            DataSetVariable rftolefVar = this._ROMDataSet.GetVariable("RF2OLEF");
            DataSetVariable rftronVar = this._ROMDataSet.GetVariable("RF2RON");

            if (rftsgVar == null)
            {
                this.WriteLog(errPrefix + "RF2SG" + " does not exist in dataset");
                return 1;
            }

            if (rftbenzVar == null)
            {
                this.WriteLog(errPrefix + "RF2BENZ" + " does not exist in dataset");
                return 1;
            }

            if (rftaromVar == null)
            {
                this.WriteLog(errPrefix + "RF2AROM" + " does not exist in dataset");
                return 1;
            }

            if (rftolefVar == null)
            {
                this.WriteLog(errPrefix + "RF2OLEF" + " does not exist in dataset");
                return 1;
            }

            if (rftronVar == null)
            {
                this.WriteLog(errPrefix + "RF2RON" + " does not exist in dataset");
                return 1;
            }

            // convert sg
            result = this.ConvertToInternalUOM(rftsgVar);

            if (result != 0)
            {
                return result;
            }

            // convert arom
            result = this.ConvertToInternalUOM(rftaromVar);

            if (result != 0)
            {
                return result;
            }

            // convert benz
            result = this.ConvertToInternalUOM(rftbenzVar);

            if (result != 0)
            {
                return result;
            }

            // convert olef
            result = this.ConvertToInternalUOM(rftolefVar);

            if (result != 0)
            {
                return result;
            }

            // convert ron
            result = this.ConvertToInternalUOM(rftronVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedA = rftaromVar.VarValues[i].Value;
                double feedB = rftbenzVar.VarValues[i].Value;
                double feedO = rftolefVar.VarValues[i].Value;
                double feedSG = rftsgVar.VarValues[i].Value;
                double feedR = rftronVar.VarValues[i].Value;

                double rfthyd = 100.0 * (-0.0000100050240872 * feedA - 0.00177638989677 * feedB + 0.13212347494 * feedO - 0.561482313336 * feedSG + 0.000205100387903 * feedR + 0.565154592042);

                rfthydVar.VarValues[i].Value = rfthyd;
            }

            this._Outputs[rfthydVar.ID] = rfthydVar;

            return result;
        }

        /// <summary>
        /// Builds AROHYD from the benzene, toluene, xylene and C9+ product series, each multiplied
        /// by two fixed coefficients. Their sum is divided by 100 times the aromatics SG for each
        /// record. All five dataset series are required and converted first.
        /// </summary>
        private int CalculateAROHYD()
        {
            int result = 0;

            DataSetVariable arohydVar = new DataSetVariable();
            arohydVar.ID = "AROHYD";
            arohydVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(arohydVar.ID).DefaultValue);
            arohydVar.UOM = this._ROMTemplate.GetVariable(arohydVar.ID).UOM;

            DataSetVariable fprodbenzVar = this._ROMDataSet.GetVariable("AROBENZ");
            DataSetVariable fprodtolVar = this._ROMDataSet.GetVariable("AROTOL");
            DataSetVariable fprodxylVar = this._ROMDataSet.GetVariable("AROXYL");
            DataSetVariable fprodc9pVar = this._ROMDataSet.GetVariable("AROC9P");
            DataSetVariable arosgVar = this._ROMDataSet.GetVariable("AROSG");

            // check to make sure fprod and fsgraro variables are there

            if (fprodbenzVar == null)
            {
                this.WriteLog(errPrefix + "AROBENZ" + " does not exist in dataset");
                return 1;
            }

            if (fprodtolVar == null)
            {
                this.WriteLog(errPrefix + "AROTOL" + " does not exist in dataset");
                return 1;
            }

            if (fprodxylVar == null)
            {
                this.WriteLog(errPrefix + "AROXYL" + " does not exist in dataset");
                return 1;
            }

            if (fprodc9pVar == null)
            {
                this.WriteLog(errPrefix + "AROC9P" + " does not exist in dataset");
                return 1;
            }

            if (arosgVar == null)
            {
                this.WriteLog(errPrefix + "AROSG" + " does not exist in dataset");
                return 1;
            }

            // convert fprodbenzVar
            result = this.ConvertToInternalUOM(fprodbenzVar);

            if (result != 0)
            {
                return result;
            }

            // convert fprodtolVar
            result = this.ConvertToInternalUOM(fprodtolVar);

            if (result != 0)
            {
                return result;
            }

            // convert fprodxylVar
            result = this.ConvertToInternalUOM(fprodxylVar);

            if (result != 0)
            {
                return result;
            }

            // convert fprodc9pVar
            result = this.ConvertToInternalUOM(fprodc9pVar);

            if (result != 0)
            {
                return result;
            }

            // convert arosgVar
            result = this.ConvertToInternalUOM(arosgVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double prodbenz = fprodbenzVar.VarValues[i].Value;
                double prodtol = fprodtolVar.VarValues[i].Value;
                double prodxyl = fprodxylVar.VarValues[i].Value;
                double prodc9p = fprodc9pVar.VarValues[i].Value;
                double fsgraro = arosgVar.VarValues[i].Value;

                double arohyd = (prodbenz * 0.8845 * 7.6923 + prodtol * 0.8757 * 8.6596 + prodxyl * 0.8698 * 9.4340 + prodc9p * 0.8620 * 10.2362) / (fsgraro * 100);

                arohydVar.VarValues[i].Value = arohyd;
            }

            this._Outputs[arohydVar.ID] = arohydVar;

            return result;
        }

        /// <summary>
        /// Builds RAFHYD from feed aromatics, target RON, the raffinate fraction already in
        /// _Outputs["RAFFRAC"] and raffinate SG. Templates whose ID contains SEMI also need CATAGE
        /// and use a fit with a catalyst-age term; other templates use a fit without it.
        /// </summary>
        private int CalculateRAFHYD()
        {
            int result = 0;

            DataSetVariable rafhydVar = new DataSetVariable();
            rafhydVar.ID = "RAFHYD";
            rafhydVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(rafhydVar.ID).DefaultValue);
            rafhydVar.UOM = this._ROMTemplate.GetVariable(rafhydVar.ID).UOM;

            DataSetVariable feedaroVar = this._ROMDataSet.GetVariable("FEEDAROM");
            DataSetVariable catageVar = this._ROMDataSet.GetVariable("CATAGE"); // semi * only
            DataSetVariable tarRonVar = this._ROMDataSet.GetVariable("TARGETRON");

            DataSetVariable rafvolVar = this._Outputs["RAFFRAC"];
            DataSetVariable rafsgVar = this._ROMDataSet.GetVariable("RAFSG");

            // check for missing variables
            if (feedaroVar == null)
            {
                this.WriteLog(errPrefix + "FEEDAROM" + " does not exist in dataset");
                return 1;
            }

            if (catageVar == null && this._ROMTemplate.ID.Contains("SEMI"))
            {
                this.WriteLog(errPrefix + "CATAGE" + " does not exist in dataset");
                return 1;
            }

            if (tarRonVar == null)
            {
                this.WriteLog(errPrefix + "TARGETRON" + " does not exist in dataset");
                return 1;
            }

            if (rafvolVar == null)
            {
                this.WriteLog(errPrefix + "RAFFRAC" + " does not exist in dataset");
                return 1;
            }

            if (rafsgVar == null)
            {
                this.WriteLog(errPrefix + "RAFSG" + " does not exist in dataset");
                return 1;
            }

            // convert convert feedaroVar
            result = this.ConvertToInternalUOM(feedaroVar);

            if (result != 0)
            {
                return result;
            }

            // convert catageVar
            if (this._ROMTemplate.ID.Contains("SEMI"))
            {
                result = this.ConvertToInternalUOM(catageVar);
                if (result != 0)
                {
                    return result;
                }
            }

            // convert tarRonVar
            result = this.ConvertToInternalUOM(tarRonVar);

            if (result != 0)
            {
                return result;
            }

            // convert rafvolVar
            result = this.ConvertToInternalUOM(rafvolVar);

            if (result != 0)
            {
                return result;
            }

            // convert rafsgVar
            result = this.ConvertToInternalUOM(rafsgVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedAromVarvalue = feedaroVar.VarValues[i].Value;
                // CATAGE defaults to 50 per record when the dataset lacks it; that default only
                // enters the SEMI formula, where a missing CATAGE has already returned 1.
                double catageVarvalue = 50.0;   // semi only

                if (catageVar != null)
                {
                    catageVarvalue = catageVar.VarValues[i].Value; // semi only
                }

                double tarRonVarvalue = tarRonVar.VarValues[i].Value;
                double rafVolVarvalue = rafvolVar.VarValues[i].Value;
                double rafsgVarvalue = rafsgVar.VarValues[i].Value;

                double rafhyd;

                // semis
                if (this._ROMTemplate.ID.Contains("SEMI"))
                {
                    rafhyd = 100.0 * (0.0000353229288294 * feedAromVarvalue - 0.00000384790271695 * catageVarvalue - 0.000509187694307 * tarRonVarvalue - 0.0276603294558 * rafVolVarvalue - 0.122749607509 * rafsgVarvalue + 0.298210271082);
                }
                else // not semis
                {
                    rafhyd = 100.0 * (-0.0000153833 * feedAromVarvalue - 0.000109962068398025 * tarRonVarvalue - 0.0106236227458726 * rafVolVarvalue - 0.121388592426103 * rafsgVarvalue + 0.257071895);
                }

                rafhydVar.VarValues[i].Value = rafhyd;
            }

            this._Outputs[rafhydVar.ID] = rafhydVar;

            return result;
        }

        /// <summary>
        /// Fills the FURNACETEMP input from feed SG, sulfur, CCR, conversion and feed mass. Feed
        /// mass comes from the derived input on a volume basis, otherwise from the dataset.
        /// VB_NOSKR uses one fit; other templates use another with 2.20462 times feed mass under
        /// the square root. A zero feed mass makes the square-root term infinite.
        /// </summary>
        private int CalculateFURNACETEMP()
        {
            int result = 0;

            DataSetVariable furtempVar = this._Inputs["FURNACETEMP"];
            furtempVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(furtempVar.ID).DefaultValue);
            furtempVar.UOM = this._ROMTemplate.GetVariable(furtempVar.ID).UOM;

            DataSetVariable feedsgVar = this._ROMDataSet.GetVariable("FEEDSG");
            DataSetVariable feedsulVar = this._ROMDataSet.GetVariable("FEEDSUL");
            DataSetVariable feedccrVar = this._ROMDataSet.GetVariable("FEEDCCR");
            DataSetVariable convVar = this._ROMDataSet.GetVariable("CONVERSION");

            DataSetVariable feedMassVar = null;

            if (this._Attributes["BASIS_HL"].ToUpper() == "VOLUME")
            {
                feedMassVar = this._Inputs["FEEDMASS"];
            }
            else
            {
                feedMassVar = this._ROMDataSet.GetVariable("FEEDMASS");
            }

            if (feedsgVar == null)
            {
                this.WriteLog(errPrefix + "FEEDSG" + " does not exist in dataset");
                return 1;
            }

            if (feedMassVar == null)
            {
                this.WriteLog(errPrefix + "FEEDMASS" + " does not exist in dataset");
                return 1;
            }

            if (feedsulVar == null)  // feed sulfur
            {
                this.WriteLog(errPrefix + "FEEDSUL" + " does not exist in dataset");
                return 1;
            }

            if (feedccrVar == null)  // feed ccr
            {
                this.WriteLog(errPrefix + "FEEDCCR" + " does not exist in dataset");
                return 1;
            }

            if (convVar == null)  // conversion percentage
            {
                this.WriteLog(errPrefix + "CONVERSION" + " does not exist in dataset");
                return 1;
            }

            // convert sg
            result = this.ConvertToInternalUOM(feedsgVar);

            if (result != 0)
            {
                return result;
            }

            // convert mass
            result = this.ConvertToInternalUOM(feedMassVar);

            if (result != 0)
            {
                return result;
            }

            // convert sul
            result = this.ConvertToInternalUOM(feedsulVar);

            if (result != 0)
            {
                return result;
            }

            // convert ccr
            result = this.ConvertToInternalUOM(feedccrVar);

            if (result != 0)
            {
                return result;
            }

            // convert conv
            result = this.ConvertToInternalUOM(convVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedMassvalue = feedMassVar.VarValues[i].Value;
                double feedsulvalue = feedsulVar.VarValues[i].Value;
                double feedsgvalue = feedsgVar.VarValues[i].Value;
                double feedccrvalue = feedccrVar.VarValues[i].Value;
                double convvalue = convVar.VarValues[i].Value;

                double temperature;

                if (this._ROMTemplate.ID == "VB_NOSKR")
                {
                    temperature = (-95787.0159234) / Math.Sqrt(feedMassvalue)
                        + 35.4735292179 * convvalue
                        + 0.857311642416 * feedccrvalue
                        + 159.070092018 * feedsgvalue
                        + (-16.8296411665) * feedsulvalue
                        + 764.756089801;
                }
                else
                {
                    temperature = 197.3864499 * feedsgvalue
                        + (-12.46523748) * feedsulvalue
                        + 0.678727347 * feedccrvalue
                        + 27.65985297 * convvalue
                        + (-74953.44297) / Math.Sqrt(feedMassvalue * 2.20462)
                        + 624.2163622;
                }

                furtempVar.VarValues[i].Value = temperature;
            }

            return result;
        }

        /// <summary>
        /// Fills the CONVERSION input as a linear fit of feed mass, total conversion, recycle rate
        /// and feed sulfur. Templates whose ID contains MILD do not need RCYRATE and use 0 for it;
        /// all others require it and convert it. Feed mass is chosen the same way as in
        /// CalculateFURNACETEMP.
        /// </summary>
        private int CalculateHCRCONVERSION()
        {
            int result = 0;

            DataSetVariable convVar = this._Inputs["CONVERSION"];
            convVar.SetDefaultValues(this._ROMDataSet.RecordCount, this._ROMTemplate.GetVariable(convVar.ID).DefaultValue);
            convVar.UOM = this._ROMTemplate.GetVariable(convVar.ID).UOM;

            DataSetVariable feedsulVar = this._ROMDataSet.GetVariable("FEEDSUL");
            DataSetVariable tconvVar = this._ROMDataSet.GetVariable("TOTCONV");
            DataSetVariable rcyrateVar = this._ROMDataSet.GetVariable("RCYRATE");

            DataSetVariable feedMassVar = null;

            if (this._Attributes["BASIS_HL"].ToUpper() == "VOLUME")
            {
                feedMassVar = this._Inputs["FEEDMASS"];
            }
            else
            {
                feedMassVar = this._ROMDataSet.GetVariable("FEEDMASS");
            }

            if (feedMassVar == null)
            {
                this.WriteLog(errPrefix + "FEEDMASS" + " does not exist in dataset");
                return 1;
            }

            if (tconvVar == null)  // tconv
            {
                this.WriteLog(errPrefix + "TOTCONV" + " does not exist in dataset");
                return 1;
            }

            if (feedsulVar == null)  // feed sulfur
            {
                this.WriteLog(errPrefix + "FEEDSUL" + " does not exist in dataset");
                return 1;
            }

            if (rcyrateVar == null && !this._ROMTemplate.ID.Contains("MILD"))  // rcyrate
            {
                this.WriteLog(errPrefix + "RCYRATE" + " does not exist in dataset");
                return 1;
            }

            // feedmass
            result = this.ConvertToInternalUOM(feedMassVar);

            if (result != 0)
            {
                return result;
            }

            // feedsul
            result = this.ConvertToInternalUOM(feedsulVar);

            if (result != 0)
            {
                return result;
            }

            // rcyrate
            if (!this._ROMTemplate.ID.Contains("MILD"))
            {
                result = this.ConvertToInternalUOM(rcyrateVar);

                if (result != 0)
                {
                    return result;
                }
            }

            // tconv
            result = this.ConvertToInternalUOM(tconvVar);

            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double feedmass = feedMassVar.VarValues[i].Value;
                double feedsul = feedsulVar.VarValues[i].Value;
                double rcyrate;

                // mild cracking
                if (this._ROMTemplate.ID.Contains("MILD"))
                {
                    rcyrate = 0.0;
                }
                else // other models
                {
                    rcyrate = rcyrateVar.VarValues[i].Value;
                }

                double tconv = tconvVar.VarValues[i].Value;

                double conv = 0.0000122853188368 * feedmass + 0.948054946124 * tconv + -0.797164005838 * rcyrate + 0.584632668456 * feedsul + 4.38748336599;

                convVar.VarValues[i].Value = conv;
            }

            return result;
        }


        /// <summary>
        /// Builds the sName + VBI output from the dataset series sName + VISC_122 as 19.2 + 33.5 ×
        /// log10(log10(v + 0.85)). A viscosity of 10 gives about 19.71. The viscosity series is
        /// used without unit conversion.
        /// </summary>
        private int CalculateVBViscIdx(string sName)
        {
            int result = 0;

            DataSetVariable vbiVar = new DataSetVariable();
            vbiVar.ID = sName + "VBI";
            vbiVar.SetDefaultValues(this.RecordCount, this._ROMTemplate.GetVariable(vbiVar.ID).DefaultValue);
            vbiVar.UOM = this._ROMTemplate.GetVariable(vbiVar.ID).UOM;

            DataSetVariable viscVar = this._ROMDataSet.GetVariable(sName + "VISC_122");

            if (viscVar == null)
            {
                this.WriteLog(errPrefix + sName + "VISC_122" + " does not exist in dataset");
                return 1;
            }

            for (int i = 0; i < this._ROMDataSet.RecordCount; i++)
            {
                double visc_122 = viscVar.VarValues[i].Value;

                double vi = 19.2 + 33.5 * Math.Log10(Math.Log10(visc_122 + 0.85));

                vbiVar.VarValues[i].Value = vi;
            }

            this._Outputs[vbiVar.ID] = vbiVar;

            return result;
        }
    }
}
