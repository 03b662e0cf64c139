/*
 * Declares what a regression model runner offers: string setters for files, the working directory,
 * event name, UID and reactor, a mode setter, Run, a check that the HYP file can be loaded, and a
 * call that converts a plan file's units.
 */
using System;

namespace BelneLia.Artemis.RSInfrastructure
{
    public interface IROM
	{
        int setHYPFilePath(String file);
        int SetWorkingDir( String dir );
        int SetDatasetFile(String file);
        int SetResultsFile(String file);
        int SetRTMFile(String file);
        int SetTuningFactorsFile(String file);
        int SetTuningSettingsFile(String file);
        int SetLogFile(String file);
        int SetEventName(String eventName);
        int SetUID(String UID);
        int SetReactor(String reactor);

        int SetMode(RegressionMode mode);
	    int Run();
	    bool IsHYPFileLoadable();
        bool ConvertHYPlanFileUnits(string hyplanFile, string workingDir, string logfile, string newHYPWithcustomUnits);

    }
}
