/*
 * Supports a remote call layer with typed Invoke overloads, byte-size estimates for strings,
 * arrays and structs, and XML error reports. Each Invoke overload casts its handle pointer and
 * forwards its arguments to InvokeRemote. The array sizers ask IsBlittable whether the element
 * type can be measured with sizeof. If not, they size it from the first element through
 * GetElementSize, which falls back to reflection in SumFieldSizes. For error reports,
 * CreateErrorNode builds a detached Error element from a ManagedException, and WriteErrorReport
 * writes a document to a file.
 */
using GT;
using CaptureFilesStorage;
using Playback;

internal partial class Module1
{
    /// <summary>
    /// Decides, by reflection over public fields only, whether a type's layout can be measured
    /// directly. Primitive and enum fields are accepted, any reference-type field rejects the type,
    /// and value-type fields are checked recursively. A type with no public fields, or with only
    /// private ones, counts as blittable.
    /// </summary>
    internal static bool IsBlittable(System.Type type)
    {
        // Checked before the field walk because Guid exposes a public static field of type Guid
        // (Guid.Empty), so recursing into its fields would never end.
        if (type.Equals(typeof(System.Guid)))
        {
            return true;
        }

        // GetFields() with no binding flags returns public static fields as well as instance
        // fields, so constants such as uint.MaxValue are visited too; being primitive, they are
        // skipped.
        foreach (System.Reflection.FieldInfo field in type.GetFields())
        {
            if (field.FieldType.IsPrimitive || field.FieldType.IsEnum)
            {
                continue;
            }
            // Recursing only into value types keeps nested structs in the check, while any class,
            // array or string field ends it with false.
            if (!field.FieldType.IsValueType || !IsBlittable(field.FieldType))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Adds one character for a terminator when the string is non-empty and two more characters,
    /// then counts two bytes per character. For example, "abc" gives (4 + 2) * 2 = 12, and an empty
    /// string gives (0 + 2) * 2 = 4. A null argument throws on arg.Length.
    /// </summary>
    internal static uint GetStringSize(string arg)
    {
        // An empty string gets no terminator slot here; the constant 2 below is added in both
        // cases.
        int length = arg.Length > 0 ? arg.Length + 1 : 0;
        return (uint)((length + 2L) * 2L);
    }

    /// <summary>
    /// Every Invoke overload follows the same pattern: it reinterprets s as a different pointer
    /// type, passes the socket and its own arguments first, and fills the remaining argument slots
    /// up to ten with NullType values. Overloads declared with _GT_RETURN pass InvokeRemote's
    /// result through, and the void ones return nothing.
    /// </summary>
    internal static unsafe _GT_RETURN Invoke(gt* s, RPCClientSocket* socket, ref Playback.EntryInfo[] arg0, ref byte[] arg1, ref GT.ManagedException arg2)
    {
        // A single default NullType value fills every unused slot, so one InvokeRemote signature
        // shape serves calls with zero to four real arguments.
        NullType none = default(NullType);
        return InvokeRemote((hy*)s, socket, ref arg0, ref arg1, ref arg2, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(gu* s, RPCClientSocket* socket, ref Playback.EntryInfo[] arg0, ref byte[] arg1, ref GT.ManagedException arg2)
    {
        NullType none = default(NullType);
        return InvokeRemote((hz*)s, socket, ref arg0, ref arg1, ref arg2, none, none, none, none, none, none, none);
    }

    /// <summary>
    /// Plain value arguments such as uint are passed by value here, while arrays, strings and
    /// structs in other overloads go by ref, so InvokeRemote can replace them.
    /// </summary>
    internal static unsafe void Invoke(gv* s, RPCClientSocket* socket, uint arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((ia*)s, socket, arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(gw* s, RPCClientSocket* socket, uint arg0, uint arg1)
    {
        NullType none = default(NullType);
        InvokeRemote((ib*)s, socket, arg0, arg1, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(gx* s, RPCClientSocket* socket, bool* arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((ic*)s, socket, arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(gy* s, RPCClientSocket* socket, uint arg0, uint arg1, ref byte[] arg2, ref GT.ManagedException arg3)
    {
        NullType none = default(NullType);
        return InvokeRemote((ih*)s, socket, arg0, arg1, ref arg2, ref arg3, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(gz* s, RPCClientSocket* socket, ref uint[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((ii*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(ha* s, RPCClientSocket* socket, ref GT_METRIC_SUPPORT_EX[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((il*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hb* s, RPCClientSocket* socket, ref uint[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((im*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hc* s, RPCClientSocket* socket, GT.ENTRY_TYPE arg0, ushort arg1, uint arg2, uint arg3)
    {
        NullType none = default(NullType);
        InvokeRemote((io*)s, socket, arg0, arg1, arg2, arg3, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hd* s, RPCClientSocket* socket, ref Playback.Entry[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((iq*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(he* s, RPCClientSocket* socket, ref Playback.Entry[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((ir*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hf* s, RPCClientSocket* socket, ref GT.FILE_INFO arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((it*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hg* s, RPCClientSocket* socket, ref string arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((iu*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hh* s, RPCClientSocket* socket, ref GT.FILE_INFO arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((iv*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    /// <summary>
    /// With no real arguments, all ten slots after the socket are NullType.
    /// </summary>
    internal static unsafe void Invoke(hi* s, RPCClientSocket* socket)
    {
        NullType none = default(NullType);
        InvokeRemote((iw*)s, socket, none, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hj* s, RPCClientSocket* socket, ref string arg0, uint arg1, ref GT.ManagedException arg2)
    {
        NullType none = default(NullType);
        return InvokeRemote((ix*)s, socket, ref arg0, arg1, ref arg2, none, none, none, none, none, none, none);
    }

    /// <summary>
    /// The bool is declared to marshal as a single byte and is forwarded unchanged as the only real
    /// argument.
    /// </summary>
    internal static unsafe void Invoke(hk* s, RPCClientSocket* socket, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((iy*)s, socket, arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hl* s, RPCClientSocket* socket)
    {
        NullType none = default(NullType);
        InvokeRemote((iz*)s, socket, none, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hm* s, RPCClientSocket* socket, ulong arg0, ref byte[] arg1, ref GT.ManagedException arg2)
    {
        NullType none = default(NullType);
        return InvokeRemote((ja*)s, socket, arg0, ref arg1, ref arg2, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hn* s, RPCClientSocket* socket, ulong arg0, uint arg1, ref byte[] arg2, ref GT.ManagedException arg3)
    {
        NullType none = default(NullType);
        return InvokeRemote((jb*)s, socket, arg0, arg1, ref arg2, ref arg3, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(ho* s, RPCClientSocket* socket, ref string arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((jc*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hp* s, RPCClientSocket* socket, ref string arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((jd*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hq* s, RPCClientSocket* socket, ref string arg0, ref string arg1)
    {
        NullType none = default(NullType);
        InvokeRemote((je*)s, socket, ref arg0, ref arg1, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hr* s, RPCClientSocket* socket)
    {
        NullType none = default(NullType);
        InvokeRemote((jf*)s, socket, none, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(hs* s, RPCClientSocket* socket, ref CacheManager.CachedFile[] arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((jg*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe void Invoke(ht* s, RPCClientSocket* socket, ref string arg0)
    {
        NullType none = default(NullType);
        InvokeRemote((jh*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hu* s, RPCClientSocket* socket, ref GT_SYSTEM_INFO arg0, ref GT.ManagedException arg1)
    {
        NullType none = default(NullType);
        return InvokeRemote((ji*)s, socket, ref arg0, ref arg1, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hv* s, RPCClientSocket* socket, ref GT.ManagedException arg0)
    {
        NullType none = default(NullType);
        return InvokeRemote((jj*)s, socket, ref arg0, none, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hw* s, RPCClientSocket* socket, ref GT_DEVICE_CONFIG arg0, ref GT.ManagedException arg1)
    {
        NullType none = default(NullType);
        return InvokeRemote((jk*)s, socket, ref arg0, ref arg1, none, none, none, none, none, none, none, none);
    }

    internal static unsafe _GT_RETURN Invoke(hx* s, RPCClientSocket* socket, ref GT_VERSION_INFO arg0, ref GT.ManagedException arg1)
    {
        NullType none = default(NullType);
        return InvokeRemote((jl*)s, socket, ref arg0, ref arg1, none, none, none, none, none, none, none, none);
    }

    /// <summary>
    /// Gives 4 bytes for a null array, plus the element bytes when there are elements. Blittable
    /// element types are measured with sizeof; otherwise the first element's GetElementSize is
    /// multiplied by the length. An empty array of a non-blittable type stays at 4.
    /// </summary>
    internal static unsafe uint GetArraySize(ref Playback.EntryInfo[] arg)
    {
        uint size = 4u;
        if (arg != null)
        {
            if (IsBlittable(typeof(Playback.EntryInfo)))
            {
                // The product is computed in long before the cast to uint, so a large array does
                // not overflow int arithmetic first.
                size = (uint)(arg.Length * (long)sizeof(Playback.EntryInfo) + 4L);
            }
            else if (arg.Length > 0)
            {
                // Assumes every element has the size of the first one; only arg[0] is measured.
                size = GetElementSize(ref arg[0]) * (uint)arg.Length + 4u;
            }
        }
        return size;
    }

    internal static uint GetArraySize(ref float[] arg)
    {
        uint size = 4u;
        if (arg != null)
        {
            if (IsBlittable(typeof(float)))
            {
                // The same as Length * 4 + 4: for example, three floats give (3 + 1) * 4 = 16
                // bytes.
                size = (uint)((arg.Length + 1L) * 4L);
            }
            else if (arg.Length > 0)
            {
                size = GetElementSize(ref arg[0]) * (uint)arg.Length + 4u;
            }
        }
        return size;
    }

    internal static uint GetArraySize(ref uint[] arg)
    {
        uint size = 4u;
        if (arg != null)
        {
            if (IsBlittable(typeof(uint)))
            {
                // For example, five uint values give (5 + 1) * 4 = 24 bytes, where the 4-byte
                // header counts as the extra element.
                size = (uint)((arg.Length + 1L) * 4L);
            }
            else if (arg.Length > 0)
            {
                size = GetElementSize(ref arg[0]) * (uint)arg.Length + 4u;
            }
        }
        return size;
    }

    internal static unsafe uint GetArraySize(ref Playback.Entry[] arg)
    {
        uint size = 4u;
        if (arg != null)
        {
            if (IsBlittable(typeof(Playback.Entry)))
            {
                size = (uint)(arg.Length * (long)sizeof(Playback.Entry) + 4L);
            }
            else if (arg.Length > 0)
            {
                size = GetElementSize(ref arg[0]) * (uint)arg.Length + 4u;
            }
        }
        return size;
    }

    internal static uint GetArraySize(ref byte[] arg)
    {
        uint size = 4u;
        if (arg != null)
        {
            if (IsBlittable(typeof(byte)))
            {
                // Bytes take one byte each, so ten bytes give 10 + 4 = 14.
                size = (uint)(arg.Length + 4L);
            }
            else if (arg.Length > 0)
            {
                size = GetElementSize(ref arg[0]) * (uint)arg.Length + 4u;
            }
        }
        return size;
    }

    /// <summary>
    /// Each GetElementSize overload returns sizeof (or the fixed primitive size) when IsBlittable
    /// accepts the type, and otherwise sums field sizes by reflection. The value argument itself is
    /// never read; only its type matters.
    /// </summary>
    internal static unsafe uint GetElementSize(ref GT.FILE_INFO value)
    {
        return IsBlittable(typeof(GT.FILE_INFO)) ? (uint)sizeof(GT.FILE_INFO) : SumFieldSizes(typeof(GT.FILE_INFO));
    }

    internal static uint GetElementSize(ref byte value)
    {
        return IsBlittable(typeof(byte)) ? 1u : SumFieldSizes(typeof(byte));
    }

    internal static unsafe uint GetElementSize(ref Playback.Entry value)
    {
        return IsBlittable(typeof(Playback.Entry)) ? (uint)sizeof(Playback.Entry) : SumFieldSizes(typeof(Playback.Entry));
    }

    internal static uint GetElementSize(ref uint value)
    {
        return IsBlittable(typeof(uint)) ? 4u : SumFieldSizes(typeof(uint));
    }

    internal static uint GetElementSize(ref float value)
    {
        return IsBlittable(typeof(float)) ? 4u : SumFieldSizes(typeof(float));
    }

    internal static unsafe uint GetElementSize(ref Playback.EntryInfo value)
    {
        return IsBlittable(typeof(Playback.EntryInfo)) ? (uint)sizeof(Playback.EntryInfo) : SumFieldSizes(typeof(Playback.EntryInfo));
    }

    /// <summary>
    /// Estimates a non-blittable type's size by adding up its public fields: primitives and
    /// blittable structs by Marshal.SizeOf, enums as 4 bytes, and strings from their MarshalAs
    /// SizeConst. Any other field, or a string field without MarshalAs, adds nothing; it is only
    /// reported through Debugger.Log.
    /// </summary>
    private static uint SumFieldSizes(System.Type type)
    {
        uint size = 0u;
        foreach (System.Reflection.FieldInfo field in type.GetFields())
        {
            System.Type fieldType = field.FieldType;
            if (fieldType.IsPrimitive)
            {
                size += (uint)System.Runtime.InteropServices.Marshal.SizeOf(fieldType);
            }
            else if (fieldType.IsEnum)
            {
                // Every enum counts as 4 bytes whatever its underlying type, so a byte- or
                // long-based enum is measured as 4.
                size += 4u;
            }
            else if (IsBlittable(fieldType))
            {
                size += (uint)System.Runtime.InteropServices.Marshal.SizeOf(fieldType);
            }
            else if (fieldType == typeof(string))
            {
                // Only a string field's MarshalAs attribute says how long it is, because the field
                // type alone gives no fixed length.
                System.Runtime.InteropServices.MarshalAsAttribute attribute = (System.Runtime.InteropServices.MarshalAsAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.Runtime.InteropServices.MarshalAsAttribute));
                if (attribute == null)
                {
                    System.Diagnostics.Debugger.Log(1, "", "Missing Marshalling attribute for " + type.Name + "." + field.Name);
                }
                else if (type.IsAnsiClass)
                {
                    // IsAnsiClass is read from the containing type, not the field, and selects one
                    // byte per character; otherwise each character takes two bytes. For example,
                    // SizeConst 260 adds 260 or 520.
                    size += (uint)attribute.SizeConst;
                }
                else
                {
                    size += (uint)(attribute.SizeConst * 2);
                }
            }
            else
            {
                System.Diagnostics.Debugger.Log(1, "", "Unhandled type " + fieldType.Name);
            }
        }
        return size;
    }

    /// <summary>
    /// Writes the whole document to the file named by in_ReportName as XML indented by four spaces.
    /// When a description is given, it is first added to the caller's document, so the document is
    /// changed and a second call adds a second Description element.
    /// </summary>
    internal static void WriteErrorReport(System.Xml.XmlDataDocument in_errorDocument, string description, string in_ReportName)
    {
        // The writer opens the file on construction, which is why it is created before the try and
        // closed in finally, even if writing throws.
        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(in_ReportName, null);
        try
        {
            writer.Formatting = System.Xml.Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();
            if (description != null)
            {
                // The description text is wrapped in newline whitespace nodes so that it sits on
                // its own lines inside the element.
                System.Xml.XmlNode descriptionNode = in_errorDocument.CreateNode(System.Xml.XmlNodeType.Element, "Description", "");
                descriptionNode.AppendChild(in_errorDocument.CreateWhitespace(System.Environment.NewLine));
                descriptionNode.AppendChild(in_errorDocument.CreateTextNode(description));
                descriptionNode.AppendChild(in_errorDocument.CreateWhitespace(System.Environment.NewLine));
                // The document must have a first child that can take an element child, since the
                // Description node is appended there.
                in_errorDocument.FirstChild.AppendChild(descriptionNode);
            }
            in_errorDocument.WriteTo(writer);
            writer.WriteEndDocument();
        }
        finally
        {
            writer.Close();
        }
    }

    /// <summary>
    /// Builds an Error element from the exception's class, code, source and line attributes, with
    /// the message as text and a stack child element. The node is created by doc but not attached,
    /// so the caller must insert it.
    /// </summary>
    internal static System.Xml.XmlNode CreateErrorNode(System.Xml.XmlDataDocument doc, GT.ManagedException ex)
    {
        System.Xml.XmlNode errorNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Error", "");
        System.Xml.XmlNode stackNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "stack", "");
        stackNode.InnerText = ex.GetManagedStack();

        System.Xml.XmlAttribute errClass = doc.CreateAttribute("errClass");
        System.Xml.XmlAttribute errCode = doc.CreateAttribute("errCode");
        System.Xml.XmlAttribute srcRef = doc.CreateAttribute("srcRef");
        System.Xml.XmlAttribute srcLine = doc.CreateAttribute("srcLine");

        errClass.Value = ex.GetErrClass().ToString();
        errCode.Value = ex.GetErrCode().ToString();
        srcLine.Value = ex.GetSrcLine().ToString();

        // Only the last backslash-separated part of the source path is kept: "C:\\src\\a.cpp"
        // becomes "a.cpp". A value with no backslash, or a null one, is copied unchanged.
        string[] pathParts = null;
        if (ex.GetSrcRef() != null)
        {
            pathParts = ex.GetSrcRef().Split(new char[] { '\\' });
        }
        if (pathParts != null && pathParts.Length > 1)
        {
            srcRef.Value = pathParts[pathParts.Length - 1];
        }
        else
        {
            srcRef.Value = ex.GetSrcRef();
        }

        errorNode.Attributes.Append(errClass);
        errorNode.Attributes.Append(errCode);
        errorNode.Attributes.Append(srcRef);
        errorNode.Attributes.Append(srcLine);
        // InnerText replaces all children of the node, so the stack node must be appended after it
        // is set, or it would be removed.
        errorNode.InnerText = ex.GetMsg();
        errorNode.AppendChild(stackNode);
        return errorNode;
    }
}
