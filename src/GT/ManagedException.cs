/*
 * Carries error details as one exception type: an error class, a numeric return code, a message, a
 * source file and line, an optional extra parameter or parameter list, and a chain of previous
 * errors. Constructors fill these in one of four ways: from direct values, from integers cast to
 * the enums, from the caller's stack frame, or by copying any System.Exception and turning its
 * inner exceptions into a chain. Message returns the stored text. GetUserUnderstandableMessage
 * maps the return code to a formatted text resource through Utility.FormatString and fills in the
 * extra parameters where the text needs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GT;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace GT
{
    //We are not deriving this exception from System.ApplicationException or System.SystemException because the catch block that
    //catches any unknown managed exceptions, prints out a message that it is an Unknown Managed Exception, which is not the case
    //since this ManagedException will be our custom managed exception which is created from all the legacy C++ exceptions.
    public partial class ManagedException : System.Exception, IDisposable
    {
        //members
        private MANAGED_ERROR_CLASS m_errClass;
        /// <summary>
        /// Selects the user-facing text in GetUserUnderstandableMessage; codes without a mapping
        /// produce the unknown-error text.
        /// </summary>
        private MANAGED_RETURN m_errCode;
        private string m_errMessage;
        private string m_errSourceRef;
        private string m_errStack;
        /// <summary>
        /// Single argument inserted into several user-facing texts; null when the constructor used
        /// doesn't take one.
        /// </summary>
        private string m_errExtraParam;
        /// <summary>
        /// Holds 0 when the error comes from a plain System.Exception or when the stack frame has
        /// no line information.
        /// </summary>
        private int m_LineNumber;
        /// <summary>
        /// Next-older error in the chain; null ends the chain.
        /// </summary>
        private ManagedException m_PrevError;
        /// <summary>
        /// Filled only by the List&lt;string&gt; constructor; GT_FILE_GET_FAILED reads its first
        /// two entries.
        /// </summary>
        private List<string> m_errExtraParams;

        //constructors
		public unsafe ManagedException(MANAGED_ERROR_CLASS in_ErrClass,MANAGED_RETURN in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine,GtException* in_pCppException)
        {
            m_errClass=in_ErrClass; m_errCode=in_ErrCode; m_errMessage=in_ErrMsg; m_errSourceRef=in_SrcRef; m_LineNumber=in_SrcLine;m_errStack="";
            // The native exception pointer becomes the previous error, so the chain continues into
            // the native error.
            m_PrevError = new ManagedException(in_pCppException);
        }
        public ManagedException(Int32 in_ErrClass,Int32 in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine,ManagedException in_PrevEx, string in_ErrExtraParam) 
        { 
            // The casts don't validate. An integer with no named member still round-trips: 42 is
            // stored, and GetErrCode returns 42.
            m_errClass = (MANAGED_ERROR_CLASS)in_ErrClass ; 
            m_errCode= (MANAGED_RETURN)in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=in_SrcRef; 
            m_LineNumber=in_SrcLine; 
            m_PrevError=in_PrevEx; 
            m_errStack="";
            m_errExtraParam = in_ErrExtraParam;
        }

        public ManagedException(Int32 in_ErrClass,Int32 in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine,ManagedException in_PrevEx) 
        { 
            m_errClass = (MANAGED_ERROR_CLASS)in_ErrClass ; 
            m_errCode= (MANAGED_RETURN)in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=in_SrcRef; 
            m_LineNumber=in_SrcLine; 
            m_PrevError=in_PrevEx; 
            m_errStack="";
        }

        public ManagedException(MANAGED_ERROR_CLASS in_ErrClass, MANAGED_RETURN in_ErrCode, String in_ErrMsg, string in_ErrExtraParam, System.Exception in_PrevEx)
        {
            // Frame 0 is this constructor and frame 1 is its caller, so the recorded file and line
            // are where the exception was created. Without symbol files, GetFileName returns null
            // and GetFileLineNumber returns 0.
            StackFrame[] s = new StackTrace(true).GetFrames();
            m_errClass = in_ErrClass;
            m_errCode = in_ErrCode;
            m_errMessage = in_ErrMsg;
            m_errExtraParam = in_ErrExtraParam;
            // Any System.Exception is wrapped through the converting constructor, so a cause that
            // isn't a ManagedException still joins the chain.
            m_PrevError = new ManagedException(in_PrevEx);
            m_errSourceRef = s[1].GetFileName();
            m_LineNumber = s[1].GetFileLineNumber();
        }

        //Convenience Constructor
        public ManagedException(MANAGED_ERROR_CLASS in_ErrClass, MANAGED_RETURN in_ErrCode, String in_ErrMsg, string in_SrcRef, int in_SrcLine, ManagedException in_PrevEx)
        {
            m_errClass = in_ErrClass;
            m_errCode = in_ErrCode;
            m_errMessage = in_ErrMsg;
            m_errSourceRef = in_SrcRef;
            m_LineNumber = in_SrcLine;
            m_PrevError = in_PrevEx;
            m_errStack = "";
        }

         //This is a convenience Constructor
        public ManagedException(MANAGED_ERROR_CLASS in_ErrClass,MANAGED_RETURN in_ErrCode,String in_ErrMsg, List<string> in_ErrExtraParam)
        {
            // Same caller lookup as above. The caller-located constructors don't set m_errStack,
            // so GetManagedStack returns null for them rather than an empty string.
            StackFrame[] s = new StackTrace(true).GetFrames();
            m_errClass=in_ErrClass; 
            m_errCode=in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            // The list is stored by reference, so later changes made by the caller show up here.
            m_errExtraParams=in_ErrExtraParam; 
            m_errSourceRef=s[1].GetFileName(); 
            m_LineNumber=s[1].GetFileLineNumber();   
        }

        //This is a convenience Constructor
        public ManagedException(MANAGED_ERROR_CLASS in_ErrClass,MANAGED_RETURN in_ErrCode,String in_ErrMsg,  string in_ErrExtraParam)
        {
            StackFrame[] s = new StackTrace(true).GetFrames();
            m_errClass=in_ErrClass; 
            m_errCode=in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errExtraParam=in_ErrExtraParam; 
            m_errSourceRef=s[1].GetFileName(); 
            m_LineNumber=s[1].GetFileLineNumber();   
        }

        //This is a convienience Constructor
        public ManagedException(MANAGED_ERROR_CLASS errClass, MANAGED_RETURN errCode, String in_ErrMsg)
        {
            StackFrame[] s = new StackTrace(true).GetFrames();
            m_errClass=errClass; 
            m_errCode=errCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=s[1].GetFileName(); 
            m_LineNumber=s[1].GetFileLineNumber();   
        }

        public ManagedException(Int32 in_ErrClass,Int32 in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine, string in_ErrExtraParam) 
        { 
            m_errClass = (MANAGED_ERROR_CLASS)in_ErrClass ; 
            m_errCode= (MANAGED_RETURN)in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=in_SrcRef; 
            m_LineNumber=in_SrcLine; 
            m_errStack="";
            m_errExtraParam = in_ErrExtraParam;
        }

        public ManagedException(Int32 in_ErrClass,Int32 in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine) 
        { 
            m_errClass = (MANAGED_ERROR_CLASS)in_ErrClass ; 
            m_errCode= (MANAGED_RETURN)in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=in_SrcRef; 
            m_LineNumber=in_SrcLine; 
            m_errStack="";
        }
        public ManagedException(MANAGED_ERROR_CLASS in_ErrClass,MANAGED_RETURN in_ErrCode,String in_ErrMsg,string in_SrcRef,int in_SrcLine) 
        { 
            m_errClass=in_ErrClass; 
            m_errCode=in_ErrCode; 
            m_errMessage=in_ErrMsg; 
            m_errSourceRef=in_SrcRef; 
            m_LineNumber=in_SrcLine; 
            m_errStack="";
        }


        public ManagedException(System.Exception in_pSystemException)
        {
            ManagedException pTempManEx = in_pSystemException as ManagedException;

            // A ManagedException is copied field by field. The copy shares the same previous-error
            // object and parameter list rather than duplicating them.
            if (null != pTempManEx)
            {
                m_errClass = pTempManEx.m_errClass;
                m_errCode = pTempManEx.m_errCode;
                m_errMessage = pTempManEx.m_errMessage;
                m_errSourceRef = pTempManEx.m_errSourceRef;
                m_errStack = pTempManEx.m_errStack;
                m_LineNumber = pTempManEx.m_LineNumber;
                m_PrevError = pTempManEx.m_PrevError;
                m_errExtraParam = pTempManEx.m_errExtraParam;
                m_errExtraParams = pTempManEx.m_errExtraParams;
            }
            else
            {
                // Any other exception gets CLASS_UNDEFINED and UNKNOWN and keeps its own message,
                // Source and stack text. Its line is unknown and set to 0.
                m_errClass = MANAGED_ERROR_CLASS.CLASS_UNDEFINED;
                m_errCode = MANAGED_RETURN.UNKNOWN;
                m_errMessage = in_pSystemException.Message;
                m_errSourceRef = in_pSystemException.Source;
                m_errStack = in_pSystemException.StackTrace;
                m_LineNumber = 0;
                if (null != in_pSystemException.InnerException)
                {
                    // Recursion turns the whole InnerException chain into ManagedException links.
                    // For example, an IOException wrapping an ArgumentException gives two links,
                    // and the second has no previous error.
                    m_PrevError = new ManagedException(in_pSystemException.InnerException);
                }
            }
        }


        /// <summary>
        /// The default is no error (GT_NO_ERROR) with empty strings, so the accessors return ""
        /// rather than null, except for the extra parameter, which stays null.
        /// </summary>
        public ManagedException()
        {
            m_errClass = MANAGED_ERROR_CLASS.CLASS_UNDEFINED;
            m_errCode = MANAGED_RETURN.GT_NO_ERROR;
            m_errMessage = "";
            m_errSourceRef = "";
            m_errStack = "";
            m_LineNumber = 0;
        }

        private void ReleaseManaged()
        {
        }

        //Methods
        public override string Message
        {
            get { return GetMsg(); } //We pick up the Message of the ManagedException base class and return the message of this derived class
        }

        public string GetUserUnderstandableMessage()
        {
            // Codes that break out of the switch reach the final return and get the same
            // unknown-error text as the default case.
            switch (m_errCode)
            {
                case MANAGED_RETURN.GT_BAD_REMOTE_DIR: return Utility.FormatString(GPA2MSG_SERVER_INSTALL_ERROR);
                case MANAGED_RETURN.GT_CONNECTION_REFUSED: return Utility.FormatString(GPA2MSG_SERVER_INSTALL_ERROR);
                case MANAGED_RETURN.GT_NO_APACHE: return Utility.FormatString(GPA2MSG_SERVER_APACHE_ERROR);
                case MANAGED_RETURN.GT_ENDPOINT_MAPPER_ERROR: return Utility.FormatString(GPA2MSG_SERVER_CONNECTION_ERROR);
                case MANAGED_RETURN.GT_REMOTE_ERROR: return Utility.FormatString(GPA2MSG_SERVER_CONNECTION_ERROR);
                case MANAGED_RETURN.GT_CONNECTION_CLOSED: return Utility.FormatString(GPA2MSG_SERVER_CONNECTION_ERROR);
                case MANAGED_RETURN.GT_GETADDRINFO_ERROR: return Utility.FormatString(GPA2MSG_SERVER_CONNECTION_ERROR);
                // These texts take the extra parameter as their format argument; if it is null,
                // String.Format inserts an empty string.
                case MANAGED_RETURN.GT_NO_PERMISSION: return Utility.FormatString(GPA2MSG_SERVER_PERMISSION_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_FOPEN_ERROR: return Utility.FormatString(GPA2MSG_SERVER_TARGET_PATH_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_REXEC_OPEN_ERROR: return Utility.FormatString(GPA2MSG_SERVER_REXEC_OPEN_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_CANT_BIND_TO_ADAPTER: return Utility.FormatString(GPA2MSG_SERVER_NIC_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_PROCESS_DEATH: return Utility.FormatString(GPA2MSG_SERVER_PROCESS_DIED_ERROR);
                case MANAGED_RETURN.GT_INTERCEPTOR_ERROR: break;
                case MANAGED_RETURN.GT_API_NOT_FOUND: break;
                case MANAGED_RETURN.GT_INTERCEPTOR_FAILED: break;
                case MANAGED_RETURN.GT_NO_PIPES: return Utility.FormatString(GPA2MSG_SERVER_PIPES_ERROR);
                case MANAGED_RETURN.GT_CANT_CONFIG_PIPE: return Utility.FormatString(GPA2MSG_SERVER_PIPES_CONFIG_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_CANT_ACCEPT_PIPE: return Utility.FormatString(GPA2MSG_SERVER_PIPES_ACCEPT_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_BAD_VISIBLE_ENTRY: return Utility.FormatString(GPA2MSG_SERVER_VISIBLE_ENTRIES_ERROR);
                case MANAGED_RETURN.GT_PROFILER_DEVICE_COUNT: break;
                case MANAGED_RETURN.GT_PROFILER_COUNTER_CONFIG: break;
                case MANAGED_RETURN.GT_PROFILER_REFRESH_FAILED: break;
                case MANAGED_RETURN.GT_PROFILER_CREATE_DEVICE_FAILED: break;
                case MANAGED_RETURN.GT_PROFILER_CREATE_ENTRY_FAILED: break;
                case MANAGED_RETURN.GT_PROFILER_NO_ENTRY: break;
                case MANAGED_RETURN.GT_PROFILER_CANT_INSTRUM: break;
                case MANAGED_RETURN.GT_PROFILER_METHOD: break;
                case MANAGED_RETURN.GT_PROFILER_NO_DEVICE: break;
                case MANAGED_RETURN.GT_PROFILER_EXCEED_DEVBUF: break;
                case MANAGED_RETURN.GT_SIMPLE_ERROR: return Utility.FormatString(GPA2MSG_SERVER_SIMPLE_ERROR);
                case MANAGED_RETURN.GT_INTERNAL_ERROR: return Utility.FormatString(GPA2MSG_SERVER_INTERNAL_ERROR);
                case MANAGED_RETURN.GT_NOT_FOUND: return Utility.FormatString(GPA2MSG_SERVER_NOT_FOUND_ERROR, m_errExtraParam);
                case MANAGED_RETURN.GT_UNKNOWN_CMD: break;
                case MANAGED_RETURN.GT_TIMEOUT: break;
                case MANAGED_RETURN.GT_MEMBER_EXISTS: break;
                case MANAGED_RETURN.GT_TOO_MANY_MEMBERS: break;
                case MANAGED_RETURN.GT_RPC_VERSION_MISMATCH: break;
                case MANAGED_RETURN.GT_PERFORMANCE_DATA_NOT_COLLECTED: break;
                case MANAGED_RETURN.GT_FS_NOT_FOUND: break;
                case MANAGED_RETURN.GT_HELP_FILE_NOT_FOUND: break;
                case MANAGED_RETURN.GT_INJECT_FAILED: break;
                case MANAGED_RETURN.GT_VIDEO_HOOK_FAILED: break;
                case MANAGED_RETURN.GT_UNKNOWN_VIDEO_HOOK_FAILURE: break;
                case MANAGED_RETURN.GT_BUFFERING_IN_PROGRESS: break;
                case MANAGED_RETURN.GT_IDIRECT3D9_NOT_FOUND: return Utility.FormatString(GPA2MSG_IDIRECT3D9_NOT_FOUND_ERROR);
                case MANAGED_RETURN.GT_INVALID_PROCESS_ACCESS: return Utility.FormatString(GPA2MSG_INVALID_PROCESS_ACCESS);
                case MANAGED_RETURN.GT_INVALID_MOUNTPOINT: return Utility.FormatString(GPA2MSG_INVALID_HMP_PATH_ERROR, m_errExtraParam);  //Show the error message to user about the invalid hmp path.
                // Two texts are formatted separately and joined, so the advice follows the failure
                // text.
                case MANAGED_RETURN.GT_FILE_TRANSFER_FAILED: return Utility.FormatString(GPA2MSG_FILE_TRANSFER_FAILED) + Utility.FormatString(GPA2MSG_FILE_TRANSFER_ADVICE); // show connection advice when transfer failed
                // Needs m_errExtraParams with at least two entries, as set by the List<string>
                // constructor. With fewer entries or no list, this case throws instead of
                // returning a message.
                case MANAGED_RETURN.GT_FILE_GET_FAILED: return Utility.FormatString(GPA2MSG_FILE_GET_FAILED, new object[] { m_errExtraParams[0], m_errExtraParams[1] });
                case MANAGED_RETURN.GT_CONNECTION_TERMINATED: return Utility.FormatString(GPA2MSG_SERVER_LOST_CONNECTION);
                // Here the stored message itself is inserted into the text.
                case MANAGED_RETURN.GT_STD_INFO: return Utility.FormatString(GPA2MSG_STD_INFO, m_errMessage);
                default: return Utility.FormatString(GPA2MSG_SERVER_UNKNOWN_ERROR);
            }
            return Utility.FormatString(GPA2MSG_SERVER_UNKNOWN_ERROR);
        }

        //This method returns the message.
        public string GetMsg() { return m_errMessage; }
        //This method returns the extra parameter if any. If there is no extra parameter, it returns NULL
        public string GetExtraParam() { return m_errExtraParam; }
        public MANAGED_ERROR_CLASS GetErrClassType() { return m_errClass; }
        public MANAGED_RETURN GetErrCodeType() { return m_errCode; }
        /// <summary>
        /// Integer forms of the class and code, for callers that use the Int32 constructors. They
        /// return whatever value was cast in.
        /// </summary>
        public Int32 GetErrClass() { return (int)m_errClass; }
        public Int32 GetErrCode() { return (int)m_errCode; }
        public string GetSrcRef() { return m_errSourceRef; }
        public int GetSrcLine() { return m_LineNumber; }
        public string GetManagedStack() { return m_errStack; }
        public ManagedException GetPrevEx() { return m_PrevError; }

        /// <summary>
        /// Dispose(true) runs ReleaseManaged, which has an empty body, so disposing frees nothing;
        /// Dispose(false) only suppresses finalization.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool managed)
        {
            if (managed)
            {
                ReleaseManaged();
            }
            else 
        {
                System.GC.SuppressFinalize(this);
          }
        }         

		public void Dispose() {
            Dispose(true); 
            GC.SuppressFinalize(this); }
    }
}
