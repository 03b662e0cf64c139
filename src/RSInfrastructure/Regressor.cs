using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;

namespace BelneLia.Artemis.RSInfrastructure
{
    #region "RegressionMode supporting class"
    public static class RegressionModeUtility
    {
        /// <summary>  Get the regression mode (type of predict) from its corresponding string
        /// Avoids using Enum.Parse
        /// </summary>
        /// <param name="strMode"></param>
        /// <returns></returns>
        public static RegressionMode StringToMode(string strMode) 
        {
            // Any string that is not one of these exact names, including a null string, maps to
            // Unknown.
            RegressionMode ret = RegressionMode.Unknown;
            switch (strMode)
            {
                case "ROMPredict": { ret = RegressionMode.ROMPredict; break; }
                case "ROMTune1": { ret = RegressionMode.ROMTune1; break; }
                case "ROMTune2": { ret = RegressionMode.ROMTune2; break; }
                case "ROMTune3": { ret = RegressionMode.ROMTune3; break; }
                case "ROMSave": { ret = RegressionMode.ROMSave; break; }
            }
            return ret;
        }
        public static string ModeToString(RegressionMode mode) { return mode.ToString(); }
    }
    #endregion
    /// <summary>
    /// Helper class to invoke the Regressor program
    /// </summary>
    public class Regressor
    {
        private RegressionMode _Mode = RegressionMode.Unknown;
        /// <summary>
        /// RegressionMode, see RegressionMode.cs
        /// </summary>
        public RegressionMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        private string _Reactor = "FCC_GO_2N";
        public string Reactor
        {
            get { return _Reactor; }
            set { _Reactor = value; }
        }


        private string _hypfile;
        /// <summary>
        /// The full path+filename of a file containing basepoints for
        /// normalizing multipliers.  Basepoints are named and exposed design
        /// fields can be associated with them to provide sweet spots when using
        /// the multipliers.
        /// </summary>
        public string HypFile
        {
            get { return _hypfile; }
            set { _hypfile = value; }
        }

        private string _WorkingDir;
        /// <summary>
        /// Working directory to set when CWD of the dll
        /// </summary>
        public string WorkingDir
        {
            get { return _WorkingDir; }
            set { _WorkingDir = value; }
        }

        private string _DatasetFile;
        public string DatasetFile
        {
            get { return _DatasetFile; }
            set { _DatasetFile = value; }
        }

        private string _ResultsFile;
        public string ResultsFile
        {
            get { return _ResultsFile; }
            set { _ResultsFile = value; }
        }

        private string _TuningFactorsFile;
        public string TuningFactorsFile
        {
            get { return _TuningFactorsFile; }
            set { _TuningFactorsFile = value; }
        }

        private string _TuningSettingsFile;
        public string TuningSettingsFile
        {
            get { return _TuningSettingsFile; }
            set { _TuningSettingsFile = value; }
        }

        private string _LogFile;
        public string LogFile
        {
            get { return _LogFile; }
            set { _LogFile = value; }
        }

        private string _RTMFile;
        public string RTMFile 
        {
            get { return _RTMFile; }
            set { _RTMFile = value; }
        }

        /// <summary>
        /// Get the directory of the Regressor executable
        /// </summary>
        /// <returns>Full directory</returns>
        private string GetExeDir()
        {
            RSUtility util = new RSUtility();
            return util.GetExeDir();
        }
        /// <summary>
        /// Method to generate a unique name for the named event and return it.
        /// </summary>
        /// <returns></returns>
        private string CreateEventName()
        {
            return "Global\\Artemis-" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// This runs the regressor in check mode, which writes the reactor name to checkResults.txt
        /// in the working directory. The file's whole text must equal the data set's Reactor
        /// exactly, including any trailing newline.
        /// </summary>
        public bool checkHYPFileAndInputDataFileConsistency() {

            bool res = isHypFileLoadable();

            if (res)
            {
                string reactorFromHypFile = System.IO.File.ReadAllText(Path.Combine(_WorkingDir, "checkResults.txt"));
                string reactorFromDataSetFile = GetReactorFromInputFile();

                if (reactorFromHypFile.Equals(reactorFromDataSetFile))
                {
                    res = true;
                }
                else
                {
                    res = false;
                }
            }

            return res;
        }

        private string GetReactorFromInputFile()
        {
            var dataSet = deserializeDataSet(_DatasetFile);

            return dataSet.Reactor;

        }

        private ROMDataSet deserializeDataSet(string filepath)
        {
            // A null or empty path yields null, so GetReactorFromInputFile would then throw on
            // dereference.
            if ((filepath == null) || (filepath == "")) return null;

            XmlSerializer f = new XmlSerializer(typeof(ROMDataSet));
            using (FileStream fs = new FileStream(filepath, FileMode.Open))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are refused and external resolution is off, so the data file cannot pull in
                // outside entities.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                ROMDataSet resultDataset = (ROMDataSet)f.Deserialize(XmlReader.Create(fs, settings));

                return resultDataset;
            }

        }

