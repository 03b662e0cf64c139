/*
 * Declares setup and retrieval of an IUnitConversion, each of which fills a status message.
 */
namespace BelneLia.Artemis.UOM
{
    public interface IUnitService
    {
        int Initialize(ref string statusMsg);
        IUnitConversion GetInterface(ref string statusMsg);
    }
}
