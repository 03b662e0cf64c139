/*
 * Runs the library as a calling program would. It checks the command, records this program's
 * folder as ExeDir for the current version, and prints the template catalog. It then loads the
 * data set through ROMData for prediction or tuning, and optionally a tuning factors file. A
 * failed load echoes the log and exits with 1. Otherwise it prints what was loaded, reads the same
 * file again to print its base points, and asks ROMLoader for the ROM.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelneLia.Artemis.RSInfrastructure;
using Microsoft.Win32;

namespace RSInfrastructureExample
{
    /// <summary>
    /// Uses the library as a calling program does: lists the template catalog, loads a data set for
    /// prediction or tuning, prints what was loaded and the base points, and asks for the ROM.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 means bad usage and 1 means a failed load. Rejecting any other first
            // argument here lets the later ternary treat everything that is not "predict" as
            // tuning.
            if (args.Length < 2 || (args[0] != "predict" && args[0] != "tune"))
            {
                Console.WriteLine("usage: RSInfrastructureExample.exe predict|tune DATASET [TUNINGFACTORS]");
                return 2;
            }

            // The installer's part on Windows: this program's folder, which holds rom.config and the
            // plug-ins, is registered as ExeDir for this program's version.
            string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            // The key includes RSUtility.GetVersion(), so each version has its own ExeDir. The
            // value is written before the helper and the loader below are created.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BelneLia\HYPlan\" + RSUtility.GetVersion(), "ExeDir", exeDir);

            ROMTemplateHelper helper = new ROMTemplateHelper();
            Console.WriteLine("Catalog:");
            foreach (ROMCategory category in helper.GetROMCategories())
            {
                Console.WriteLine("  " + category.ID + ": " + string.Join(", ", helper.GetAllROMTemplatesInCategory(category.ID).Select(t => t.ID)));
            }

            ROMData data = new ROMData();
            // The log sits in the working directory and is deleted first, so a failed load prints
            // only this run's messages. File.Delete does not throw when the file is absent.
            data.LogFile = Path.Combine(Directory.GetCurrentDirectory(), "RSInfrastructureExample.log");
            File.Delete(data.LogFile);
            int result = args[0] == "predict" ? data.LoadXMLForPrediction(args[1]) : data.LoadXMLForTuning(args[1]);
            // Tuning factors load in either mode, but only after the data set loaded. Their result
            // replaces the load result, so a bad factors file also ends the run with code 1.
            if (result == 0 && args.Length > 2)
            {
                result = data.LoadTuningFactors(args[2]);
            }
            Console.WriteLine("Load result: " + result);
            if (result != 0)
            {
                Console.WriteLine(File.ReadAllText(data.LogFile));
                return 1;
            }

            PrintVars("Inputs", data.Inputs);
            PrintVars("Outputs", data.Outputs);
            if (args[0] == "tune")
            {
                Console.WriteLine("Yield tuning: " + data.YieldTuning);
                Console.WriteLine("Tuning factor groups:");
                foreach (DataSetTuningFactorGroup tfg in data.TuningFactors.Values)
                {
                    Console.WriteLine("  {0}: alpha {1}, beta {2}", tfg.DepID, Format(tfg.Alpha), Format(tfg.Beta));
                }
                Console.WriteLine("Misc tuning factors:");
                foreach (KeyValuePair<string, double> factor in data.MiscTuningFactors)
                {
                    Console.WriteLine("  {0} = {1}", factor.Key, Format(factor.Value));
                }
            }

            ROMDataSet dataSet;
            using (FileStream fs = File.OpenRead(args[1]))
            {
                // BasePointTable takes a ROMDataSet rather than ROMData, so the file is read a
                // second time straight through XmlSerializer and its values stay as written.
                dataSet = (ROMDataSet)new XmlSerializer(typeof(ROMDataSet)).Deserialize(fs);
            }
            BasePointTable table = new BasePointTable(dataSet);
            Console.WriteLine("Base points:");
            foreach (DataSetVariable input in dataSet.Inputs)
            {
                foreach (BasePoint bp in table.GetBasePoints(input.ID))
                {
                    Console.WriteLine("  {0}: sets {1}; {2}", bp.ID, string.Join(",", bp.Sets),
                        string.Join(", ", bp.BasePointVars.Select(kv => kv.Key + "=" + Format(kv.Value))));
                }
            }

            string status = null;
            // Only the status text is used; the returned interface is discarded.
            ROMLoader.GetROM(ref status);
            Console.WriteLine("ROM: " + status);
            return 0;
        }

        static string Format(double value)
        {
            // G6 with the invariant culture keeps six significant digits and a dot separator on
            // any locale, so 16000.123 prints as 16000.1.
            return value.ToString("G6", CultureInfo.InvariantCulture);
        }

        static void PrintVars(string title, Dictionary<string, DataSetVariable> vars)
        {
            Console.WriteLine(title + ":");
            foreach (DataSetVariable v in vars.Values)
            {
                // A null from GetValues becomes an empty array, so that variable prints with
                // nothing after the colon instead of throwing.
                Console.WriteLine("  {0} [{1}]: {2}", v.ID, v.UOM, string.Join(", ", (v.GetValues() ?? new double[0]).Select(Format)));
            }
        }
    }
}
