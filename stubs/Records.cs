// Stand-ins for the records of other components that the RPC calls carry. No code here reads their
// fields, so they have none.
namespace Playback
{
    public struct EntryInfo { }
    public struct Entry { }
}

namespace CacheManager
{
    public struct CachedFile { }
}

namespace GT
{
    public struct FILE_INFO { }
    public struct ENTRY_TYPE { }
}

public struct GT_METRIC_SUPPORT_EX { }
public struct GT_SYSTEM_INFO { }
public struct GT_DEVICE_CONFIG { }
public struct GT_VERSION_INFO { }
