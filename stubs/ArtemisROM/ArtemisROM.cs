// Stand-in for the ROM engine, the model that the regressor program drives. The engine cannot be
// had here: this class only keeps what its setters are given, so that ROMLoader.GetROM has an IROM
// to hand on. Run and ConvertHYPlanFileUnits compute nothing.
using System;
using System.IO;
using BelneLia.Artemis.RSInfrastructure;

namespace BelneLia.Artemis.ROM
{
    public class ArtemisROM : IROM
    {
        private string _HYPFile;
        private string _WorkingDir;
        private string _DatasetFile;
        private string _ResultsFile;
        private string _RTMFile;
        private string _TuningFactorsFile;
        private string _TuningSettingsFile;
        private string _LogFile;
        private string _EventName;
        private string _UID;
        private string _Reactor;
        private RegressionMode _Mode = RegressionMode.Unknown;

        public int setHYPFilePath(String file) { this._HYPFile = file; return 0; }
        public int SetWorkingDir(String dir) { this._WorkingDir = dir; return 0; }
        public int SetDatasetFile(String file) { this._DatasetFile = file; return 0; }
        public int SetResultsFile(String file) { this._ResultsFile = file; return 0; }
        public int SetRTMFile(String file) { this._RTMFile = file; return 0; }
        public int SetTuningFactorsFile(String file) { this._TuningFactorsFile = file; return 0; }
        public int SetTuningSettingsFile(String file) { this._TuningSettingsFile = file; return 0; }
        public int SetLogFile(String file) { this._LogFile = file; return 0; }
        public int SetEventName(String eventName) { this._EventName = eventName; return 0; }
        public int SetUID(String UID) { this._UID = UID; return 0; }
        public int SetReactor(String reactor) { this._Reactor = reactor; return 0; }
        public int SetMode(RegressionMode mode) { this._Mode = mode; return 0; }

        public int Run()
        {
            return 0;
        }

        public bool IsHYPFileLoadable()
        {
            return File.Exists(this._HYPFile);
        }

        public bool ConvertHYPlanFileUnits(string hyplanFile, string workingDir, string logfile, string newHYPWithcustomUnits)
        {
            return false;
        }
    }
}
