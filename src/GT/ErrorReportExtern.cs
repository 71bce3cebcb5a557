/*
 * Turns a managed error chain into a native exception record, and writes such a record out as an
 * XML error report. ToNativeException copies each error's fields and puts its three strings in
 * HGlobal memory as UTF-16. Each previous error goes into its own HGlobal block. SaveErrorReport
 * copies the record back into managed errors, writes the ErrorReportConfig settings and one node
 * per error, and then frees the native blocks.
 */
using System;
using System.Runtime.InteropServices;

namespace GT
{
    /// <summary>
    /// The report is written from the native exception record, as the native half throws it.
    /// </summary>
    public static unsafe class ErrorReportExtern
    {
        /// <summary>
        /// Copies the error into a native record; the previous errors are chained in native memory
        /// and freed by SaveErrorReport.
        /// </summary>
        public static GtException ToNativeException(ManagedException in_exception)
        {
            GtException native = new GtException();
            native.ErrClass = in_exception.GetErrClass();
            native.ErrCode = in_exception.GetErrCode();
            native.Line = in_exception.GetSrcLine();
            native.Message = (char*)Marshal.StringToHGlobalUni(in_exception.GetMsg());
            native.SrcRef = (char*)Marshal.StringToHGlobalUni(in_exception.GetSrcRef());
            native.ExtraParam = (char*)Marshal.StringToHGlobalUni(in_exception.GetExtraParam());
            if (in_exception.GetPrevEx() != null)
            {
                // The recursion makes one block per earlier error, so a chain of three errors
                // makes two Prev blocks besides the record returned by value.
                native.Prev = (GtException*)Marshal.AllocHGlobal(sizeof(GtException));
                *native.Prev = ToNativeException(in_exception.GetPrevEx());
            }
            return native;
        }

        /// <summary>
        /// Writes the error, each error before it and the ErrorReportConfig settings to an XML
        /// file, then frees the native copy.
        /// </summary>
        public static void SaveErrorReport(GtException in_exception, string description, string in_ReportName)
        {
            try
            {
                System.Xml.XmlDataDocument doc = new System.Xml.XmlDataDocument();
                System.Xml.XmlElement root = doc.CreateElement("ErrorReport");
                doc.AppendChild(root);

                ErrorReportConfig config = ErrorReportConfig.Instance;
                System.Xml.XmlElement configNode = doc.CreateElement("Config");
                configNode.SetAttribute("ErrorSourceApp", config.ErrorSourceApp.ToString());
                configNode.SetAttribute("TargetSystemInfo", config.TargetSystemInfo);
                configNode.SetAttribute("ApplicationPath", config.ApplicationPath);
                configNode.SetAttribute("WorkingDir", config.WorkingDir);
                configNode.SetAttribute("CmdLineArgs", config.CmdLineArgs);
                configNode.SetAttribute("RemoteCaptureFile", config.RemoteCaptureFile.ToString());
                configNode.SetAttribute("CaptureFileName", config.CaptureFileName);
                configNode.SetAttribute("CaptureFileHeader", config.CaptureFileHeader);
                root.AppendChild(configNode);

                // The managed copy owns its strings, so the nodes are built from it and the native
                // memory can be freed afterwards. Errors come out outermost first: the first Error
                // node is the error that was passed in.
                for (ManagedException error = new ManagedException(&in_exception); error != null; error = error.GetPrevEx())
                {
                    root.AppendChild(Module1.CreateErrorNode(doc, error));
                }
                Module1.WriteErrorReport(doc, description, in_ReportName);
            }
            finally
            {
                // This runs even when building or writing the report throws, so a record handed to
                // SaveErrorReport is freed there and must not be passed again.
                Free(&in_exception);
            }
        }

        static void Free(GtException* native)
        {
            Marshal.FreeHGlobal((IntPtr)native->Message);
            Marshal.FreeHGlobal((IntPtr)native->SrcRef);
            Marshal.FreeHGlobal((IntPtr)native->ExtraParam);
            if (native->Prev != null)
            {
                // The earlier errors are freed before their block, because their pointers are read
                // from inside it. The outermost record is the by-value parameter and has no block
                // of its own.
                Free(native->Prev);
                Marshal.FreeHGlobal((IntPtr)native->Prev);
            }
        }
    }
}
