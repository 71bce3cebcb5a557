/*
 * Holds process-wide settings that describe which application and target an error report comes
 * from: the launched application's path, working directory, command-line arguments and capture
 * file details. One shared instance is created when the type is first used. It is read and written
 * through plain properties, with no locking or validation.
 */
using System;

namespace GT{
    public class ErrorReportConfig : IDisposable{
        /// <summary>
        /// Created once at type initialization; the private constructor keeps it the only instance.
        /// </summary>
        static readonly ErrorReportConfig m_errorConfig = new ErrorReportConfig();
        public enum ERROR_SOURCE_APP : int { NONE, SYSTEM_ANALYZER, FRAME_ANALYZER, CAPTURE_TOOL, GPA_MONITOR };
        ERROR_SOURCE_APP m_app;
        string m_targetInfo;
        string m_applicationPath;
        string m_workingDir;
        string m_cmdLineArgs;
        bool m_remoteCaptureFile;
        string m_captureFileName;
        string m_captureFileHeader;

        public static ErrorReportConfig Instance
        {
            get { return m_errorConfig; }
        }

        public ERROR_SOURCE_APP ErrorSourceApp
        { 
            get { return m_app; }
            set { m_app = value; }
        }

        public String TargetSystemInfo
        {
            get { return m_targetInfo; }
            set { m_targetInfo = value; }
        }

        public String ApplicationPath
        {
            get { return m_applicationPath; }
            set { m_applicationPath = value; }
        }

        public String WorkingDir
        {
            get { return m_workingDir; }
            set { m_workingDir = value; }
        }

        public String CmdLineArgs
        {
            get { return m_cmdLineArgs; }
            set { m_cmdLineArgs = value; }
        }

        public Boolean RemoteCaptureFile
        {
            get { return m_remoteCaptureFile; }
            set { m_remoteCaptureFile = value; }
        }

        public String CaptureFileName
        {
            get { return m_captureFileName; }
            set { m_captureFileName = value; }
        }

        public String CaptureFileHeader
        {
            get { return m_captureFileHeader; }
            set { m_captureFileHeader = value; }
        }

        /// <summary>
        /// Only the source app gets an explicit start value, NONE. The string fields start as null
        /// and RemoteCaptureFile starts as false.
        /// </summary>
        private ErrorReportConfig(){ m_app = ERROR_SOURCE_APP.NONE; }
        /// <summary>
        /// Disposing releases nothing and leaves every setting on the shared instance in place.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
        {
            if (managed == false)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }

}
