/*
 * Saves an error report for a ManagedException. It converts the exception to native form and
 * passes it to the native SaveErrorReport with the report name, using null as the middle argument.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace GT
{
    public class ErrorReportSave : IDisposable
    {
        public ErrorReportSave()
        {
        }

        public void SaveErrorFile(ManagedException in_exception, string in_ReportName)
        {
            ErrorReportExtern.SaveErrorReport(ErrorReportExtern.ToNativeException(in_exception), null, in_ReportName);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool managed)
        {
            if (managed == false)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }

}
