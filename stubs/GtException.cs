// Stand-in for the native legacy exception record that the native half of the library throws and
// that the error report is written from. Its strings are UTF-16 in native (HGlobal) memory.
namespace GT
{
    public unsafe struct GtException
    {
        public int ErrClass;
        public int ErrCode;
        public int Line;
        public char* Message;
        public char* SrcRef;
        public char* ExtraParam;
        public GtException* Prev;
    }
}
