/*
 * Exercises ROMTemplateHelper against the installed catalog. It covers category and template
 * listing, variable selection by attribute specs, the network's independent and dependent
 * variables, basis equivalents, total flow variables of streams and tunable mass balance lists.
 * The constructor registers the folders before building the helper. The last test sweeps every
 * template for units and for tunable variables that are network outputs.
 */
using System.Linq;
using BelneLia.Artemis.RSInfrastructure;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class TemplateTests
    {
        private readonly ROMTemplateHelper _Helper;

        public TemplateTests()
        {
            Installer.Register();
            this._Helper = new ROMTemplateHelper();
        }

        /// <summary>
        /// Projects variables to their IDs so whole lists can be compared in order.
        /// </summary>
        private static string[] IDs(ROMVariable[] vars)
        {
            return vars.Select(v => v.ID).ToArray();
        }

        [Fact]
        public void CatalogListsCategoriesAndTheirTemplates()
        {
            // Categories and templates come back in catalog order.
            Assert.Equal(new[] { "FCC", "CatRef", "VB", "HCR" }, this._Helper.GetROMCategories().Select(c => c.ID));
            Assert.Equal(new[] { "FCC_GO_2N", "REF_SEMI_A", "VB_NOSKR", "HCR_D" }, this._Helper.GetAllROMTemplatesInCatalog().Select(t => t.ID));
            Assert.Equal(new[] { "REF_SEMI_A" }, this._Helper.GetAllROMTemplatesInCategory("CatRef").Select(t => t.ID));
            // Category IDs match case-sensitively, and a wrong case gives an empty list, not null.
            Assert.Empty(this._Helper.GetAllROMTemplatesInCategory("catref"));
            Assert.Equal(new[] { "HCR_D" }, this._Helper.GetROMCatalog().GetTemplateIDs("HCR"));
            Assert.Equal("VB", this._Helper.GetTemplate("VB_NOSKR").Category);
            // Unknown template IDs give null from GetTemplate and GetROMVariables alike.
            Assert.Null(this._Helper.GetTemplate("NOSUCH"));
            Assert.Null(this._Helper.GetROMVariables("NOSUCH", "INPUT", new ROMAttributeSpec[0]));
            ROMCatalog catalog = this._Helper.GetROMCatalog();
            // The catalog returns the template's own input array, not a copy.
            Assert.Same(this._Helper.GetTemplate("VB_NOSKR").Vars.InputVars, catalog.GetInputVars("VB_NOSKR"));
            Assert.Null(catalog.GetInputVars("NOSUCH"));
            Assert.Null(catalog.GetDepVars("NOSUCH"));
        }

        [Fact]
        public void AttributeSpecsRemoveTheOtherBasisVariables()
        {
            ROMAttributeSpec[] mass = { new ROMAttributeSpec { AttributeID = "BASIS_HL", AttributeValue = "MASS" } };
            string[] inputs = IDs(this._Helper.GetROMVariables("FCC_GO_2N", "INPUT", mass));
            // With BASIS_HL set to MASS, the volume feed FEEDVOL is left out and only the mass
            // feed remains.
            Assert.Equal(new[] { "FEEDMASS", "FEEDSG", "FEEDSUL", "ROT" }, inputs);

            // Attribute values and the variable class match without regard to case here, as
            // "volume" and "output" show.
            ROMAttributeSpec[] volMolar = {
                new ROMAttributeSpec { AttributeID = "BASIS_HL", AttributeValue = "volume" },
                new ROMAttributeSpec { AttributeID = "BASIS_LE", AttributeValue = "MOLAR" } };
            string[] outputs = IDs(this._Helper.GetROMVariables("FCC_GO_2N", "output", volMolar));
            // The volume and molar variants and the fractions stay, while the mass variants of the
            // same streams are removed.
            Assert.Contains("LCNVOL", outputs);
            Assert.Contains("FGSMOL", outputs);
            Assert.Contains("LCNFRAC", outputs);
            Assert.DoesNotContain("LCNMASS", outputs);
            Assert.DoesNotContain("FGSMASS", outputs);

            // Constants come back whatever the basis spec. An unknown class gives an empty array,
            // not null.
            string[] constants = IDs(this._Helper.GetROMVariables("FCC_GO_2N", "CONSTANTS", mass));
            Assert.Contains("RHOH2O", constants);
            Assert.Contains("RHOAIR", constants);
            Assert.Empty(this._Helper.GetROMVariables("FCC_GO_2N", "OTHER", mass));
        }

        [Fact]
        public void NetworkVariablesAreTheNNInputsOutputsAndInternals()
        {
            ROMTemplate t = this._Helper.GetTemplate("REF_SEMI_A");
            // Independent variables keep network order.
            Assert.Equal(new[] { "FEEDMASS", "FEEDSG", "FEEDSUL", "FEEDNAPH", "FEEDAROM" }, IDs(t.GetIndepVars()));
            string[] dep = IDs(t.GetDepVars());
            Assert.Equal(new[] { "H2FRAC", "FGSFRAC", "C3FRAC", "NC4FRAC", "IC4FRAC", "AROFRAC", "RAFFRAC", "AROHYD", "MEABP", "FEEDHYD" }, dep);
            // MEABP is an internal variable yet counts as a network output. FEEDNA is a template
            // input but not a network input.
            Assert.True(t.IsNNDepVar("MEABP"));
            Assert.False(t.IsNNDepVar("AROVOL"));
            Assert.True(t.IsNNIndepVar("FEEDNAPH"));
            Assert.False(t.IsNNIndepVar("FEEDNA"));
        }

        [Fact]
        public void BasisEquivalentOfVolumeAndMolarVariablesIsTheMassOne()
        {
            ROMTemplate t = this._Helper.GetTemplate("FCC_GO_2N");
            // The lookup goes by ID, class and target basis. LCNVOL maps to LCNMASS and FGSMOL to
            // FGSMASS, while FEEDVOL comes back as itself.
            Assert.Equal("LCNMASS", t.GetBasisEquivalent("LCNVOL", "OUTPUT", "MASS").ID);
            Assert.Equal("FGSMASS", t.GetBasisEquivalent("FGSMOL", "OUTPUT", "MASS").ID);
            Assert.Equal("FEEDVOL", t.GetBasisEquivalent("FEEDVOL", "INPUT", "MASS").ID);
            // Unlike GetROMVariables, the class name must be uppercase here, so "output" finds
            // nothing.
            Assert.Null(t.GetBasisEquivalent("LCNVOL", "output", "MASS"));
        }

        [Fact]
        public void TotalFlowVariablesOfStreams()
        {
            // Stream and basis match without regard to case, as "c4s" and "Volume" show, and the
            // stream name need not be the variable prefix, as NC3 maps to C3MASS.
            Assert.Equal("C4MIXVOL", this._Helper.GetTotalFlowVariableForStream("FCC_GO_2N", "c4s", "Volume").ID);
            Assert.Equal("H2MOL", this._Helper.GetTotalFlowVariableForStream("HCR_D", "HYD", "MOLAR").ID);
            Assert.Equal("C3MASS", this._Helper.GetTotalFlowVariableForStream("REF_SEMI_A", "NC3", "MASS").ID);
            Assert.Equal("LCOMASS", this._Helper.GetTotalFlowVariableForStream("FCC_GO_2N", "LCO", "MASS").ID);
            // An empty basis, an unknown stream or an unknown template each give null.
            Assert.Null(this._Helper.GetTotalFlowVariableForStream("FCC_GO_2N", "C4S", ""));
            Assert.Null(this._Helper.GetTotalFlowVariableForStream("FCC_GO_2N", "NOSUCH", "MASS"));
            Assert.Null(this._Helper.GetTotalFlowVariableForStream("NOSUCH", "C4S", "MASS"));
        }

        [Fact]
        public void TunableMassBalanceVariablesArePairedByTemplate()
        {
            // The lists are keyed by template ID rather than by catalog entry. FCC_GOR_2N and
            // VB_SKR are not among the four catalog templates yet have lists, and the FCC pair
            // share an equal list of 19 entries.
            Assert.Equal(this._Helper.GetTunableMassBalanceVariables("FCC_GO_2N"), this._Helper.GetTunableMassBalanceVariables("FCC_GOR_2N"));
            Assert.Equal(19, this._Helper.GetTunableMassBalanceVariables("FCC_GOR_2N").Count);
            Assert.Equal("TARRELSUL", this._Helper.GetTunableMassBalanceVariables("VB_SKR").Last());
            // An unknown template gives null, not an empty list.
            Assert.Null(this._Helper.GetTunableMassBalanceVariables("NOSUCH"));
        }

        [Fact]
        public void EveryTemplateVariableHasAUnitAndEveryTunableVariableExists()
        {
            foreach (ROMTemplate t in this._Helper.GetAllROMTemplatesInCatalog())
            {
                // All four variable classes of a template are checked together. The assertion
                // message names the template and the variable that failed.
                ROMVariable[] all = t.Vars.InputVars.Concat(t.Vars.OutputVars).Concat(t.Vars.ConVars).Concat(t.Vars.InternalVars).ToArray();
                Assert.All(all, v => Assert.False(string.IsNullOrEmpty(v.UOM), t.ID + " " + v.ID));
                // Each tunable ID must be a network dependent of the same template.
                Assert.All(this._Helper.GetTunableMassBalanceVariables(t.ID), id => Assert.True(t.IsNNDepVar(id), t.ID + " " + id));
            }
        }
    }
}
