/*
 * Runs each part of the library once and prints the result: a user message and an XML error report
 * for one error, a storage manager fed timestamps before and after Dispose, wrappers made and
 * disposed, a SymbolLookup round trip through native memory, and the capture file revision.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CaptureFileManagerBindings;
using GT;
using SymbolRez;

static class Program
{
    static unsafe void Main()
    {
        ManagedException error = new ManagedException(MANAGED_ERROR_CLASS.CLASS_UNDEFINED, MANAGED_RETURN.GT_NO_PERMISSION,
            "Could not open the capture folder", "/var/captures", new UnauthorizedAccessException("Access denied"));
        Console.WriteLine("User message: " + error.GetUserUnderstandableMessage());

        // These settings go into the report's Config element, so they are set before the report is
        // saved.
        ErrorReportConfig.Instance.ErrorSourceApp = ErrorReportConfig.ERROR_SOURCE_APP.CAPTURE_TOOL;
        ErrorReportConfig.Instance.ApplicationPath = "/opt/app/viewer";
        ErrorReportConfig.Instance.CaptureFileName = "frame.cap";
        string report = Path.Combine(Path.GetTempPath(), "error-report.xml");
        new ErrorReportSave().SaveErrorFile(error, report);
        Console.WriteLine("Error report:");
        Console.WriteLine(File.ReadAllText(report));

        StorageManager manager = new StorageManager();
        // A timestamp is handled only when it is later than the last one, so 1.0 answers true, 0.5
        // answers false, and the call after Dispose answers false.
        Console.WriteLine("HandleEvents(1.0): " + manager.HandleEvents(1.0));
        Console.WriteLine("HandleEvents(0.5): " + manager.HandleEvents(0.5));
        manager.Dispose();
        Console.WriteLine("HandleEvents(2.0) after Dispose: " + manager.HandleEvents(2.0));
        CaptureFilesStorage.IProgress progress;
        CaptureFilesStorage.IFile file;
        new Progress(&progress).Dispose();
        new CaptureFile(&file).Dispose();
        Console.WriteLine("Progress and CaptureFile made and disposed");

        Console.WriteLine("Marshal.SizeOf(SymbolLookup): " + Marshal.SizeOf(typeof(SymbolLookup)));
        IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SymbolLookup)));
        // Passing false tells StructureToPtr not to free an earlier structure in the block, which
        // memory fresh from AllocHGlobal does not hold.
        Marshal.StructureToPtr(new SymbolLookup(new string('x', 300), "int main()", "main.cpp", 10), native, false);
        SymbolLookup back = (SymbolLookup)Marshal.PtrToStructure(native, typeof(SymbolLookup));
        Marshal.FreeHGlobal(native);
        Console.WriteLine("A 300-character name marshals as " + back.Name.Length + " characters");

        Console.WriteLine("Capture file revision: " + Utility.GetCaptureFileRevision());
    }
}
