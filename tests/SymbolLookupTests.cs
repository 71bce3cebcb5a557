/*
 * Round-trips a SymbolLookup through unmanaged memory to check its marshalled size of 1548 bytes.
 * It also checks that a 300-character name comes back cut to 255 characters, while the shorter
 * fields survive intact.
 */
using System;
using System.Runtime.InteropServices;
using SymbolRez;
using Xunit;

public class SymbolLookupTests
{
    [Fact]
    public void The_native_record_has_its_size_and_cuts_long_strings()
    {
        Assert.Equal(1548, Marshal.SizeOf(typeof(SymbolLookup)));
        IntPtr native = Marshal.AllocHGlobal(1548);
        Marshal.StructureToPtr(new SymbolLookup(new string('n', 300), "void f()", "f.cpp", 17), native, false);
        SymbolLookup back = (SymbolLookup)Marshal.PtrToStructure(native, typeof(SymbolLookup));
        Marshal.FreeHGlobal(native);

        Assert.Equal(new string('n', 255), back.Name);
        Assert.Equal("void f()", back.Signature);
        Assert.Equal(17, back.LineNum);
    }
}
