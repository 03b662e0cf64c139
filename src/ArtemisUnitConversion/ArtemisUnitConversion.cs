using System;
using System.Linq;

namespace BelneLia.Artemis.UOM
{
    /// <summary>
    /// Unit conversion service that UnitService creates by name. Each unit converts to the base
    /// unit of its physical type as base = value * factor + offset. Methods return 0 on success and
    /// 1 otherwise; results come back through ref parameters. Unit names match case-insensitively.
    /// </summary>
    public class ArtemisUnitConversion : IUnitConversion
    {
        private class UnitDef
        {
            public string PhysicalType;
            public string Name;
            public double Factor;
            public double Offset;

            public UnitDef(string physicalType, string name, double factor, double offset = 0.0)
            {
                this.PhysicalType = physicalType;
                this.Name = name;
                this.Factor = factor;
                this.Offset = offset;
            }
        }

        /// <summary>
        /// The first unit of each physical type is its base unit.
        /// </summary>
        private static readonly UnitDef[] _Units = new UnitDef[]
        {
            new UnitDef("MassFlow", "kg/h", 1.0),
            new UnitDef("MassFlow", "t/h", 1000.0),
            new UnitDef("MassFlow", "lb/h", 0.45359237),
            new UnitDef("MassFlow", "kg/s", 3600.0),
            new UnitDef("VolumeFlow", "m3/h", 1.0),
            new UnitDef("VolumeFlow", "m3/d", 1.0 / 24.0),
            new UnitDef("VolumeFlow", "bbl/h", 0.158987294928),
            new UnitDef("VolumeFlow", "bbl/d", 0.158987294928 / 24.0),
            new UnitDef("MolarFlow", "kmol/h", 1.0),
            new UnitDef("MolarFlow", "mol/s", 3.6),
            new UnitDef("MolarFlow", "lbmol/h", 0.45359237),
            new UnitDef("Temperature", "degC", 1.0),
            new UnitDef("Temperature", "degF", 5.0 / 9.0, -32.0 * 5.0 / 9.0),
            new UnitDef("Temperature", "K", 1.0, -273.15),
            new UnitDef("Temperature", "R", 5.0 / 9.0, -273.15),
            new UnitDef("MassFraction", "fraction", 1.0),
            new UnitDef("MassFraction", "wt%", 0.01),
            new UnitDef("MassFraction", "ppmwt", 1.0e-6),
            new UnitDef("VolumeFraction", "vol%", 1.0),
            new UnitDef("VolumeFraction", "ppmvol", 1.0e-4),
            new UnitDef("MolarFraction", "mol%", 1.0),
            new UnitDef("MolarFraction", "ppmmol", 1.0e-4),
            new UnitDef("SpecificGravity", "sg", 1.0),
            new UnitDef("Density", "kg/m3", 1.0),
            new UnitDef("Density", "g/cm3", 1000.0),
            new UnitDef("Density", "lb/ft3", 16.018463373960138),
            new UnitDef("MolecularWeight", "kg/kmol", 1.0),
            new UnitDef("MolecularWeight", "g/mol", 1.0),
            new UnitDef("MolecularWeight", "lb/lbmol", 1.0),
            new UnitDef("Viscosity", "cSt", 1.0),
            new UnitDef("Viscosity", "mm2/s", 1.0),
            new UnitDef("Viscosity", "m2/s", 1.0e6),
            new UnitDef("Dimensionless", "-", 1.0)
        };

        /// <summary>
        /// Flow type, the yield type on the same basis, and that basis's yield unit.
        /// </summary>
        private static readonly string[][] _YieldBases = new string[][]
        {
            new string[] { "MassFlow", "MassFraction", "wt%" },
            new string[] { "VolumeFlow", "VolumeFraction", "vol%" },
            new string[] { "MolarFlow", "MolarFraction", "mol%" }
        };

        private string _PhysicalType;

        /// <summary>
        /// An unknown type clears the selection, so Convert then fails.
        /// </summary>
        public int SetPhysicalType(String physicalType)
        {
            this._PhysicalType = _Units.Any(u => u.PhysicalType == physicalType) ? physicalType : null;
            return this._PhysicalType == null ? 1 : 0;
        }

        /// <summary>
        /// Both units must belong to the selected type; with none selected no unit does.
        /// </summary>
        public int Convert(String fromUOM, double fromValue, String toUOM, ref double toValue)
        {
            UnitDef from = FindUnit(fromUOM);
            UnitDef to = FindUnit(toUOM);
            if (from == null || to == null || from.PhysicalType != this._PhysicalType || to.PhysicalType != this._PhysicalType)
            {
                return 1;
            }
            toValue = (fromValue * from.Factor + from.Offset - to.Offset) / to.Factor;
            return 0;
        }

        public int GetListOfUnits(String currUnit, ref String[] units)
        {
            UnitDef unit = FindUnit(currUnit);
            if (unit == null)
            {
                return 1;
            }
            return this.GetListOfUnitsForPhysicalType(unit.PhysicalType, ref units);
        }

        public int GetListOfUnitsForPhysicalType(String ptype, ref String[] units)
        {
            String[] found = _Units.Where(u => u.PhysicalType == ptype).Select(u => u.Name).ToArray();
            if (found.Length == 0)
            {
                return 1;
            }
            units = found;
            return 0;
        }

        public int GetPhysicalTypeForUnit(String unit, ref String ptype)
        {
            UnitDef found = FindUnit(unit);
            if (found == null)
            {
                return 1;
            }
            ptype = found.PhysicalType;
            return 0;
        }

        /// <summary>
        /// A yield unit on the feed flow's basis gives the feed flow unit as the product flow unit.
        /// </summary>
        public int GetProdFlowUnitFromYieldUnit(String prodYieldUnit, String feedFlowUnit, ref String prodFlowUnit)
        {
            string[] basis = FindYieldBasis(feedFlowUnit);
            UnitDef yield = FindUnit(prodYieldUnit);
            if (basis == null || yield == null || yield.PhysicalType != basis[1])
            {
                return 1;
            }
            prodFlowUnit = feedFlowUnit;
            return 0;
        }

        /// <summary>
        /// A product flow unit of the feed flow's physical type gives that basis's yield unit.
        /// </summary>
        public int GetProdYieldUnitFromFlowUnit(String prodFlowUnit, String feedFlowUnit, ref String prodYieldUnit)
        {
            string[] basis = FindYieldBasis(feedFlowUnit);
            UnitDef flow = FindUnit(prodFlowUnit);
            if (basis == null || flow == null || flow.PhysicalType != basis[0])
            {
                return 1;
            }
            prodYieldUnit = basis[2];
            return 0;
        }

        private static UnitDef FindUnit(string unit)
        {
            return _Units.FirstOrDefault(u => string.Equals(u.Name, unit, StringComparison.OrdinalIgnoreCase));
        }

        private static string[] FindYieldBasis(string feedFlowUnit)
        {
            UnitDef feed = FindUnit(feedFlowUnit);
            return feed == null ? null : _YieldBases.FirstOrDefault(b => b[0] == feed.PhysicalType);
        }
    }
}
