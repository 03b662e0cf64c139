/*
 * Declares a unit conversion service. Every method returns an int, while converted values, unit
 * lists, physical types, and product flow or yield units derived from the feed flow unit come back
 * through ref parameters.
 */
using System;
namespace BelneLia.Artemis.UOM
{
    public interface IUnitConversion
    {
        int SetPhysicalType(String physicalType);
        int Convert(String fromUOM, double fromValue, String toUOM, ref double toValue);
        int GetListOfUnits(String currUnit, ref String[] units);
        int GetListOfUnitsForPhysicalType(String ptype, ref String[] units);
        int GetPhysicalTypeForUnit(String unit, ref String ptype);
        int GetProdFlowUnitFromYieldUnit(String prodYieldUnit, String feedFlowUnit, ref String prodFlowUnit);
        int GetProdYieldUnitFromFlowUnit(String prodFlowUnit, String feedFlowUnit, ref String prodYieldUnit);
    }
}
