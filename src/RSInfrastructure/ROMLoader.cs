using System;
using System.Reflection; 

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Class has a method to load the Artemis ROM dll at run time, and to return an instance of the 
    /// ROM interface to that dll.  Uses late binding to do so.
    /// </summary>
    public static class ROMLoader
    {
        /// <summary>Retrieves the IROM interface that can be used to load and save data sets.
        /// 
        /// </summary>
        /// <param name="statusMsg">is the status message set in the event the ROM interface cannot be instantiated</param>
        /// <returns>Returns the ROM interface IROM for the RSModelBuilder code.</returns>
        public static IROM GetROM(ref string statusMsg)
        {
            Assembly assem = null;
            try
            {//the purpose of this code is to get the directory of this dll and load the ROM dll.
                //It is assumed that the ROM dll is in the same directory
                //Only if that fails do we try to load it by name
                RSUtility util = new RSUtility();
                assem = Assembly.LoadFile(util.GetExeDir() + "\\ArtemisROM.dll");
            }
            catch (Exception)
            {
                try
                {
                    // If this fails, the message set in the catch is overwritten by the general
                    // message below.
                    assem = Assembly.Load("ArtemisROM");
                }
                catch (Exception exc2)
                {
                    statusMsg = exc2.Message;
                    assem = null;
                }
            }
            IROM ret = null;
            if (assem == null)
                statusMsg = "ROM assembly could not be loaded";
            else
            {
                ret = (IROM)Activator.CreateInstance(assem.GetType("BelneLia.Artemis.ROM.ArtemisROM"));

                if (ret == null)
                {
                    statusMsg = "ROM interface could not be obtained";
                }
                else
                {
                    statusMsg = "ROM interface successfully obtained";
                }
            }
            return ret;
        }



    }
}
