// Stand-in for the host application's native libraries: item ids and references, rects and
// sizes, BSTRs, input streams, the message wait, the splitter, settings and item notification.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The 52-byte item id.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct __MIDL___MIDL_itf_niim_0000_0000_0001 { }

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct CNIIM { }

/// <summary>
/// An item reference: the item's id at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ItemReference { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CniRect { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CniSize { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CniBStr { }

/// <summary>
/// The GC handle of its stream at +4, its byte order at +24.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct CniInStream { }

internal struct CniStreamBase
{
    internal enum ByteOrder
    {
        kBigEndian = 0,
        kLittleEndian = 1
    }
}

/// <summary>
/// Two panes, by window handle, with their shares, the states SetPaneState sets and the pane
/// singled out.
/// </summary>
internal sealed class Splitter
{
    internal int[] Panes;
    internal double[] Shares = { 0.5, 0.5 };
    internal bool[,] States = new bool[2, 3];
    internal int SingledOut = -1;

    internal Splitter(int firstPane, int secondPane)
    {
        Panes = new[] { firstPane, secondPane };
    }
}

internal unsafe partial class Module1
{
    internal static bool panesCanDetach = true;
    internal static readonly List<uint> notifiedItems = new List<uint>();

    internal static void NIIMCleanup(__MIDL___MIDL_itf_niim_0000_0000_0001* itemID)
    {
        *itemID = default;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RefersTo(ItemReference* item, int itemID)
    {
        return *(int*)item == itemID;
    }

    /// <summary>
    /// Reads a 4-byte int in the given byte order from the stream behind the GC handle.
    /// </summary>
    internal static void StreamReadInt(int stream, CniStreamBase.ByteOrder order, int* value)
    {
        byte[] bytes = new byte[4];
        if (((Stream)GCHandle.FromIntPtr((IntPtr)stream).Target).Read(bytes, 0, 4) != 4)
        {
            throw new EndOfStreamException();
        }
        if ((order == CniStreamBase.ByteOrder.kLittleEndian) != BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        *value = BitConverter.ToInt32(bytes, 0);
    }

    internal static void StreamReadLong(int stream, CniStreamBase.ByteOrder order, int* value)
    {
        StreamReadInt(stream, order, value);
    }

    /// <summary>
    /// Waits up to timeout ms for one of the events, delivering the thread's posted messages
    /// meanwhile. Returns the event's index, or 258 (WAIT_TIMEOUT).
    /// </summary>
    internal static uint NiMsgWaitForObjects2(void** events, uint count, uint timeout)
    {
        WaitHandle[] waitHandles = new WaitHandle[count];
        lock (handles)
        {
            for (int index = 0; index < count; index++)
            {
                waitHandles[index] = (WaitHandle)handles[((int*)events)[index]];
            }
        }
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            PumpMessages();
            int signaled = WaitHandle.WaitAny(waitHandles, 1);
            if (signaled != WaitHandle.WaitTimeout)
            {
                return (uint)signaled;
            }
            if (clock.ElapsedMilliseconds >= timeout)
            {
                return 258u;
            }
        }
    }

    private static Splitter SplitterOf(int splitter)
    {
        return (Splitter)GCHandle.FromIntPtr((IntPtr)splitter).Target;
    }

    /// <summary>
    /// The pane's share of the splitter.
    /// </summary>
    internal static double GetPaneShare(int splitter, int pane)
    {
        return SplitterOf(splitter).Shares[pane];
    }

    internal static void SetPaneShare(int splitter, HWND__* pane, double minimumSize, double share, [MarshalAs(UnmanagedType.U1)] bool layout)
    {
        Splitter target = SplitterOf(splitter);
        target.Shares[Array.IndexOf(target.Panes, (int)pane)] = share;
    }

    internal static void SetPaneState(int splitter, int pane, [MarshalAs(UnmanagedType.U1)] bool singledOut, [MarshalAs(UnmanagedType.U1)] bool anySingledOut, [MarshalAs(UnmanagedType.U1)] bool layout)
    {
        Splitter target = SplitterOf(splitter);
        target.States[pane, 0] = singledOut;
        target.States[pane, 1] = anySingledOut;
        target.States[pane, 2] = layout;
    }

    /// <summary>
    /// Singles out one pane: it takes the whole splitter.
    /// </summary>
    internal static void SingleOutPane(int splitter, int pane, int flags, [MarshalAs(UnmanagedType.U1)] bool layout)
    {
        SplitterOf(splitter).SingledOut = pane;
    }

    /// <summary>
    /// The setting that lets help panes detach from their window.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PanesCanDetach()
    {
        return panesCanDetach;
    }

    internal static void NotifyItem(uint item)
    {
        lock (notifiedItems)
        {
            notifiedItems.Add(item);
        }
    }
}