        /// <summary>
        /// This can change WorkingDir as a side effect, and later calls to Run will use the temp
        /// folder.
        /// </summary>
        public bool isHypFileLoadable() {

            string eventName = CreateEventName();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (string.IsNullOrEmpty(_hypfile))
            {
                return false;
            }
            // In case of CHECK mode, an empty _WorkingDr is causing Artemis Regressor issue
            // When _WorkingDir is empty, we set its default value  to TEMP, as mentioned below in the code 
            if (string.IsNullOrEmpty(_WorkingDir))
            {
                _WorkingDir = Path.GetTempPath();
                // The trailing separator is trimmed because a path ending in a backslash would
                // escape the closing quote on the command line.
                _WorkingDir = _WorkingDir.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            }
            //Build the command line
            sb.Append(" -h ");
            sb.Append("\"" + _hypfile + "\"");

            sb.Append(" -m ");
            sb.Append(RegressionModeUtility.ModeToString(RegressionMode.ROMPredict));

            sb.Append(" -e "); //named event
            sb.Append(eventName);

            sb.Append(" -c ");
            sb.Append("1"); //for HYP check MODE

            sb.Append(" -w "); //working directory
            sb.Append("\"" + _WorkingDir + "\"");

            // A checkResults.txt from an earlier run is removed, so only this run's file counts.
            string checkResultsFile = Path.Combine(_WorkingDir, "checkResults.txt");
            if (File.Exists(checkResultsFile))
            {
                File.Delete(checkResultsFile);
            }
            if (Run(sb.ToString(), eventName) == 0 && File.Exists(checkResultsFile))
            {
                return true;
            }
            else
            {
                return false;
            }

           
        }

        /// <summary>
        /// Run the Artemis regression
        /// This should only be invoked synchronously, either from here or the program that also uses this
        /// dll.
        /// </summary>
        public int Run()
        {
            string eventName = CreateEventName();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //Build the command line
            sb.Append(" -d ");
            sb.Append("\"" + _DatasetFile + "\"");

            sb.Append(" -e "); //named event
            sb.Append(eventName);

            sb.Append(" -l "); //log file
            sb.Append("\"" + _LogFile + "\"");

            sb.Append(" -m "); //mode
            sb.Append(RegressionModeUtility.ModeToString(_Mode));

            sb.Append(" -r "); //results file
            sb.Append("\"" + _ResultsFile + "\"");

            // Optional files are added only when they are non-null; an empty string still adds the
            // option with empty quotes.
            if (_RTMFile != null)
            {
                sb.Append(" -s "); //RTM file
                sb.Append("\"" + _RTMFile + "\"");
            }

            if (_TuningFactorsFile != null)
            {
                sb.Append(" -t "); //tuning results file
                sb.Append("\"" + _TuningFactorsFile + "\"");
            }

            if (_hypfile != null)
            {
                sb.Append(" -h "); //hyp file
                sb.Append("\"" + _hypfile + "\"");
            }

            sb.Append(" -w "); //working directory
            sb.Append("\"" + _WorkingDir + "\"");

            sb.Append(" -x ");
            sb.Append("\"" + _Reactor + "\"");

           return Run(sb.ToString(),eventName);
        }
        /// <summary>
        /// This waits until the regressor sets the named event, then kills the process. It returns 0,
        /// or 1 when the regressor exits without setting the event.
        /// </summary>
        public int Run(string cmd, string eventName) {

            int ret = 0;
            bool bCreated;
            Process p;

            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
            security.AddAccessRule(rule);

            EventWaitHandle waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out bCreated, security);
            try
            {
                ProcessStartInfo pInfo = new ProcessStartInfo();
                pInfo.FileName = GetExeDir() + "\\artemisregressor.exe";
                pInfo.UseShellExecute = true;
                pInfo.RedirectStandardOutput = false;
                pInfo.CreateNoWindow = true;
                pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pInfo.Arguments = cmd;

                using (p = Process.Start(pInfo))
                {
                    // The wait ends when the event is set, or when the regressor exits without
                    // setting it.
                    while (!waitEvent.WaitOne(1000))
                    {
                        if (p.HasExited && !waitEvent.WaitOne(0))
                        {
                            ret = 1;
                            break;
                        }
                    }
                    try
                    {
                        p.Kill();
                    }
                    catch { }
                }
            }
            finally
            {
                waitEvent.Close();
            }

            return ret;
        }

    }
}
