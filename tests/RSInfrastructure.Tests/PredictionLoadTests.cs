/*
 * Loads a prediction data set through ROMData and checks which variables survive, their per-record
 * values, the constants and attributes, and the log. xUnit builds a new instance per test, so each
 * test has a fresh ROMData and its own temporary log from the constructor.
 */
using System.IO;
using System.Linq;
using BelneLia.Artemis.RSInfrastructure;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class PredictionLoadTests
    {
        private readonly ROMData _Data = new ROMData();

        public PredictionLoadTests()
        {
            Installer.Register();
            this._Data.LogFile = Path.GetTempFileName();
        }

        [Fact]
        public void PredictionKeepsTheModelInputsAndTheNamedOutputs()
        {
            Assert.Equal(0, this._Data.LoadXMLForPrediction(Installer.Data("ref_prediction.xml")));

            // MEABP is internal, FEEDVOL belongs to the volume basis; the rest are template inputs.
            Assert.Equal(new[] { "FEEDAROM", "FEEDMASS", "FEEDNA", "FEEDNAPH", "FEEDSG", "FEEDSUL" }, this._Data.Inputs.Keys.OrderBy(s => s));
            Assert.Equal(new[] { 75000.0, 85000.0 }, this._Data.Inputs["FEEDMASS"].GetValues());
            Assert.Equal(new[] { 0.74, 0.74 }, this._Data.Inputs["FEEDSG"].GetValues());
            // Set is the index of the record each value came from, 0 and 1 for the two records.
            Assert.Equal(new[] { 0, 1 }, this._Data.Inputs["FEEDSG"].VarValues.Select(v => v.Set));

            Assert.Equal(new[] { "AROFRAC", "H2FRAC" }, this._Data.Outputs.Keys.OrderBy(s => s));
            Assert.Equal(new[] { 0.0, 0.0 }, this._Data.Outputs["AROFRAC"].GetValues());
            Assert.Equal(new[] { 0.03, 0.031 }, this._Data.Outputs["H2FRAC"].GetValues());
            Assert.Equal(999.016, this._Data.Constants["RHOH2O"].Value);
            Assert.Equal("NA", this._Data.Attributes["BASIS_NA"]);
            // A clean load writes nothing, so the log is still the empty file that GetTempFileName
            // created.
            Assert.Equal("", File.ReadAllText(this._Data.LogFile));
        }

        [Fact]
        public void UnknownReactorFailsToLoadItsTemplate()
        {
            string path = Path.GetTempFileName();
            // Renaming the reactor makes the template lookup fail. The load returns nonzero and
            // writes the reason to the log.
            File.WriteAllText(path, File.ReadAllText(Installer.Data("ref_prediction.xml")).Replace("REF_SEMI_A", "NOSUCH"));
            Assert.NotEqual(0, this._Data.LoadXMLForPrediction(path));
            Assert.Contains("Error loading template", File.ReadAllText(this._Data.LogFile));
        }
    }
}
