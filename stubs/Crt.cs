// Stand-in for the C runtime: the heap, memmove, the locale's lead bytes and exit functions.
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// The heap's count of blocks allocated and not yet freed.
    /// </summary>
    internal static int liveBlocks;

    /// <summary>
    /// Unmanaged memory, zeroed.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        byte* memory = (byte*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
        for (uint index = 0u; index < size; index++)
        {
            memory[index] = 0;
        }
        System.Threading.Interlocked.Increment(ref liveBlocks);
        return memory;
    }

    internal static unsafe void delete(void* memory)
    {
        if (memory != null)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
            System.Threading.Interlocked.Decrement(ref liveBlocks);
        }
    }

    internal static unsafe void delete(int memory)
    {
        delete((void*)memory);
    }

    /// <summary>
    /// Placement delete: the storage belongs to the caller, so nothing is freed.
    /// </summary>
    internal static unsafe void delete(void* memory, void* place)
    {
    }

    internal static unsafe void* memmove(void* destination, void* source, uint count)
    {
        // Byte by byte, backwards when the target lies above: Mono's Buffer.MemoryCopy is not
        // safe for overlapping ranges.
        byte* to = (byte*)destination;
        byte* from = (byte*)source;
        for (uint index = 0u; index < count; index++)
        {
            uint at = to > from ? count - 1u - index : index;
            to[at] = from[at];
        }
        return destination;
    }

    internal static unsafe void* memmove(int destination, void* source, uint count)
    {
        return memmove((void*)destination, source, count);
    }

    /// <summary>
    /// The C locale has no lead bytes.
    /// </summary>
    internal static int isleadbyte(int c)
    {
        return 0;
    }

    internal static unsafe int _atexit_m(delegate*<void> function)
    {
        IntPtr pointer = (IntPtr)function;
        AppDomain.CurrentDomain.ProcessExit += (sender, args) => ((delegate*<void>)pointer)();
        return 0;
    }
}
