/*
 * Wraps three native capture-storage objects in disposable managed classes: a progress handle, a
 * file handle and a storage manager. Each constructor gets a native handle through
 * CaptureFileManagerExtern, and each Dispose gives it back through the matching clean or destroy
 * call. SEHException is swallowed during release, so a native fault there doesn't leave Dispose.
 * The pointer a handle is built from is kept in a field but is not released here; only the handle
 * is. StorageManager is the only class with work beyond disposal: it forwards event handling to
 * its native manager until it is disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace CaptureFileManagerBindings
{
    public class Progress : IDisposable
    {
        unsafe CaptureFilesStorage.IProgress* _progress;
        unsafe ProgressHandle* _pHandle;
        /// <summary>
        /// The native handle is allocated first and then bound to the given IProgress pointer, so
        /// CreateProgressHandle always gets an existing destination to fill.
        /// </summary>
        public unsafe Progress(CaptureFilesStorage.IProgress* progress)
        {
            _progress = progress;
            _pHandle = CaptureFileManagerExtern.NewProgressHandle();
            CaptureFileManagerExtern.CreateProgressHandle(_progress, _pHandle);
        }

        /// <summary>
        /// On .NET Framework this lets the catch blocks below also catch corrupted-state exceptions
        /// raised by the native clean call; without it those would pass by the catch.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
        {
            if (managed)
            {
                try
                {
                    CaptureFileManagerExtern.CleanProgressHandle(_pHandle);
                    // Nulling the handle makes the unmanaged branch, which tests for null, skip
                    // the clean on a later call.
                    _pHandle = null;
                }
                catch(System.Runtime.InteropServices.SEHException)
                {
                }
            }
            else
            {
                try
                {
                    if (_pHandle != null)
                        CaptureFileManagerExtern.CleanProgressHandle(_pHandle);
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
                finally
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }


    public class CaptureFile : IDisposable
    {
        unsafe CaptureFilesStorage.IFile* _file;
        unsafe FileHandle* _pHandle;
        /// <summary>
        /// Uses the same two-step setup as Progress: it allocates an empty native file handle, then
        /// attaches the IFile pointer to it.
        /// </summary>
        public unsafe CaptureFile(CaptureFilesStorage.IFile* file)
        {
            _file = file;
            _pHandle = CaptureFileManagerExtern.NewFileHandle();
            CaptureFileManagerExtern.CreateFileHandle(_file, _pHandle);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
        {
            if (managed)
            {
                try
                {
                    CaptureFileManagerExtern.CleanFileHandle(_pHandle);
                    _pHandle = null;
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
            }
            else
            {
                try
                {
                    if (_pHandle != null)
                        CaptureFileManagerExtern.CleanFileHandle(_pHandle);
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
                finally
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }

    public class StorageManager : IDisposable
    {
        unsafe ManagerHandle* _pHandle;

        public unsafe StorageManager()
        {
            _pHandle = CaptureFileManagerExtern.CreateManager();
        }

        /// <summary>
        /// Reads the handle into a local once, so the null test and the native call use the same
        /// value. After Dispose the handle is null, and this returns false without calling native
        /// code.
        /// </summary>
        public unsafe bool HandleEvents(double timestamp)
        {
            ManagerHandle* pHandle = _pHandle;
            if (pHandle != null)
                return CaptureFileManagerExtern.HandleEvents(pHandle, timestamp);
            return false;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
        {
            if (managed)
            {
                try
                {
                    // DestroyManager releases the native manager made by CreateManager. Once the
                    // field is nulled, HandleEvents returns false.
                    CaptureFileManagerExtern.DestroyManager(_pHandle);
                    _pHandle = null;
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
            }
            else
            {
                try
                {
                    if (_pHandle != null)
                        CaptureFileManagerExtern.DestroyManager(_pHandle);
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
                finally
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }
}
