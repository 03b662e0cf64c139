/*
 * Checks the data set model read straight from XML with XmlSerializer, without ROMData in between.
 * It covers units per physical type and lookups of variables, constants, attributes and tuning
 * factor groups in a sample tuning file. It also covers the gamma setters of a tuning factor group
 * and how BasePointTable groups records into base points. ReadDataSet calls Installer.Register
 * before resolving the sample file.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelneLia.Artemis.RSInfrastructure;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class DataSetTests
    {
        /// <summary>
        /// Values come back as written in the file. ROT keeps 980 in degF here, while the tuning
        /// load through ROMData converts it.
        /// </summary>
        private static ROMDataSet ReadDataSet(string name)
        {
            Installer.Register();
            using (FileStream fs = File.OpenRead(Installer.Data(name)))
            {
                return (ROMDataSet)new XmlSerializer(typeof(ROMDataSet)).Deserialize(fs);
            }
        }

        [Fact]
        public void PhysicalTypeSetGivesTheUnitsOfEveryEntryOfAType()
        {
            // Temperature appears twice, so this checks that GetUnits gathers units from every
            // entry with that name.
            string xml = "<physicaltypeset><physicaltypes>" +
                "<physicaltype name=\"Temperature\"><units><unit name=\"degC\" /><unit name=\"degF\" /></units></physicaltype>" +
                "<physicaltype name=\"MassFlow\"><units><unit name=\"kg/h\" /></units></physicaltype>" +
                "<physicaltype name=\"Temperature\"><units><unit name=\"K\" /></units></physicaltype>" +
                "</physicaltypes></physicaltypeset>";
            PhysicalTypeSet set = (PhysicalTypeSet)new XmlSerializer(typeof(PhysicalTypeSet)).Deserialize(new StringReader(xml));
            Assert.Equal(new[] { "kg/h" }, set.GetUnits("MassFlow"));
            // The units of both Temperature entries are joined in document order. An unknown type
            // gives an empty result, not null.
            Assert.Equal(new[] { "degC", "degF", "K" }, set.GetUnits("Temperature"));
            Assert.Empty(set.GetUnits("Pressure"));
        }

        [Fact]
        public void DataSetLookupsFindWhatTheFileHolds()
        {
            ROMDataSet ds = ReadDataSet("fcc_tuning.xml");
            Assert.Equal("FCC_GO_2N", ds.Reactor);
            // RecordCount counts records, not variables; each variable here holds three values,
            // one per record.
            Assert.Equal(3, ds.RecordCount);
            Assert.Equal("degF", ds.GetInputVariable("ROT").UOM);
            Assert.Equal(new[] { 980.0, 980.0, 1000.0 }, ds.GetInputVariable("ROT").GetValues());
            Assert.Equal(4700.0, ds.GetOutputVariable("LCNVOL").VarValues[0].Value);
            // GetVariable searches both inputs and outputs and hands back the very object the
            // specific getter returns, not a copy.
            Assert.Same(ds.GetInputVariable("FEEDSG"), ds.GetVariable("FEEDSG"));
            Assert.Same(ds.GetOutputVariable("LCNSG"), ds.GetVariable("LCNSG"));
            Assert.Equal(0.999, ds.GetConstantVariable("RHOH2O").Value);
            Assert.Equal("MOLAR", ds.GetAttribute("BASIS_LE").Value);

            DataSetTuningFactorGroup tfg = ds.GetTuningFactorGroup("LCNFRAC");
            Assert.Equal(1.1, tfg.Alpha);
            Assert.Equal(-1.0, tfg.BetaLower);
            // FEEDSG comes before ROT, so Gammas[1] below is ROT's gamma.
            Assert.Equal(new[] { "FEEDSG", "ROT" }, tfg.Gammas.Select(g => g.IndepID));
            Assert.Equal(0.25, tfg.Gammas[1].Value);
            Assert.Equal("C5S_OVERCRACK_PARAM", ds.MiscTuningFactorGroup[0].name);
            Assert.Equal(1.2, ds.MiscTuningFactorGroup[0].value);
            Assert.Equal(0.5, ds.ModelTuningSettings.LamdaBal);
            Assert.Equal(100.0, ds.ModelTuningSettings.AlphaUB);

            // Every lookup returns null for an unknown ID instead of throwing. GetInputVariable
            // does not fall back to outputs, and LCNVOL is an output.
            Assert.Null(ds.GetInputVariable("LCNVOL"));
            Assert.Null(ds.GetVariable("NOSUCH"));
            Assert.Null(ds.GetConstantVariable("NOSUCH"));
            Assert.Null(ds.GetAttribute("NOSUCH"));
            Assert.Null(ds.GetTuningFactorGroup("NOSUCH"));
        }

        [Fact]
        public void GammaSettersChangeOnlyAKnownIndependent()
        {
            DataSetTuningFactorGroup tfg = ReadDataSet("fcc_tuning.xml").GetTuningFactorGroup("LCNFRAC");
            // Each setter finds the gamma by IndepID and writes a different field of the same
            // FEEDSG gamma, Gammas[0].
            tfg.SetGammaValue("FEEDSG", 0.7);
            tfg.SetGammaLowerBoundValue("FEEDSG", -2.0);
            tfg.SetGammaUpperBoundValue("FEEDSG", 2.0);
            tfg.SetGammaScaleError("FEEDSG", 0.1);
            DataSetGamma g = tfg.Gammas[0];
            Assert.Equal(new[] { 0.7, -2.0, 2.0, 0.1 }, new[] { g.Value, g.LowerBound, g.UpperBound, g.GammaScaleError });

            // An unknown IndepID changes nothing and adds no gamma: the list keeps two entries,
            // and ROT keeps 0.25 and upper bound 5.0.
            tfg.SetGammaValue("NOSUCH", 9.0);
            tfg.SetGammaUpperBoundValue("NOSUCH", 9.0);
            Assert.Equal(new[] { 0.7, 0.25 }, tfg.Gammas.Select(x => x.Value));
            Assert.Equal(new[] { 2.0, 5.0 }, tfg.Gammas.Select(x => x.UpperBound));
        }

        [Fact]
        public void BasePointsGroupRecordsThatShareTheOtherInputs()
        {
            BasePointTable table = new BasePointTable(ReadDataSet("fcc_tuning.xml"));

            // Records 0 and 1 differ only in FEEDVOL; records 0 and 2 differ only in ROT.
            var feedvol = table.GetBasePoints("FEEDVOL");
            // A base point groups records that share every input except the one varied. Records 0
            // and 1 form FEEDVOL1, while record 2 differs in ROT and stands alone as FEEDVOL2.
            Assert.Equal(new[] { "FEEDVOL1", "FEEDVOL2" }, feedvol.Select(b => b.ID));
            Assert.Equal(new[] { 0, 1 }, feedvol[0].Sets);
            Assert.Equal(new[] { 2 }, feedvol[1].Sets);
            // BasePointVars holds the shared values of the other inputs and leaves out the varied
            // input itself.
            Assert.Equal(980.0, feedvol[0].BasePointVars["ROT"]);
            Assert.False(feedvol[0].BasePointVars.ContainsKey("FEEDVOL"));

            var rot = table.GetBasePoints("ROT");
            Assert.Equal(new[] { 0, 2 }, rot[0].Sets);
            Assert.Same(rot[1], table.GetBasePointByID("ROT", "ROT2"));
            Assert.Equal("ROT", rot[1].VarID);
            // Every pair of records differs in FEEDVOL or ROT, so when FEEDSG is varied no two
            // records share the rest, and each record gets its own base point.
            Assert.Equal(3, table.GetBasePoints("FEEDSG").Count);

            // An unknown variable gives null, not an empty list, and so does a base point ID past
            // the last one, as ROT9 is.
            Assert.Null(table.GetBasePoints("NOSUCH"));
            Assert.Null(table.GetBasePointByID("NOSUCH", "NOSUCH1"));
            Assert.Null(table.GetBasePointByID("ROT", "ROT9"));
        }
    }
}
