// Stand-in for the native capture-file storage and the glue that binds it to the managed wrappers.
// The real storage is native code that is not part of this repository; these handles live in native
// memory like the originals and answer from what they are given.
using System.Runtime.InteropServices;

namespace CaptureFilesStorage
{
    /// <summary>Opaque native progress object.</summary>
    public struct IProgress { }

    /// <summary>Opaque native capture file.</summary>
    public struct IFile { }
}

namespace CaptureFileManagerBindings
{
    public unsafe struct ProgressHandle { public CaptureFilesStorage.IProgress* Progress; }

    public unsafe struct FileHandle { public CaptureFilesStorage.IFile* File; }

    public struct ManagerHandle { public double LastTimestamp; }

    public static unsafe class CaptureFileManagerExtern
    {
        static T* New<T>() where T : unmanaged
        {
            T* handle = (T*)Marshal.AllocHGlobal(sizeof(T));
            *handle = default(T);
            return handle;
        }

        static void Free(void* handle)
        {
            if (handle != null)
                Marshal.FreeHGlobal((System.IntPtr)handle);
        }

        public static ProgressHandle* NewProgressHandle() { return New<ProgressHandle>(); }

        public static void CreateProgressHandle(CaptureFilesStorage.IProgress* progress, ProgressHandle* handle) { handle->Progress = progress; }

        public static void CleanProgressHandle(ProgressHandle* handle) { Free(handle); }

        public static FileHandle* NewFileHandle() { return New<FileHandle>(); }

        public static void CreateFileHandle(CaptureFilesStorage.IFile* file, FileHandle* handle) { handle->File = file; }

        public static void CleanFileHandle(FileHandle* handle) { Free(handle); }

        public static ManagerHandle* CreateManager()
        {
            ManagerHandle* manager = New<ManagerHandle>();
            manager->LastTimestamp = double.NegativeInfinity;
            return manager;
        }

        public static void DestroyManager(ManagerHandle* manager) { Free(manager); }

        /// <summary>
        /// Handles the events up to the timestamp: true when it is later than the last one handled.
        /// </summary>
        public static bool HandleEvents(ManagerHandle* manager, double timestamp)
        {
            if (timestamp <= manager->LastTimestamp)
                return false;
            manager->LastTimestamp = timestamp;
            return true;
        }
    }
}
