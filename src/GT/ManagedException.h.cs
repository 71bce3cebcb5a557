/*
 * Declares the ids of the user-facing message texts, and a constructor that rebuilds a managed
 * error chain from a native exception record. The constructor reads the record's class, code, line
 * and three UTF-16 strings. For a non-null Prev it first calls itself on that record, so the whole
 * chain is copied into managed objects before the native memory can be freed.
 */
using System;
using System.Runtime.InteropServices;

namespace GT
{
    public partial class ManagedException
    {
        // Message ids of the texts that GetUserUnderstandableMessage shows (Utility.GetString).
        public const Int32 GPA2MSG_SERVER_INSTALL_ERROR = 1;
        /// <summary>
        /// Each id is a key of Utility's message table, so an id added here needs a text there, or
        /// GetString throws on it.
        /// </summary>
        public const Int32 GPA2MSG_SERVER_APACHE_ERROR = 2;
        public const Int32 GPA2MSG_SERVER_CONNECTION_ERROR = 3;
        public const Int32 GPA2MSG_SERVER_PERMISSION_ERROR = 4;
        public const Int32 GPA2MSG_SERVER_TARGET_PATH_ERROR = 5;
        public const Int32 GPA2MSG_SERVER_REXEC_OPEN_ERROR = 6;
        public const Int32 GPA2MSG_SERVER_NIC_ERROR = 7;
        public const Int32 GPA2MSG_SERVER_PROCESS_DIED_ERROR = 8;
        public const Int32 GPA2MSG_SERVER_PIPES_ERROR = 9;
        public const Int32 GPA2MSG_SERVER_PIPES_CONFIG_ERROR = 10;
        public const Int32 GPA2MSG_SERVER_PIPES_ACCEPT_ERROR = 11;
        public const Int32 GPA2MSG_SERVER_VISIBLE_ENTRIES_ERROR = 12;
        public const Int32 GPA2MSG_SERVER_SIMPLE_ERROR = 13;
        public const Int32 GPA2MSG_SERVER_INTERNAL_ERROR = 14;
        public const Int32 GPA2MSG_SERVER_NOT_FOUND_ERROR = 15;
        public const Int32 GPA2MSG_IDIRECT3D9_NOT_FOUND_ERROR = 16;
        public const Int32 GPA2MSG_INVALID_PROCESS_ACCESS = 17;
        public const Int32 GPA2MSG_INVALID_HMP_PATH_ERROR = 18;
        public const Int32 GPA2MSG_FILE_TRANSFER_FAILED = 19;
        public const Int32 GPA2MSG_FILE_TRANSFER_ADVICE = 20;
        public const Int32 GPA2MSG_FILE_GET_FAILED = 21;
        public const Int32 GPA2MSG_SERVER_LOST_CONNECTION = 22;
        public const Int32 GPA2MSG_STD_INFO = 23;
        /// <summary>
        /// The tests expect this text for codes that have no message of their own, such as
        /// GT_TIMEOUT or 9999.
        /// </summary>
        public const Int32 GPA2MSG_SERVER_UNKNOWN_ERROR = 24;

        /// <summary>
        /// Copies a native exception and, one by one, the native exceptions before it.
        /// </summary>
        public unsafe ManagedException(GtException* in_pCppException)
            : this(in_pCppException->ErrClass, in_pCppException->ErrCode,
                   Marshal.PtrToStringUni((IntPtr)in_pCppException->Message),
                   Marshal.PtrToStringUni((IntPtr)in_pCppException->SrcRef), in_pCppException->Line,
                   in_pCppException->Prev == null ? null : new ManagedException(in_pCppException->Prev),
                   Marshal.PtrToStringUni((IntPtr)in_pCppException->ExtraParam))
        {
        }
    }
}
