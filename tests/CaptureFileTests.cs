/*
 * Checks that the progress, file and storage manager wrappers can be disposed, twice included, and
 * that the manager handles a timestamp only when it is later than the last one.
 */
using CaptureFileManagerBindings;
using Xunit;

public class CaptureFileTests
{
    [Fact]
    public unsafe void Handles_are_owned_and_the_manager_answers_by_timestamp()
    {
        CaptureFilesStorage.IProgress progress;
        CaptureFilesStorage.IFile file;
        new Progress(&progress).Dispose();
        new CaptureFile(&file).Dispose();

        StorageManager manager = new StorageManager();
        Assert.True(manager.HandleEvents(1.0));
        Assert.True(manager.HandleEvents(2.5));
        // An equal timestamp and an earlier one are both refused, and after Dispose even a later
        // one is refused.
        Assert.False(manager.HandleEvents(2.5));
        Assert.False(manager.HandleEvents(2.0));
        manager.Dispose();
        Assert.False(manager.HandleEvents(3.0));
    }

    [Fact]
    public unsafe void A_second_Dispose_does_nothing()
    {
        CaptureFilesStorage.IProgress progress;
        CaptureFilesStorage.IFile file;
        Progress ownedProgress = new Progress(&progress);
        CaptureFile ownedFile = new CaptureFile(&file);
        StorageManager manager = new StorageManager();

        ownedProgress.Dispose();
        ownedProgress.Dispose();
        ownedFile.Dispose();
        ownedFile.Dispose();
        manager.Dispose();
        manager.Dispose();
    }
}
