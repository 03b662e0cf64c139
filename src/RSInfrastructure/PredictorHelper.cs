using System;
using System.Threading;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Helper class to invoke the Predictor program
    /// </summary>
    public class PredictorHelper
    {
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
        /// <summary>
        /// Full path+file name of the input data set file
        /// </summary>
        public string InputDataFilePath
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

        private string _HypFile;
        /// <summary>
        /// The full path+filename of a file containing basepoints.
        /// </summary>
        public string HypFile
        {
            get { return _HypFile; }
            set { _HypFile = value; }
        }

        private string _LogFile;
        public string LogFile
        {
            get { return _LogFile; }
            set { _LogFile = value; }
        }

        /// <summary>
        /// Method to generate a unique name for the named event and return it.
        /// </summary>
        /// <returns></returns>
        private string CreateEventName()
        {
            // The Global prefix puts the event in the machine-wide namespace, and the GUID keeps
            // concurrent runs from sharing one event.
            return "Global\\Artemis-" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Get the directory of the Predictor executable
        /// </summary>
        /// <returns>Full directory</returns>
        private string GetExeDir()
        {
            RSUtility util = new RSUtility();
            return util.GetExeDir();
        }

        /// <summary>
        /// This blocks until the child process signals the event. It returns 0, or 1 when the
        /// predictor exits without signalling.
        /// </summary>
        public int Run()
        {
            int ret = 0;
            bool bCreated;          
            Process p;

            string eventName = CreateEventName();

            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            // Everyone is granted Modify and Synchronize so the child process can open and set the
            // event, whatever account it runs under.
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
            security.AddAccessRule(rule);

            // The event is created before the process starts, so a signal sent early is not lost.
            EventWaitHandle waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out bCreated, security);
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                //Build the command line
                sb.Append(" -d ");
                sb.Append("\"" + _DatasetFile + "\"");

                sb.Append(" -e "); //named event
                sb.Append(eventName);

                sb.Append(" -l "); //log file
                sb.Append("\"" + _LogFile + "\"");

                sb.Append(" -r "); //results file
                sb.Append("\"" + _ResultsFile + "\"");

                // The hypothesis option is added only when a path is given; the other paths are quoted
                // even when null, which passes an empty pair of quotes.
                if (!String.IsNullOrEmpty(_HypFile))
                {
                    sb.Append(" -h "); //hypothesis file, if exists
                    sb.Append("\"" + _HypFile + "\"");
                }

                sb.Append(" -w "); //working directory
                sb.Append("\"" + _WorkingDir + "\"");

                ProcessStartInfo pInfo = new ProcessStartInfo();
                pInfo.FileName = GetExeDir() + "\\ArtemisPredictor.exe";
                pInfo.UseShellExecute = true;
                pInfo.RedirectStandardOutput = false;
                pInfo.CreateNoWindow = true;
                pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pInfo.Arguments = sb.ToString();
              
                using (p = Process.Start(pInfo))
                {
                    // The wait ends when the event is set, or when the predictor exits without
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
                        // The child is killed after it signals, in case it is still running; any failure,
                        // such as the process having already exited, is ignored.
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
