using System;
using System.Reflection;
using BelneLia.Artemis.RSInfrastructure;

/*
 * This container is used to get an instance of the UOM unit conversion service.
 * Artemis relies on the UOM DLL to do the unit conversions, which is loaded at run time.
 * The IUnitConversion interface specifies the methods that require unit conversions.
 */

namespace BelneLia.Artemis.UOM
{
    public class UnitService : IUnitService
    {
        Assembly _assembly;

        /// <summary>
        /// Returns 0 when either load succeeds and 1 when both fail; only the second failure's
        /// message reaches statusMsg.
        /// </summary>
        public int Initialize(ref string statusMsg)
        {
            int ret = 0;
            try
            {
                RSUtility util = new RSUtility();
                string dir = util.GetExeDir();
                // The copy beside the executable is tried first; the name-based load below runs
                // only if this throws.
                _assembly = Assembly.LoadFile(dir + "\\ArtemisUOM.dll");

            }
            catch (Exception)
            {
                try
                {
                    _assembly = Assembly.Load("ArtemisUnitConversion");
                }
                catch (Exception ex2)
                {
                    statusMsg = ex2.Message;
                    ret = 1;
                    _assembly = null;
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns null with a status message until Initialize has loaded an assembly; the type is
        /// created by name, so the plug-in must keep that full type name.
        /// </summary>
        public IUnitConversion GetInterface(ref string statusMsg)
        {
            IUnitConversion ret = null;
            if (_assembly == null)
            {
                statusMsg = "Unit conversion service not initialized";
            }
            else
            {
                ret = (IUnitConversion)Activator.CreateInstance(_assembly.GetType("BelneLia.Artemis.UOM.ArtemisUnitConversion"));
            }
            return ret;
        }
    }

}
