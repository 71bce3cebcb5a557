/*
 * Symbol record with sequential, 1-byte-packed Unicode layout, so a name, signature, file and line
 * number can be exchanged with native code in a fixed-size form.
 */
using System.Runtime.InteropServices;

namespace SymbolRez
{
    [StructLayout(LayoutKind.Sequential, Pack=1, CharSet = CharSet.Unicode)]
    public struct SymbolLookup
    {
        /// <summary>
        /// Each ByValTStr field is an inline UTF-16 buffer of SizeConst characters, including the
        /// terminator, so longer strings are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Signature;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Filename;

        public int LineNum;

        public SymbolLookup(string name, string signature, string filename, int lineNum)
        {
            this.Name = name;
            this.Signature = signature;
            this.Filename = filename;
            this.LineNum = lineNum;
        }
    };
}
