/*
 * Reads the ROM catalog from rom.config in a configuration directory and answers lookups on it.
 * The catalog is deserialized on the first lookup from the first rom element in that file, then
 * cached in the instance. Each catalog lookup calls LoadCatalog first, either directly or through
 * GetAllROMTemplatesInCatalog. Template lookups match IDs and categories exactly. The total flow
 * lookup builds a variable name from a stream ID and a basis, then searches the template's input
 * and output variables for that name. The tunable mass balance lists are fixed in code and need no
 * catalog.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class ROMTemplateHelper
    {
        /// <summary>
        /// Null until LoadCatalog first runs. It is never reloaded, so changes to rom.config after
        /// the first lookup are not seen by this instance.
        /// </summary>
        ROMCatalog _romcat;
        string _configDir; // directory with rom.config file

        /// <summary>
        /// Takes the configuration directory from the ExeDir registry value through RSUtility, so
        /// construction fails if that value cannot be read.
        /// </summary>
        public ROMTemplateHelper()
        {
            RSUtility utility = new RSUtility();
            this._configDir = utility.GetExeDir();
        }
        public ROMTemplateHelper(string configDir)
        {
            this._configDir = configDir;
        }
        /// <summary>
        /// The null check means the file is parsed at most once per instance. "//rom" selects the
        /// first rom element at any depth, and only that element's XML reaches the serializer.
        /// </summary>
        void LoadCatalog()
        {
            if (this._romcat == null)
            {
                XmlDocument doc = new XmlDocument();
                // Joins with a backslash, so configDir must not end in one: "dir" gives
                // "dir\rom.config".
                string filename = this._configDir + "\\rom.config";
                doc.Load(filename);
                string catStr = doc.SelectSingleNode("//rom").OuterXml;
                var catSer = new XmlSerializer(typeof(ROMCatalog));
                this._romcat = (ROMCatalog)catSer.Deserialize(new StringReader(catStr));
            }
        }

        public ROMCatalog GetROMCatalog()
        {
            this.LoadCatalog();
            return this._romcat;
        }
        public ROMCategory[] GetROMCategories()
        {
            this.LoadCatalog();
            // Returns the cached array itself, so callers share it with every later lookup on this
            // instance.
            return _romcat.ROMCategories;
        }
        public ROMTemplate[] GetAllROMTemplatesInCatalog()
        {
            this.LoadCatalog();
            return _romcat.Templates;
        }
        /// <summary>
        /// Compares categories with case-sensitive string equality. It returns a new array that is
        /// empty when no template matches.
        /// </summary>
        public ROMTemplate[] GetAllROMTemplatesInCategory(string category)
        {
            this.LoadCatalog();
            List<ROMTemplate> tempList = new List<ROMTemplate>();
            for (int i = 0; i < _romcat.Templates.Count<ROMTemplate>(); i++)
            {
                if (category == _romcat.Templates[i].Category)
                {
                    tempList.Add(_romcat.Templates[i]);
                }
            }
            return tempList.ToArray();
        }
        /// <summary>
        /// Returns the first template whose ID matches exactly, with case counting, or null if none
        /// does. The result is the cached object, not a copy.
        /// </summary>
        public ROMTemplate GetTemplate(string templateId)
        {
            ROMTemplate[] templates = this.GetAllROMTemplatesInCatalog();
            for (int i = 0; i < templates.Count<ROMTemplate>(); i++)
            {
                if (templateId == templates[i].ID)
                {
                    return templates[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when the template ID is unknown. Otherwise the template's own
        /// GetROMVariables decides the result from the port and attribute specs.
        /// </summary>
        public ROMVariable[] GetROMVariables(string templateID, string portID,
                                          ROMAttributeSpec[] attrSpecs)
        {
            ROMVariable[] variables = null;
            ROMTemplate t = this.GetTemplate(templateID);
            if (t != null)
            {
                variables = t.GetROMVariables(portID, attrSpecs);
            }
            return variables;
        }
        /// <summary>
        /// Builds a variable name from the stream and basis, then finds it among the template's
        /// variables. For example, stream "HYD" in an "HCR" template with basis "Molar" gives "H2"
        /// + "MOL" = "H2MOL". An unknown template, stream or variable, or an empty basis, gives
        /// null.
        /// </summary>
        public ROMVariable GetTotalFlowVariableForStream(string templateID, string streamID, string basis)
        {
            var romTemplate = this.GetTemplate(templateID);
            if (romTemplate == null) return null;
            var feedStreams = romTemplate.Feeds;
            var productStreams = romTemplate.Products;
            var allStreams = new List<ROMStream>();
            allStreams.AddRange(feedStreams);
            allStreams.AddRange(productStreams);
            ROMStream stream = null;
            // Feeds are checked before products and the loop does not stop at a match, so if IDs
            // repeat, the last matching stream wins.
            foreach (ROMStream str in allStreams)
            {
                // Stream IDs are matched without regard to case, by upper-casing both sides.
                if (str.ID.ToUpper() == streamID.ToUpper())
                {
                    stream = str;
                }
            }
            if (stream == null) { return null; }
            string totalFlowVarName = stream.ID.ToUpper();
            // This test uses the catalog's stream ID with case intact, so only "C3S" and "C4S" are
            // renamed. Dropping the last character gives "C3" + "MIX" = "C3MIX".
            if (stream.ID == "C3S" || stream.ID == "C4S")
            {
                totalFlowVarName = stream.ID.Substring(0, stream.ID.Length - 1) + "MIX";
            }
            else
            {
                // The NC3 and HYD renames apply only to templates in the CatRef or HCR categories.
                // In any other category those IDs stay as they are.
                if ((romTemplate.Category == "CatRef" || romTemplate.Category == "HCR"))
                {
                    if (stream.ID == "NC3")
                    {
                        totalFlowVarName = "C3";
                    }
                    else if (stream.ID == "HYD")
                    {
                        totalFlowVarName = "H2";
                    }
                }
            }
            // The basis is checked only after the stream is found, and a null or empty basis still
            // yields null.
            if (basis == null || basis == "")
            {
                return null;
            }
            else
            {
                // Upper-cases the basis, then shortens two words: "molar" becomes "MOL" and
                // "volume" becomes "VOL". Any other basis, such as "mass", is appended upper-cased
                // as "MASS".
                basis = basis.ToUpper();
                if (basis == "MOLAR")
                {
                    basis = "MOL";
                }
                else if (basis == "VOLUME")
                {
                    basis = "VOL";
                }
            }
            totalFlowVarName += basis;
            List<ROMVariable> allVars = new List<ROMVariable>();
            // Input variables are searched before output variables, and the first exact,
            // case-sensitive ID match is returned.
            allVars.AddRange(romTemplate.Vars.InputVars);
            allVars.AddRange(romTemplate.Vars.OutputVars);
            foreach (ROMVariable var in allVars)
            {
                if (var.ID == totalFlowVarName)
                {
                    return var;
                }
            }
            return null;
        }
        /// <summary>
        /// Maps a template ID to a fixed list of tunable variable names, or null for any ID not
        /// listed, including the same IDs in another case. The lists are built anew on each call,
        /// so a caller can change the returned list without affecting later calls. The catalog is
        /// not consulted.
        /// </summary>
        public List<string> GetTunableMassBalanceVariables(string templateID)
        {
            // The four FCC lists share a base and grow per extra cut. 2N has 13 FRAC and 6 RELSUL
            // names (19 in all). 1H adds HCOFRAC and HCORELSUL (21), 3N adds MCNFRAC and MCNRELSUL
            // (21), and 3N1H adds both pairs (23).
            List<string> FCC_2N = new List<string>() {
                "FGSFRAC","H2SFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC","C5SFRAC",
                "LCNFRAC","HCNFRAC","LCOFRAC","BOTFRAC","COKFRAC",
                "C5SRELSUL","LCNRELSUL","HCNRELSUL","LCORELSUL","BOTRELSUL","COKRELSUL" };
            List<string> FCC_2N1H = new List<string>() {
                "FGSFRAC","H2SFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC","C5SFRAC",
                "LCNFRAC","HCNFRAC","LCOFRAC","HCOFRAC","BOTFRAC","COKFRAC",
                "C5SRELSUL","LCNRELSUL","HCNRELSUL","LCORELSUL","HCORELSUL","BOTRELSUL","COKRELSUL" };
            List<string> FCC_3N = new List<string>() {
                "FGSFRAC","H2SFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC","C5SFRAC",
                "LCNFRAC","MCNFRAC","HCNFRAC","LCOFRAC","BOTFRAC", "COKFRAC",
                "C5SRELSUL","LCNRELSUL","MCNRELSUL","HCNRELSUL","LCORELSUL","BOTRELSUL", "COKRELSUL" };
            List<string> FCC_3N1H = new List<string>() {
                "FGSFRAC","H2SFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC","C5SFRAC",
                "LCNFRAC","MCNFRAC","HCNFRAC","LCOFRAC","HCOFRAC","BOTFRAC","COKFRAC",
                "C5SRELSUL","LCNRELSUL","MCNRELSUL","HCNRELSUL","LCORELSUL","HCORELSUL","BOTRELSUL","COKRELSUL" };


            // The reformer lists share five light-end fractions and differ only in the reformate
            // entries: one total, two split fractions, or aromatics and raffinate.
            List<string> REF_SEMI_1R = new List<string>() { "H2FRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "RFTFRAC" };
            List<string> REF_SEMI_2R = new List<string>() { "H2FRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "RF1FRAC", "RF2FRAC" };
            List<string> REF_SEMI_A = new List<string>() { "H2FRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "AROFRAC", "RAFFRAC" };

            List<string> VB_NOSKR = new List<string>() {
                "FGSFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC",
                "NAPFRAC","LGOFRAC","HGOFRAC",
                "TARFRAC", "NAPRELSUL","LGORELSUL","HGORELSUL","TARRELSUL" };

            List<string> COKER = new List<string>() {
                "FGSFRAC","C3FRAC","C32FRAC","NC4FRAC","IC4FRAC","UC4FRAC",
                "LCNFRAC","HCNFRAC","LGOFRAC","HGOFRAC","COKFRAC",
                "LCNRELSUL","HCNRELSUL","LGORELSUL","HGORELSUL","COKRELSUL"};

            // The hydrocracker lists shrink step by step: HCR_K drops DSLFRAC from HCR_D, and
            // HCR_N then also drops KERFRAC.
            List<string> HCR_D = new List<string> { "H2FRAC", "H2SFRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "LCNFRAC", "HCNFRAC", "KERFRAC", "DSLFRAC", "UCOFRAC" };
            List<string> HCR_K = new List<string> { "H2FRAC", "H2SFRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "LCNFRAC", "HCNFRAC", "KERFRAC", "UCOFRAC" };
            List<string> HCR_N = new List<string> { "H2FRAC", "H2SFRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "LCNFRAC", "HCNFRAC", "UCOFRAC" };

            // Paired IDs share one list: GO and GOR, SEMI and CONT, NOSKR and SKR, and HCR_D and
            // HCR_MILD.
            if (templateID == "FCC_GO_2N" || templateID == "FCC_GOR_2N")
            {
                return FCC_2N;
            }
            else if (templateID == "FCC_GO_2N1H" || templateID == "FCC_GOR_2N1H")
            {
                return FCC_2N1H;
            }
            else if (templateID == "FCC_GO_3N" || templateID == "FCC_GOR_3N")
            {
                return FCC_3N;
            }
            else if (templateID == "FCC_GO_3N1H" || templateID == "FCC_GOR_3N1H")
            {
                return FCC_3N1H;
            }
            else if (templateID == "REF_SEMI_1R" || templateID == "REF_CONT_1R")
            {
                return REF_SEMI_1R;
            }
            else if (templateID == "REF_SEMI_2R" || templateID == "REF_CONT_2R")
            {
                return REF_SEMI_2R;
            }
            else if (templateID == "REF_SEMI_A" || templateID == "REF_CONT_A")
            {
                return REF_SEMI_A;
            }
            else if (templateID == "VB_NOSKR" || templateID == "VB_SKR")
            {
                return VB_NOSKR;
            }
            else if (templateID == "COKER")
            {
                return COKER;
            }
            else if (templateID == "HCR_D" || templateID == "HCR_MILD")
            {
                return HCR_D;
            }
            else if (templateID == "HCR_K")
            {
                return HCR_K;
            }
            else if (templateID == "HCR_N")
            {
                return HCR_N;
            }

            return null;
        }
    }
}
