/*
 * Loads tuning data sets for the FCC, reformer, visbreaker and hydrocracker templates through
 * ROMData. It checks the derived values, whether yield tuning is on, the default tuning factors,
 * the failure paths, and overrides from a tuning factors file. Expected numbers are recomputed
 * from the raw file values and template constants, so each derivation is traced step by step.
 * Without writes a trimmed copy of a sample file to test absent nodes. Each test gets a fresh
 * ROMData with its own empty temporary log.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BelneLia.Artemis.RSInfrastructure;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class TuningLoadTests
    {
        /// <summary>
        /// Multipliers applied to the file's barrel-per-day and pound values when the expected
        /// masses below are recomputed.
        /// </summary>
        private const double BblPerDay = 0.158987294928 / 24.0;
        private const double LbMass = 0.45359237;

        /// <summary>
        /// The six misc tuning factors an FCC load creates, each defaulting to 1.
        /// </summary>
        private static string[] FCCOvercrack = {
            "C5S_OVERCRACK_PARAM", "C5S_OVERCRACK_RATE", "LCN_OVERCRACK_PARAM", "LCN_OVERCRACK_RATE",
            "HCN_OVERCRACK_PARAM", "HCN_OVERCRACK_RATE" };

        private readonly ROMData _Data = new ROMData();

        public TuningLoadTests()
        {
            Installer.Register();
            this._Data.LogFile = Path.GetTempFileName();
        }

        private string Log()
        {
            return File.ReadAllText(this._Data.LogFile);
        }

        /// <summary>
        /// Writes a copy of a data set with the nodes that the XPath selects removed.
        /// </summary>
        private static string Without(string name, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Installer.Data(name));
            foreach (XmlNode node in doc.SelectNodes(xpath))
            {
                node.ParentNode.RemoveChild(node);
            }
            // The trimmed copy goes to a new temporary file, so the shared sample stays as it is.
            string path = Path.GetTempFileName();
            doc.Save(path);
            return path;
        }

        /// <summary>
        /// Looks in the inputs first, then the outputs. The dictionary indexer throws
        /// KeyNotFoundException when neither holds the ID, and record picks the value of that
        /// record.
        /// </summary>
        private double Value(string id, int record = 0)
        {
            DataSetVariable v;
            if (!this._Data.Inputs.TryGetValue(id, out v))
            {
                v = this._Data.Outputs[id];
            }
            return v.VarValues[record].Value;
        }

        [Fact]
        public void FCCVolumeAndMolarBasisDerivesMassYields()
        {
            Assert.Equal(0, this._Data.LoadXMLForTuning(Installer.Data("fcc_tuning.xml")));

            // RHOH2O comes as 0.999 g/cm3; C3SG and FGSMW are the template's constants.
            double feedMass = 16000 * BblPerDay * 0.92 * 999.0;
            // The feed mass is volume times BblPerDay times gravity 0.92 times the converted water
            // density 999. Every yield below divides by it, so a density error shows up
            // everywhere.
            Assert.Equal(feedMass, Value("FEEDMASS", 1), 6);
            Assert.Equal(1.0, Value("FEEDSUL", 1), 9);
            // ROT is converted from 1000 degF to degC: (1000 - 32) * 5 / 9, about 537.78.
            Assert.Equal((1000.0 - 32.0) * 5.0 / 9.0, Value("ROT", 2), 9);
            // A volume yield becomes a mass fraction: product volume times its gravity and water
            // density, over the feed mass.
            Assert.Equal(5000 * BblPerDay * 0.72 * 999.0 / feedMass, Value("LCNFRAC", 1), 9);
            Assert.Equal(3.2 * 0.507 * 999.0 / feedMass, Value("C3FRAC", 1), 9);
            // The molar gas yield becomes mass through FGSMW (18) and LbMass before dividing by
            // the feed mass.
            Assert.Equal(420 * LbMass * 18.0 / feedMass, Value("FGSFRAC", 1), 9);
            // These outputs come out as shown, with no division by the feed mass.
            Assert.Equal(0.052, Value("COKFRAC", 1), 9);
            Assert.Equal(0.055, Value("LCNRELSUL", 1), 9);
            Assert.Equal(2.6, Value("BOTRELSUL", 1), 9);

            // All tunable mass balance variables are present, so yield tuning is on. There is one
            // group per variable, with gammas for the four network inputs and defaults alpha 1 and
            // beta 0.
            Assert.True(this._Data.YieldTuning);
            Assert.Equal(new ROMTemplateHelper().GetTunableMassBalanceVariables("FCC_GO_2N").OrderBy(s => s), this._Data.TuningFactors.Keys.OrderBy(s => s));
            Assert.All(this._Data.TuningFactors.Values, tfg =>
            {
                Assert.Equal(new[] { "FEEDMASS", "FEEDSG", "FEEDSUL", "ROT" }, tfg.Gammas.Select(g => g.IndepID));
                Assert.Equal(1.0, tfg.Alpha);
                Assert.Equal(0.0, tfg.Beta);
            });
            Assert.Equal(FCCOvercrack.OrderBy(s => s), this._Data.MiscTuningFactors.Keys.OrderBy(s => s));
            Assert.All(this._Data.MiscTuningFactors.Values, v => Assert.Equal(1.0, v));
        }

        [Fact]
        public void MissingTunableYieldsSwitchYieldTuningOff()
        {
            // Removing the sulfur outputs leaves the yields without their RELSUL partners. The
            // load still returns 0, but yield tuning turns off and all outputs and tuning groups
            // are dropped.
            Assert.Equal(0, this._Data.LoadXMLForTuning(Without("fcc_tuning.xml", "//outputs/var[contains(@id,'SUL')]")));

            Assert.False(this._Data.YieldTuning);
            Assert.Empty(this._Data.Outputs);
            Assert.Empty(this._Data.TuningFactors);
            string log = Log();
            // The log names both the yields that lose tuning and the absent sulfur variables.
            Assert.Contains("due to an incomplete dataset: FGSFRAC, H2SFRAC, C3FRAC, C32FRAC, NC4FRAC, IC4FRAC, UC4FRAC, C5SFRAC, LCNFRAC, HCNFRAC, LCOFRAC, BOTFRAC, COKFRAC.", log);
            Assert.Contains("estimate these tuning factors: C5SRELSUL, LCNRELSUL, HCNRELSUL, LCORELSUL, BOTRELSUL, COKRELSUL.", log);
        }

        [Fact]
        public void ReformerSplitsNPlus2AAndDerivesBoilingPointAndHydrogen()
        {
            Assert.Equal(0, this._Data.LoadXMLForTuning(Installer.Data("ref_tuning.xml")));

            // N+2A = 45 with the fixed ratio 7: N = 45 * 7 / 9, A = 45 / 9.
            double n = 35.0, a = 5.0, sg = 0.75;
            Assert.Equal(n, Value("FEEDNAPH"), 9);
            Assert.Equal(a, Value("FEEDAROM"), 9);
            // MEABP is a linear fit in N, A and the gravity 0.75. The coefficients are repeated
            // here to pin the template's formula.
            Assert.Equal(-1773.91461365548 - 2.01694453409429 * n - 4.61132832958926 * a + 2838.4367747834 * sg, Value("MEABP"), 9);
            double h = 80.6049 * sg - 0.0408532 * n - 0.131756 * a - 49.5094;
            // FEEDHYD weights the remainder 100 - A - N, N and A by terms built from h.
            double hyd = (2 * h + 2) / (14 * h + 2) * (100 - a - n) + n / 7.0 + (2 * h - 6) / (14 * h - 6) * a;
            Assert.Equal(hyd, Value("FEEDHYD"), 9);
            // AROHYD is a sum of four products of file values, divided by 0.87 * 100.
            double arohyd = (5 * 0.8845 * 7.6923 + 25 * 0.8757 * 8.6596 + 30 * 0.8698 * 9.4340 + 40 * 0.8620 * 10.2362) / (0.87 * 100);
            Assert.Equal(arohyd, Value("AROHYD"), 9);
            Assert.Equal(0.6, Value("AROFRAC"), 9);
            Assert.Equal(0.03, Value("H2FRAC"), 9);

            Assert.True(this._Data.YieldTuning);
            // AROHYD's group holds 7 gammas, more than the five network inputs of REF_SEMI_A.
            Assert.Equal(7, this._Data.TuningFactors["AROHYD"].Gammas.Length);
            Assert.Equal(new[] { "HYDBALBIAS", "HYDBALSLOPEAROM", "HYDBALSLOPENAPH", "HYDBALSLOPETARGETRON" }, this._Data.MiscTuningFactors.Keys.OrderBy(s => s));
        }

        [Fact]
        public void VisbreakerDerivesFurnaceTemperatureAndViscosityIndex()
        {
            Assert.Equal(0, this._Data.LoadXMLForTuning(Installer.Data("vb_tuning.xml")));

            double feedMass = 220462 * LbMass;
            // FURNACETEMP uses the inverse square root of the feed mass from 220462 lb, plus four
            // other terms.
            double temperature = -95787.0159234 / Math.Sqrt(feedMass) + 35.4735292179 * 8.5 + 0.857311642416 * 16
                + 159.070092018 * 1.01 - 16.8296411665 * 3.2 + 764.756089801;
            Assert.Equal(temperature, Value("FURNACETEMP"), 9);
            // TARVBI is 19.2 + 33.5 * log10(log10(1200.85)), about 35.56.
            Assert.Equal(19.2 + 33.5 * Math.Log10(Math.Log10(1200.85)), Value("TARVBI"), 9);
            // This data set has no tunable yields, so yield tuning is off and TARVBI is the only
            // group.
            Assert.False(this._Data.YieldTuning);
            Assert.Equal(new[] { "TARVBI" }, this._Data.TuningFactors.Keys);
        }

        [Fact]
        public void HydrocrackerDerivesConversion()
        {
            Assert.Equal(0, this._Data.LoadXMLForTuning(Installer.Data("hcr_tuning.xml")));

            // The feed mass is volume 100 times gravity 0.92 times water density 999.016, which
            // feeds the first term of the conversion fit.
            double feedMass = 100.0 * 0.92 * 999.016;
            double conversion = 0.0000122853188368 * feedMass + 0.948054946124 * 70 - 0.797164005838 * 1.2 + 0.584632668456 * 2.1 + 4.38748336599;
            Assert.Equal(conversion, Value("CONVERSION"), 9);
            Assert.Equal(new[] { "HYDBALBIAS", "HYDBALSLOPECONV", "HYDBALSLOPESG" }, this._Data.MiscTuningFactors.Keys.OrderBy(s => s));
        }

        [Fact]
        public void MissingAttributeOrCalculationInputFails()
        {
            // Without the basis attribute the load fails, and the log gets the generic tuning
            // message.
            Assert.NotEqual(0, this._Data.LoadXMLForTuning(Without("fcc_tuning.xml", "//attribute[@id='BASIS_HL']")));
            Assert.Contains("Error loading tuning data", Log());

            // A second ROMData with its own log allows an exact comparison. The missing
            // calculation input is logged first, then the generic failure, each line ending in
            // Environment.NewLine.
            ROMData hcr = new ROMData();
            hcr.LogFile = Path.GetTempFileName();
            Assert.NotEqual(0, hcr.LoadXMLForTuning(Without("hcr_tuning.xml", "//var[@id='TOTCONV']")));
            Assert.Equal("Error: TOTCONV does not exist in dataset" + Environment.NewLine + "Error loading tuning data" + Environment.NewLine, File.ReadAllText(hcr.LogFile));
        }

        [Fact]
        public void TuningFactorsFileOverridesDefaults()
        {
            Assert.Equal(0, this._Data.LoadXMLForTuning(Installer.Data("fcc_tuning.xml")));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<tuningfactors>" +
                "<tuningfactorgroup depid=\"LCNFRAC\" alpha=\"1.2\" alpha_lower=\"0.5\" beta=\"0.02\" beta_upper=\"3\">" +
                "<gammas><gamma indepid=\"ROT\" value=\"0.3\" upper_bound=\"2\" /><gamma indepid=\"FEEDSG\" lower_bound=\"-1\" /></gammas></tuningfactorgroup>" +
                "<tuningfactorgroup depid=\"HCNFRAC\" />" +
                "<misctuningfactorgroup><misctuningfactor name=\"LCN_OVERCRACK_RATE\" value=\"0.7\" /></misctuningfactorgroup>" +
                "</tuningfactors>");
            Assert.Equal(0, this._Data.LoadTuningFactors(path));

            DataSetTuningFactorGroup lcn = this._Data.TuningFactors["LCNFRAC"];
            // Attributes given in the file replace the loaded values, while absent ones keep their
            // defaults: AlphaUpper 1000 and BetaLower -1e8.
            Assert.Equal(new[] { 1.2, 0.5, 1000.0, 0.02, -1.0e8, 3.0 }, new[] { lcn.Alpha, lcn.AlphaLower, lcn.AlphaUpper, lcn.Beta, lcn.BetaLower, lcn.BetaUpper });
            DataSetGamma rot = lcn.Gammas.Single(g => g.IndepID == "ROT");
            // ROT takes the given value and upper bound, while its lower bound stays -1e8.
            Assert.Equal(new[] { 0.3, -1.0e8, 2.0 }, new[] { rot.Value, rot.LowerBound, rot.UpperBound });
            Assert.Equal(-1.0e8, lcn.Gammas.Single(g => g.IndepID == "FEEDSG").LowerBound);
            DataSetTuningFactorGroup hcn = this._Data.TuningFactors["HCNFRAC"];
            // An attribute-free group element leaves HCNFRAC at alpha 1 and beta 0, with every
            // gamma 0.
            Assert.Equal(new[] { 1.0, 0.0 }, new[] { hcn.Alpha, hcn.Beta });
            Assert.All(hcn.Gammas, g => Assert.Equal(0.0, g.Value));
            // Only the named misc factor changes, and the other five keep 1.
            Assert.Equal(0.7, this._Data.MiscTuningFactors["LCN_OVERCRACK_RATE"]);
            Assert.Equal(1.0, this._Data.MiscTuningFactors["LCN_OVERCRACK_PARAM"]);

            // The settings are read from the data set file itself, and the indexer takes the
            // lowercase setting names.
            Assert.Equal(0, this._Data.LoadTuningSettings(Installer.Data("fcc_tuning.xml")));
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.01, 100.0 }, new[] { "lamda_beta", "lamda_gamma", "lamda_alpha", "lamda_misc", "lamda_bal", "alpha_lb", "alpha_ub" }.Select(k => this._Data.ModelTuningSettings[k]));
        }
    }
}
