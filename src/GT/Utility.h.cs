/*
 * Holds the user-facing message texts, keyed by the ManagedException message ids, and hands out a
 * text by its id. The texts are returned raw, with their {0} and {1} placeholders, for the caller
 * to fill in. The FILE_TRANSFER_FAILED text ends in a space because FILE_TRANSFER_ADVICE follows
 * it directly in the user message, which makes two sentences. The STD_INFO text is a bare
 * placeholder.
 */
using System;
using System.Collections.Generic;

namespace GT
{
    public partial class Utility
    {
        // The message texts, by the ManagedException.GPA2MSG_* ids. Each text holds exactly the
        // placeholders that its case in GetUserUnderstandableMessage passes.
        static readonly Dictionary<Int32, String> m_messages = new Dictionary<Int32, String>
        {
            { ManagedException.GPA2MSG_SERVER_INSTALL_ERROR, "The target server is not installed correctly, or it could not be reached." },
            { ManagedException.GPA2MSG_SERVER_APACHE_ERROR, "The web server that the target server needs is not running." },
            { ManagedException.GPA2MSG_SERVER_CONNECTION_ERROR, "Could not connect to the target server. Check the address and the network." },
            { ManagedException.GPA2MSG_SERVER_PERMISSION_ERROR, "Permission was denied on the target: {0}" },
            { ManagedException.GPA2MSG_SERVER_TARGET_PATH_ERROR, "Could not open the path on the target: {0}" },
            { ManagedException.GPA2MSG_SERVER_REXEC_OPEN_ERROR, "Could not start the program on the target: {0}" },
            { ManagedException.GPA2MSG_SERVER_NIC_ERROR, "Could not bind to the network adapter: {0}" },
            { ManagedException.GPA2MSG_SERVER_PROCESS_DIED_ERROR, "The application on the target has ended unexpectedly." },
            { ManagedException.GPA2MSG_SERVER_PIPES_ERROR, "The target server could not create its pipes." },
            { ManagedException.GPA2MSG_SERVER_PIPES_CONFIG_ERROR, "The target server could not set up a pipe: {0}" },
            { ManagedException.GPA2MSG_SERVER_PIPES_ACCEPT_ERROR, "The target server could not accept a pipe connection: {0}" },
            { ManagedException.GPA2MSG_SERVER_VISIBLE_ENTRIES_ERROR, "The list of visible entries is not valid." },
            { ManagedException.GPA2MSG_SERVER_SIMPLE_ERROR, "The target server reported an error." },
            { ManagedException.GPA2MSG_SERVER_INTERNAL_ERROR, "The target server had an internal error." },
            { ManagedException.GPA2MSG_SERVER_NOT_FOUND_ERROR, "Not found on the target: {0}" },
            { ManagedException.GPA2MSG_IDIRECT3D9_NOT_FOUND_ERROR, "Direct3D 9 was not found on the target." },
            { ManagedException.GPA2MSG_INVALID_PROCESS_ACCESS, "The process on the target could not be accessed." },
            { ManagedException.GPA2MSG_INVALID_HMP_PATH_ERROR, "The mount point path is not valid: {0}" },
            { ManagedException.GPA2MSG_FILE_TRANSFER_FAILED, "The file transfer failed. " },
            { ManagedException.GPA2MSG_FILE_TRANSFER_ADVICE, "Check the connection to the target and try again." },
            { ManagedException.GPA2MSG_FILE_GET_FAILED, "Could not get the file {0} from {1}." },
            { ManagedException.GPA2MSG_SERVER_LOST_CONNECTION, "The connection to the target server was lost." },
            { ManagedException.GPA2MSG_STD_INFO, "{0}" },
            { ManagedException.GPA2MSG_SERVER_UNKNOWN_ERROR, "An unknown error occurred." },
        };

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id that is not in the table,
        /// such as 0 or 25. Nothing is formatted here, so GetString(4) returns the permission text
        /// with {0} still in it.
        /// </summary>
        public static String GetString(Int32 id) { return m_messages[id]; }
    }
}
