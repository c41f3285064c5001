// Stand-in for the C++ standard library (MSVC, 32-bit layouts) and msclr: the containers the
// module reads by offset, and the members of them that it calls.
using System;
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// wstring: the characters inline at 0 while the capacity at +20 is below 8, else a pointer to
    /// them at 0; the size at +16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct wstring { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Container_base0 { }

    // Vectors: first at +0, last at +4, end of storage at +8.
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct po { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct si { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sj { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sk { }

    // Deques: map at +0, map size at +8, front offset at +12, count at +16; their iterators.
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct pz { }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct sq { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct qf { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct tm { }

    // Trees and maps: the head sentinel at +4, the size at +8.
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct pr { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct pt { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct pw { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct se { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sf { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sg { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sm { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct so { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct sr { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct su { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct td { }

    // Tree nodes: left +0, parent +4, right +8, the value from +12, then the color and nil bytes.
    internal struct qj { [StructLayout(LayoutKind.Sequential, Size = 26)] internal struct _Node { } }
    internal struct qn { [StructLayout(LayoutKind.Sequential, Size = 74)] internal struct _Node { } }
    internal struct qq { [StructLayout(LayoutKind.Sequential, Size = 70)] internal struct _Node { } }
    internal struct qt { [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Node { } }
    internal struct tp { [StructLayout(LayoutKind.Sequential, Size = 66)] internal struct _Node { } }
    internal struct ts { [StructLayout(LayoutKind.Sequential, Size = 42)] internal struct _Node { } }
    internal struct tx { [StructLayout(LayoutKind.Sequential, Size = 26)] internal struct _Node { } }

    // Tree values: a window key at 0 and its info at +4.
    [StructLayout(LayoutKind.Sequential, Size = 60)] internal struct qb { }
    [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct qc { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] internal struct qg { }

    // Iterators: the node pointer at 0.
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ph { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct pi { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct pu { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct px { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct qx { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct qy { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct rm { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct rp { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct te { }

    // Node holders (the node at +4), a buffer holder, comparers and allocators.
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct qk { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct qo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct qr { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct tq { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct tt { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct qs { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct pj { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qd { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qe { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ql { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qm { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qp { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qu { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct qz { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ra { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct tl { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct tu { }
}

namespace msclr.delegate_map.@internal
{
    /// <summary>
    /// The delegate map: the GC handle of its proxy at +4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct delegate_proxy_factory { }
}

/// <summary>
/// msclr's gcroot and auto_gcroot: a GC handle at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gcroot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct auto_gcroot { }

internal unsafe partial class Module1
{
    internal const uint npos = uint.MaxValue;

    internal static unsafe char* StringChars(std.wstring* text)
    {
        return *(uint*)((byte*)text + 20) >= 8u ? *(char**)text : (char*)text;
    }

    /// <summary>
    /// Assigns count characters of right from off (fewer where right ends first). Safe when right
    /// is this string.
    /// </summary>
    internal static unsafe std.wstring* Assign(std.wstring* target, std.wstring* right, uint off, uint count)
    {
        uint size = *(uint*)((byte*)right + 16);
        if (off > size)
        {
            throw new ArgumentOutOfRangeException(nameof(off));
        }
        string text = new string(StringChars(right), (int)off, (int)Math.Min(count, size - off));
        uint capacity = *(uint*)((byte*)target + 20);
        if (capacity < (uint)text.Length)
        {
            if (capacity >= 8u)
            {
                delete(*(void**)target);
            }
            if (text.Length < 8)
            {
                capacity = 7u;
            }
            else
            {
                capacity = (uint)text.Length;
                *(char**)target = (char*)@new((capacity + 1u) * 2u);
            }
            *(uint*)((byte*)target + 20) = capacity;
        }
        char* chars = StringChars(target);
        for (int index = 0; index < text.Length; index++)
        {
            chars[index] = text[index];
        }
        chars[text.Length] = '\0';
        *(int*)((byte*)target + 16) = text.Length;
        return target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringsEqual(std.wstring* left, std.wstring* right)
    {
        uint size = *(uint*)((byte*)right + 16);
        return Compare(left, 0u, *(uint*)((byte*)left + 16), StringChars(right), size) == 0;
    }

    /// <summary>
    /// Compares count0 characters from off with count characters at ptr: 0 when equal, negative
    /// when this string sorts first.
    /// </summary>
    internal static unsafe int Compare(std.wstring* text, uint off, uint count0, char* ptr, uint count)
    {
        uint size = *(uint*)((byte*)text + 16);
        uint length = Math.Min(count0, size - off);
        char* chars = StringChars(text) + off;
        for (uint index = 0u; index < length && index < count; index++)
        {
            if (chars[index] != ptr[index])
            {
                return chars[index] < ptr[index] ? -1 : 1;
            }
        }
        return length.CompareTo(count);
    }

    /// <summary>
    /// The first position at or after off where the count characters at ptr stand, or npos.
    /// </summary>
    internal static unsafe uint Find(std.wstring* text, char* ptr, uint off, uint count)
    {
        uint size = *(uint*)((byte*)text + 16);
        char* chars = StringChars(text);
        for (uint position = off; position <= size && count <= size - position; position++)
        {
            uint matched = 0u;
            while (matched < count && chars[position + matched] == ptr[matched])
            {
                matched++;
            }
            if (matched == count)
            {
                return position;
            }
        }
        return npos;
    }

    /// <summary>
    /// Makes room for count more 4-byte elements, moving the elements to a larger buffer.
    /// </summary>
    internal static unsafe void GrowVector(void* vector, uint count)
    {
        byte* first = *(byte**)vector;
        uint size = (uint)(*(byte**)((byte*)vector + 4) - first) / 4u;
        uint capacity = (uint)(*(byte**)((byte*)vector + 8) - first) / 4u;
        if (capacity - size < count)
        {
            uint newCapacity = Math.Max(size + count, capacity + capacity / 2u);
            byte* buffer = (byte*)@new(newCapacity * 4u);
            memmove(buffer, first, size * 4u);
            if (first != null)
            {
                delete(first);
            }
            *(byte**)vector = buffer;
            *(byte**)((byte*)vector + 4) = buffer + size * 4u;
            *(byte**)((byte*)vector + 8) = buffer + newCapacity * 4u;
        }
    }

    internal static unsafe void Reserve(std.po* vector, uint count)
    {
        GrowVector(vector, count);
    }

    internal static unsafe void Reserve(std.si* vector, uint count)
    {
        GrowVector(vector, count);
    }

    internal static unsafe void Clear(std.si* vector)
    {
        *(int*)((byte*)vector + 4) = *(int*)vector;
    }

    internal static unsafe HWND__** CopyWindows(int first, HWND__** last, int destination)
    {
        uint byteCount = (uint)((byte*)last - (byte*)first);
        return (HWND__**)((byte*)memmove(destination, (void*)first, byteCount) + byteCount);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocateVector(std.si* vector, uint count)
    {
        if (count == 0u)
        {
            return false;
        }
        byte* buffer = (byte*)@new(count * 4u);
        *(byte**)vector = buffer;
        *(byte**)((byte*)vector + 4) = buffer;
        *(byte**)((byte*)vector + 8) = buffer + count * 4u;
        return true;
    }

    internal static unsafe int UninitializedCopy(std.si* vector, int first, int last, int destination)
    {
        return (int)CopyWindows(first, (HWND__**)last, destination);
    }

    internal static unsafe void OrphanAll(std._Container_base0* container)
    {
    }

    internal static unsafe void ConstructIterator(std.qx* iterator)
    {
        *(int*)iterator = 0;
    }

    internal static unsafe void ConstructIterator(std.qy* iterator)
    {
        *(int*)iterator = 0;
    }

    internal static unsafe void ConstructIteratorBase(std.qx* iterator)
    {
        *(int*)iterator = 0;
    }

    internal static unsafe void ConstructIteratorBase(std.qy* iterator)
    {
        *(int*)iterator = 0;
    }

    internal static unsafe std.qc* CopyPair(std.qc* target, std.qc* right)
    {
        memmove(target, right, 56u);
        return target;
    }

    internal static unsafe std.qg* ConstructPair(std.qg* target, HWND__** key, CmxuNotifyTarget.NotifySelectedInfo* info)
    {
        *(HWND__**)target = *key;
        memmove((byte*)target + 4, info, 56u);
        return target;
    }

    /// <summary>
    /// Frees every node below the head's root (nil byte at +41), then the head.
    /// </summary>
    internal static unsafe void DestroyTree(std.so* tree)
    {
        EraseNodes(*RootOf(tree), 41);
        delete(*(void**)((byte*)tree + 4));
    }

    internal static unsafe void EraseNodes(void* node, int nilOffset)
    {
        while (*((byte*)node + nilOffset) == 0)
        {
            EraseNodes(*(void**)((byte*)node + 8), nilOffset);
            void* left = *(void**)node;
            delete(node);
            node = left;
        }
    }

    internal static unsafe void DestroyTree(std.sr* tree)
    {
        EraseSubtree(tree, *RootOf(tree));
        delete(*(void**)((byte*)tree + 4));
    }

    internal static unsafe void DestroyTree(std.su* tree)
    {
        delete(*(void**)((byte*)tree + 4));
    }

    internal static unsafe void TidyVector(std.sk* vector)
    {
        TidyWindowVector((std.si*)vector);
    }

    /// <summary>
    /// Constructs a delegate map: an empty GC handle at +4 that get_proxy fills with the proxy.
    /// </summary>
    internal static unsafe void ConstructDelegateMap(msclr.delegate_map.@internal.delegate_proxy_factory* map)
    {
        *(int*)((byte*)map + 4) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));
    }
}
