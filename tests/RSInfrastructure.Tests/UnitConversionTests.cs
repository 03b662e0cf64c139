/*
 * Tests the unit conversion service through IUnitConversion. The constructor initializes a
 * UnitService and takes its interface, and every call then goes through that interface. Calls
 * return 0 on success and 1 on failure, and the asserts show that ref outputs keep their prior
 * value when a call fails. Conversions work only within the physical type last chosen with
 * SetPhysicalType, so a fresh instance per test starts with none selected.
 */
using BelneLia.Artemis.UOM;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class UnitConversionTests
    {
        private readonly IUnitConversion _Iuc;

        public UnitConversionTests()
        {
            Installer.Register();
            string msg = null;
            UnitService us = new UnitService();
            Assert.Equal(0, us.Initialize(ref msg));
            this._Iuc = us.GetInterface(ref msg);
            Assert.NotNull(this._Iuc);
        }

        [Fact]
        public void UnitServiceGivesNoInterfaceBeforeInitialize()
        {
            string msg = null;
            // A service that was never initialized returns null and says why in msg.
            Assert.Null(new UnitService().GetInterface(ref msg));
            Assert.Equal("Unit conversion service not initialized", msg);
        }

        [Fact]
        public void ConvertUsesFactorsAndOffsetsWithinTheSelectedType()
        {
            double to = 0.0;
            // No physical type is selected yet, so even a valid mass flow conversion fails.
            Assert.Equal(1, this._Iuc.Convert("t/h", 2.0, "kg/h", ref to));

            Assert.Equal(0, this._Iuc.SetPhysicalType("MassFlow"));
            Assert.Equal(0, this._Iuc.Convert("t/h", 2.0, "lb/h", ref to));
            // 2 t/h is 2000 kg/h; divided by 0.45359237 kg per lb, that is about 4409.25 lb/h.
            Assert.Equal(2000.0 / 0.45359237, to, 9);

            Assert.Equal(0, this._Iuc.SetPhysicalType("Temperature"));
            // Temperatures need an offset as well as a factor: 212 degF gives 100 degC.
            Assert.Equal(0, this._Iuc.Convert("degF", 212.0, "degC", ref to));
            Assert.Equal(100.0, to, 9);
            // Unit names match without regard to case: 300 K, or 26.85 degC, gives 80.33 DEGF.
            Assert.Equal(0, this._Iuc.Convert("K", 300.0, "DEGF", ref to));
            Assert.Equal(80.33, to, 9);

            to = -1.0;
            // A unit of another type, or an unknown unit, fails and leaves to at -1.
            Assert.Equal(1, this._Iuc.Convert("kg/h", 1.0, "degC", ref to));
            Assert.Equal(1, this._Iuc.Convert("degC", 1.0, "furlong", ref to));
            Assert.Equal(-1.0, to);

            // After a rejected type, even the temperature conversion that worked above fails.
            Assert.Equal(1, this._Iuc.SetPhysicalType("Nonsense"));
            Assert.Equal(1, this._Iuc.Convert("degF", 212.0, "degC", ref to));
        }

        [Fact]
        public void UnitAndTypeLookups()
        {
            string[] units = null;
            // A unit yields every unit of its type in the set's order, and a type name yields its
            // own list.
            Assert.Equal(0, this._Iuc.GetListOfUnits("degF", ref units));
            Assert.Equal(new[] { "degC", "degF", "K", "R" }, units);
            Assert.Equal(0, this._Iuc.GetListOfUnitsForPhysicalType("VolumeFlow", ref units));
            Assert.Equal(new[] { "m3/h", "m3/d", "bbl/h", "bbl/d" }, units);
            Assert.Equal(1, this._Iuc.GetListOfUnits("furlong", ref units));
            Assert.Equal(1, this._Iuc.GetListOfUnitsForPhysicalType("Nonsense", ref units));

            string ptype = null;
            // A failed lookup returns 1 and leaves ptype at its previous value.
            Assert.Equal(0, this._Iuc.GetPhysicalTypeForUnit("wt%", ref ptype));
            Assert.Equal("MassFraction", ptype);
            Assert.Equal(1, this._Iuc.GetPhysicalTypeForUnit("furlong", ref ptype));
            Assert.Equal("MassFraction", ptype);
        }

        [Fact]
        public void YieldAndFlowUnitsShareTheFeedFlowBasis()
        {
            string unit = null;
            // The flow unit of a yield is the feed flow unit when their bases match, as with wt%
            // and t/h or mol% and kmol/h. A volume yield against a mass feed, or a feed unit that
            // is not a flow, fails.
            Assert.Equal(0, this._Iuc.GetProdFlowUnitFromYieldUnit("wt%", "t/h", ref unit));
            Assert.Equal("t/h", unit);
            Assert.Equal(0, this._Iuc.GetProdFlowUnitFromYieldUnit("mol%", "kmol/h", ref unit));
            Assert.Equal("kmol/h", unit);
            Assert.Equal(1, this._Iuc.GetProdFlowUnitFromYieldUnit("vol%", "t/h", ref unit));
            Assert.Equal(1, this._Iuc.GetProdFlowUnitFromYieldUnit("wt%", "degC", ref unit));

            // The reverse call gives vol% for a volume flow product against a volume feed. A mass
            // product unit or an unknown unit fails, and the previous result stays in unit.
            Assert.Equal(0, this._Iuc.GetProdYieldUnitFromFlowUnit("bbl/d", "m3/h", ref unit));
            Assert.Equal("vol%", unit);
            Assert.Equal(1, this._Iuc.GetProdYieldUnitFromFlowUnit("kg/h", "m3/h", ref unit));
            Assert.Equal(1, this._Iuc.GetProdYieldUnitFromFlowUnit("furlong", "m3/h", ref unit));
            Assert.Equal("vol%", unit);
        }
    }
}
