/*
 * Native helper routines over raw byte offsets, supporting dispatch records, pointer containers,
 * handle-keyed trees and the MFC item-help windows. Each Clone function allocates a fixed-size
 * block, builds a copy from fields of the source record, and frees the block if construction
 * throws. PushBackDispatch and TidyDispatchVector manage a three-word vector of those dispatch
 * pointers, with PushBackDispatch calling Reserve to grow it. PopFront and DequeBegin share the
 * offset at +12, and PopFront also keeps the count at +16. Tree accessors for three node layouts
 * reach the head node through the tree's word at +4, and EraseSubtree frees nodes, cleaning stored
 * info first in the two handle-keyed layouts. The help-window handlers lead to OnPaneSelected,
 * which acts only when HasCompleteHelp finds effective help, while SetHelp and AssignHelpInfo
 * maintain the help record layout those checks read.
 */
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Builds a 68-byte copy from the header at +12 and the int at +64. If
    /// ConstructNotifyDelayedSelectedDispatch throws, finally frees the block. If allocation
    /// returns null, null is returned and ConstructNotifyDelayedSelectedDispatch is not called.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch* CloneNotifyDelayedSelectedDispatch(CmxuNotifyTarget.NotifyDelayedSelectedDispatch* source)
    {
        CmxuNotifyTarget.NotifyDelayedSelectedDispatch* memory = (CmxuNotifyTarget.NotifyDelayedSelectedDispatch*)@new(68u);
        bool constructed = false;
        CmxuNotifyTarget.NotifyDelayedSelectedDispatch* copy = null;
        try
        {
            if (memory != null)
            {
                copy = ConstructNotifyDelayedSelectedDispatch(memory, (__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)source + 12), *(int*)((byte*)source + 64));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return (CmxuNotifyTarget.BaseDispatch*)copy;
    }

    /// <summary>
    /// This follows the same allocate, construct or free pattern as
    /// CloneNotifyDelayedSelectedDispatch, with a 76-byte block. The ints are passed in the order
    /// +64, +72, +68, so the constructor's third argument comes from the last int and its fourth
    /// from the middle one; keep this order if the layout changes. If allocation returns null, the
    /// method returns null without calling the constructor.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch* CloneNotifyUpdateUIDispatch(CmxuNotifyTarget.NotifyUpdateUIDispatch* source)
    {
        CmxuNotifyTarget.NotifyUpdateUIDispatch* memory = (CmxuNotifyTarget.NotifyUpdateUIDispatch*)@new(76u);
        bool constructed = false;
        CmxuNotifyTarget.NotifyUpdateUIDispatch* copy = null;
        try
        {
            if (memory != null)
            {
                copy = ConstructNotifyUpdateUIDispatch(memory, (__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)source + 12), (uint)(*(int*)((byte*)source + 64)), *(int*)((byte*)source + 72), (uint)(*(int*)((byte*)source + 68)));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return (CmxuNotifyTarget.BaseDispatch*)copy;
    }

    /// <summary>
    /// Allocates 84 bytes and constructs from the header at +12 followed by five consecutive ints
    /// at +64 through +80, the last three converted to uint. If the constructor throws, constructed
    /// stays false and the finally block deletes the block before the exception leaves.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch* CloneNotifyUpdateItemViewsDispatch(CmxuNotifyTarget.NotifyUpdateItemViewsDispatch* source)
    {
        CmxuNotifyTarget.NotifyUpdateItemViewsDispatch* memory = (CmxuNotifyTarget.NotifyUpdateItemViewsDispatch*)@new(84u);
        bool constructed = false;
        CmxuNotifyTarget.NotifyUpdateItemViewsDispatch* copy = null;
        try
        {
            if (memory != null)
            {
                copy = ConstructNotifyUpdateItemViewsDispatch(memory, (__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)source + 12), *(int*)((byte*)source + 64), *(int*)((byte*)source + 68), (uint)(*(int*)((byte*)source + 72)), (uint)(*(int*)((byte*)source + 76)), (uint)(*(int*)((byte*)source + 80)));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return (CmxuNotifyTarget.BaseDispatch*)copy;
    }

    /// <summary>
    /// Allocates 104 bytes. The help type at +68 is copied by value, but the string at +72 is
    /// passed by address into the source record, so the source must stay valid until this call
    /// returns. The trailing int at +100 sits 28 bytes after the string's start.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch* CloneNotifySetActiveHelpDispatch(CmxuNotifyTarget.NotifySetActiveHelpDispatch* source)
    {
        CmxuNotifyTarget.NotifySetActiveHelpDispatch* memory = (CmxuNotifyTarget.NotifySetActiveHelpDispatch*)@new(104u);
        bool constructed = false;
        CmxuNotifyTarget.NotifySetActiveHelpDispatch* copy = null;
        try
        {
            if (memory != null)
            {
                copy = ConstructNotifySetActiveHelpDispatch(memory, (__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)source + 12), *(int*)((byte*)source + 64), *(__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016*)((byte*)source + 68), (std.wstring*)((byte*)source + 72), (uint)(*(int*)((byte*)source + 100)));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return (CmxuNotifyTarget.BaseDispatch*)copy;
    }

    /// <summary>
    /// Allocates 124 bytes. Compared with CloneNotifySetActiveHelpDispatch, a view id spanning +64
    /// to +84 comes before the int. That shifts the help type to +88, the string to +92 and the
    /// trailing int to +120.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch* CloneNotifySetActiveViewHelpDispatch(CmxuNotifyTarget.NotifySetActiveViewHelpDispatch* source)
    {
        CmxuNotifyTarget.NotifySetActiveViewHelpDispatch* memory = (CmxuNotifyTarget.NotifySetActiveViewHelpDispatch*)@new(124u);
        bool constructed = false;
        CmxuNotifyTarget.NotifySetActiveViewHelpDispatch* copy = null;
        try
        {
            if (memory != null)
            {
                copy = ConstructNotifySetActiveViewHelpDispatch(memory, (__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)source + 12), *(_mxViewID*)((byte*)source + 64), *(int*)((byte*)source + 84), *(__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016*)((byte*)source + 88), (std.wstring*)((byte*)source + 92), (uint)(*(int*)((byte*)source + 120)));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return (CmxuNotifyTarget.BaseDispatch*)copy;
    }

    /// <summary>
    /// Frees the buffer after OrphanAll only when the first word is non-zero, then zeroes all three
    /// words. Because every word ends at zero, a second call finds an empty vector and deletes
    /// nothing.
    /// </summary>
    internal static unsafe void TidyDispatchVector(std.po* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            delete(*(void**)vector);
        }
        *(int*)vector = 0;
        *(int*)((byte*)vector + 4) = 0;
        *(int*)((byte*)vector + 8) = 0;
    }

    /// <summary>
    /// Appends one pointer at the slot addressed by the word at +4 and advances that word by one
    /// slot. When +4 equals the capacity word at +8, Reserve(vector, 1) runs first, so the buffer
    /// grows before the write.
    /// </summary>
    internal static unsafe void PushBackDispatch(std.po* vector, CmxuNotifyTarget.BaseDispatch** value)
    {
        CmxuNotifyTarget.BaseDispatch** last = *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 4);
        // Value may point into this vector's own storage. Its index is saved before growing because
        // Reserve can move the buffer and leave value dangling, so the source is found again from
        // the new buffer.
        if (value < last && *(CmxuNotifyTarget.BaseDispatch***)vector <= value)
        {
            // Example: with the buffer at B and value at slot 2, index is 2. After Reserve the
            // element is read from slot 2 of whatever buffer the vector then holds.
            long index = value - *(CmxuNotifyTarget.BaseDispatch***)vector;
            if (last == *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 8))
            {
                Reserve(vector, 1u);
            }
            CmxuNotifyTarget.BaseDispatch** source = *(CmxuNotifyTarget.BaseDispatch***)vector + index;
            CmxuNotifyTarget.BaseDispatch** target = *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 4);
            bool constructed = false;
            try
            {
                // A null slot skips the write, but the end word is still advanced afterwards.
                if (target != null)
                {
                    *target = *source;
                }
                constructed = true;
            }
            finally
            {
                // constructed stays false only if the copy throws. In that case the placement
                // delete runs with the slot as both arguments, and the end word is not advanced.
                if (!constructed)
                {
                    delete((void*)target, (void*)target);
                }
            }
            *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 4) += 1;
        }
        else
        {
            // Here value lies outside the storage, so it stays valid across Reserve and is read
            // only after growing.
            if (last == *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 8))
            {
                Reserve(vector, 1u);
            }
            CmxuNotifyTarget.BaseDispatch** target = *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 4);
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    *target = *value;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)target, (void*)target);
                }
            }
            *(CmxuNotifyTarget.BaseDispatch***)((byte*)vector + 4) += 1;
        }
    }

    /// <summary>
    /// Returns as the iterator the word at +4 of the tree, the same head pointer that RootOf and
    /// RightmostOf dereference, so the end position is the head node itself.
    /// </summary>
    internal static unsafe std.pu* EndOf(std.pt* tree, std.pu* result)
    {
        *(int*)result = *(int*)((byte*)tree + 4);
        return result;
    }

    /// <summary>
    /// This matches the other EndOf, for the qq-based tree layout.
    /// </summary>
    internal static unsafe std.px* EndOf(std.pw* tree, std.px* result)
    {
        *(int*)result = *(int*)((byte*)tree + 4);
        return result;
    }

    /// <summary>
    /// Drops the front element by bookkeeping only. The offset at +12 advances by one and wraps to
    /// zero once it reaches four times the int at +8, the count at +16 falls by one, and an emptied
    /// structure resets the offset to zero. Example: an int of 2 at +8 gives a wrap point of 8, so
    /// offset 7 becomes 0. Nothing happens when the count is zero, and no element is destroyed
    /// here.
    /// </summary>
    internal static unsafe void PopFront(std.pz* deque)
    {
        uint count = *(uint*)((byte*)deque + 16);
        if (count != 0u)
        {
            *(int*)((byte*)deque + 12) += 1;
            uint offset = *(uint*)((byte*)deque + 12);
            if ((uint)(*(int*)((byte*)deque + 8) << 2) <= offset)
            {
                *(int*)((byte*)deque + 12) = 0;
            }
            uint remaining = count - 1u;
            *(int*)((byte*)deque + 16) = (int)remaining;
            if (remaining == 0u)
            {
                *(int*)((byte*)deque + 12) = 0;
            }
        }
    }

    /// <summary>
    /// Runs NIIMCleanup on the info stored 4 bytes into the entry, just after its window key. The
    /// entry's own memory is not freed here.
    /// </summary>
    internal static unsafe void DestroyEntry(std.qb* entry)
    {
        CmxuNotifyTarget.NotifySelectedInfo* selected = (CmxuNotifyTarget.NotifySelectedInfo*)((byte*)entry + 4);
        NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)selected);
    }

    /// <summary>
    /// Performs the same cleanup at +4 for the entry type that ValueOf returns for qq nodes.
    /// </summary>
    internal static unsafe void DestroyEntry(std.qc* entry)
    {
        NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)entry + 4));
    }

    internal static unsafe void Deallocate(std.qd* allocator, CmxuNotifyTarget.BaseDispatch** pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// Reads the head node pointer at +4 of the tree and returns the head's slot at +4, which
    /// ParentOf shows is the parent link. In this layout, the head's parent link holds the root.
    /// </summary>
    internal static unsafe std.qj._Node** RootOf(std.pr* tree)
    {
        return (std.qj._Node**)(*(byte**)((byte*)tree + 4) + 4);
    }

    internal static unsafe void FreeNode(std.qk* holder)
    {
        delete(*(void**)((byte*)holder + 4));
    }

    /// <summary>
    /// The qj node layout has the left link at +0, the parent at +4, the right link at +8, the
    /// color byte at +24 and the nil byte at +25.
    /// </summary>
    internal static unsafe sbyte* ColorOf(std.qj._Node* node)
    {
        return (sbyte*)((byte*)node + 24);
    }

    internal static unsafe sbyte* IsNilOf(std.qj._Node* node)
    {
        return (sbyte*)((byte*)node + 25);
    }

    internal static unsafe std.qj._Node** LeftOf(std.qj._Node* node)
    {
        return (std.qj._Node**)node;
    }

    internal static unsafe std.qj._Node** ParentOf(std.qj._Node* node)
    {
        return (std.qj._Node**)((byte*)node + 4);
    }

    internal static unsafe std.qj._Node** RightOf(std.qj._Node* node)
    {
        return (std.qj._Node**)((byte*)node + 8);
    }

    internal static unsafe void Deallocate(std.ql* allocator, std.qj._Node* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// Frees a subtree, recursing only into each right child at +8 and following left links at +0
    /// in the loop, cleaning and deleting each node it leaves. The nil byte at +73 marks sentinel
    /// nodes, so a nil root deletes nothing and the loop stops on reaching one. NIIMCleanup runs on
    /// the info at +4 of the value at +12 before each delete.
    /// </summary>
    internal static unsafe void EraseSubtree(std.pt* tree, std.qn._Node* root)
    {
        std.qn._Node* node = root;
        if (*((sbyte*)root + 73) == 0)
        {
            do
            {
                EraseSubtree(tree, *(std.qn._Node**)((byte*)node + 8));
                // The left link is read before root is deleted, because that link lives inside
                // root.
                node = *(std.qn._Node**)node;
                std.qb* entry = (std.qb*)((byte*)root + 12);
                CmxuNotifyTarget.NotifySelectedInfo* selected = (CmxuNotifyTarget.NotifySelectedInfo*)((byte*)entry + 4);
                NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)selected);
                delete((void*)root);
                root = node;
            }
            while (*((sbyte*)node + 73) == 0);
        }
    }

    /// <summary>
    /// Reads the same head pointer as RootOf, but returns the head's right link at +8 instead of
    /// its parent link at +4.
    /// </summary>
    internal static unsafe std.qn._Node** RightmostOf(std.pt* tree)
    {
        return (std.qn._Node**)(*(byte**)((byte*)tree + 4) + 8);
    }

    internal static unsafe std.qn._Node** RootOf(std.pt* tree)
    {
        return (std.qn._Node**)(*(byte**)((byte*)tree + 4) + 4);
    }

    internal static unsafe void FreeNode(std.qo* holder)
    {
        delete(*(void**)((byte*)holder + 4));
    }

    /// <summary>
    /// The key is the window handle at the start of the value at +12, so KeyOf(node) equals the
    /// start of ValueOf(node).
    /// </summary>
    internal static unsafe HWND__** KeyOf(std.qn._Node* node)
    {
        return (HWND__**)((byte*)node + 12);
    }

    /// <summary>
    /// Orders handles by comparing their addresses; equal handles compare false in both directions.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LessWindow(std.pj* comparer, HWND__** left, HWND__** right)
    {
        return *left < *right;
    }

    /// <summary>
    /// Uses the same right-recursive, left-looping erase as the qn version. Here the nil byte is at
    /// +69, and the value at +12 is cleaned at its +4 before each delete.
    /// </summary>
    internal static unsafe void EraseSubtree(std.pw* tree, std.qq._Node* root)
    {
        std.qq._Node* node = root;
        if (*((sbyte*)root + 69) == 0)
        {
            do
            {
                EraseSubtree(tree, *(std.qq._Node**)((byte*)node + 8));
                node = *(std.qq._Node**)node;
                std.qc* entry = (std.qc*)((byte*)root + 12);
                NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)entry + 4));
                delete((void*)root);
                root = node;
            }
            while (*((sbyte*)node + 69) == 0);
        }
    }

    internal static unsafe std.qq._Node** RightmostOf(std.pw* tree)
    {
        return (std.qq._Node**)(*(byte**)((byte*)tree + 4) + 8);
    }

    internal static unsafe std.qq._Node** RootOf(std.pw* tree)
    {
        return (std.qq._Node**)(*(byte**)((byte*)tree + 4) + 4);
    }

    internal static unsafe void FreeNode(std.qr* holder)
    {
        delete(*(void**)((byte*)holder + 4));
    }

    internal static unsafe HWND__** KeyOf(std.qq._Node* node)
    {
        return (HWND__**)((byte*)node + 12);
    }

    /// <summary>
    /// Unlike FreeNode, which frees the pointer at +4 of its holder, this frees the pointer stored
    /// in the holder's first word.
    /// </summary>
    internal static unsafe void FreeBuffer(std.qs* holder)
    {
        delete(*(void**)holder);
    }

    internal static unsafe void Deallocate(std.qu* allocator, std.qt._Node* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// Fills a three-word iterator. The word at +0 copies the structure's first word, +4 is set to
    /// zero, and +8 takes the current front offset at +12, which PopFront advances.
    /// </summary>
    internal static unsafe std.qf* DequeBegin(std.pz* deque, std.qf* result)
    {
        uint offset = *(uint*)((byte*)deque + 12);
        *(int*)((byte*)result + 4) = 0;
        *(int*)result = *(int*)deque;
        *(int*)((byte*)result + 8) = (int)offset;
        return result;
    }

    internal static unsafe std.ph* ConstructIterator(std.ph* iterator)
    {
        ConstructIterator((std.qx*)iterator);
        return iterator;
    }

    /// <summary>
    /// Two iterators are equal when their first words match; that word holds the node pointer that
    /// NodeOf reads.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.ph* iterator, std.ph* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    internal static unsafe std.qn._Node* NodeOf(std.qx* iterator)
    {
        return *(std.qn._Node**)iterator;
    }

    internal static unsafe std.pi* ConstructIterator(std.pi* iterator)
    {
        ConstructIterator((std.qy*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.pi* iterator, std.pi* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    internal static unsafe std.qq._Node* NodeOf(std.qy* iterator)
    {
        return *(std.qq._Node**)iterator;
    }

    /// <summary>
    /// The qn node layout has links at +0, +4 and +8, the value from +12, the color byte at +72 and
    /// the nil byte at +73.
    /// </summary>
    internal static unsafe sbyte* IsNilOf(std.qn._Node* node)
    {
        return (sbyte*)((byte*)node + 73);
    }

    internal static unsafe std.qn._Node** LeftOf(std.qn._Node* node)
    {
        return (std.qn._Node**)node;
    }

    internal static unsafe std.qn._Node** ParentOf(std.qn._Node* node)
    {
        return (std.qn._Node**)((byte*)node + 4);
    }

    internal static unsafe std.qn._Node** RightOf(std.qn._Node* node)
    {
        return (std.qn._Node**)((byte*)node + 8);
    }

    internal static unsafe std.qb* ValueOf(std.qn._Node* node)
    {
        return (std.qb*)((byte*)node + 12);
    }

    internal static unsafe void Deallocate(std.qz* allocator, std.qn._Node* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// The qq node layout has links at +0, +4 and +8, the value from +12, the color byte at +68 and
    /// the nil byte at +69. Its value area is four bytes shorter than in qn nodes.
    /// </summary>
    internal static unsafe sbyte* IsNilOf(std.qq._Node* node)
    {
        return (sbyte*)((byte*)node + 69);
    }

    internal static unsafe std.qq._Node** LeftOf(std.qq._Node* node)
    {
        return (std.qq._Node**)node;
    }

    internal static unsafe std.qq._Node** ParentOf(std.qq._Node* node)
    {
        return (std.qq._Node**)((byte*)node + 4);
    }

    internal static unsafe std.qq._Node** RightOf(std.qq._Node* node)
    {
        return (std.qq._Node**)((byte*)node + 8);
    }

    internal static unsafe std.qc* ValueOf(std.qq._Node* node)
    {
        return (std.qc*)((byte*)node + 12);
    }

    internal static unsafe void Deallocate(std.ra* allocator, std.qq._Node* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe sbyte* ColorOf(std.qn._Node* node)
    {
        return (sbyte*)((byte*)node + 72);
    }

    internal static unsafe sbyte* ColorOf(std.qq._Node* node)
    {
        return (sbyte*)((byte*)node + 68);
    }

    /// <summary>
    /// Uses the same erase pattern for qj nodes, with the nil byte at +25. These nodes get no
    /// NIIMCleanup call, so each one is simply deleted.
    /// </summary>
    internal static unsafe void EraseSubtree(std.pr* tree, std.qj._Node* root)
    {
        std.qj._Node* node = root;
        if (*((sbyte*)root + 25) == 0)
        {
            do
            {
                EraseSubtree(tree, *(std.qj._Node**)((byte*)node + 8));
                node = *(std.qj._Node**)node;
                delete((void*)root);
                root = node;
            }
            while (*((sbyte*)node + 25) == 0);
        }
    }

    /// <summary>
    /// Copies the pointer range with memmove, so overlapping ranges are allowed, and returns the
    /// slot after the last one written. Example: a range of 3 pointers moves 12 bytes and returns
    /// destination plus 3 slots. An empty range moves nothing and returns destination.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.BaseDispatch** CopyDispatches(std.po* vector, CmxuNotifyTarget.BaseDispatch** first, CmxuNotifyTarget.BaseDispatch** last, CmxuNotifyTarget.BaseDispatch** destination)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (CmxuNotifyTarget.BaseDispatch**)((byte*)memmove((void*)destination, (void*)first, byteCount) + byteCount);
    }

    internal static unsafe std.qb* Forward(std.qb* value)
    {
        return value;
    }

    /// <summary>
    /// Cleans the info at +4 but does not free target itself.
    /// </summary>
    internal static unsafe void DestroyValue(std.qm* allocator, std.qb* target)
    {
        CmxuNotifyTarget.NotifySelectedInfo* selected = (CmxuNotifyTarget.NotifySelectedInfo*)((byte*)target + 4);
        NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)selected);
    }

    /// <summary>
    /// The window handle is the entry's first field.
    /// </summary>
    internal static unsafe HWND__** KeyOf(std.qb* value)
    {
        return (HWND__**)value;
    }

    internal static unsafe std.qc* Forward(std.qc* value)
    {
        return value;
    }

    internal static unsafe void DestroyValue(std.qp* allocator, std.qc* target)
    {
        NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)target + 4));
    }

    internal static unsafe HWND__** KeyOf(std.qc* value)
    {
        return (HWND__**)value;
    }

    /// <summary>
    /// Copies one CmxuNotifyTarget pointer into target; a null target skips the copy. The placement
    /// delete runs only if the copy throws.
    /// </summary>
    internal static unsafe void ConstructValue(std.qe* allocator, CmxuNotifyTarget** target, CmxuNotifyTarget** source)
    {
        bool constructed = false;
        try
        {
            if (target != null)
            {
                *target = *source;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, (void*)target);
            }
        }
    }

    internal static unsafe std.ph* ConstructIteratorBase(std.ph* iterator)
    {
        ConstructIteratorBase((std.qx*)iterator);
        return iterator;
    }

    internal static unsafe std.pi* ConstructIteratorBase(std.pi* iterator)
    {
        ConstructIteratorBase((std.qy*)iterator);
        return iterator;
    }

    /// <summary>
    /// Builds the entry in place through ConstructPair, from the key at +0 of source and its info
    /// at +4.
    /// </summary>
    internal static unsafe void ConstructValue(std.qm* allocator, std.qb* target, std.qb* source)
    {
        bool constructed = false;
        try
        {
            if (target != null)
            {
                ConstructPair((std.qg*)target, (HWND__**)source, (CmxuNotifyTarget.NotifySelectedInfo*)((byte*)source + 4));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, (void*)target);
            }
        }
    }

    /// <summary>
    /// Copies the whole entry through CopyPair when target is not null.
    /// </summary>
    internal static unsafe void ConstructValue(std.qp* allocator, std.qc* target, std.qc* source)
    {
        bool constructed = false;
        try
        {
            if (target != null)
            {
                CopyPair(target, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, (void*)target);
            }
        }
    }

    internal static unsafe AFX_MSGMAP* GetHelpBaseMessageMap(CmxuItemHelpBase* window)
    {
        return GetHelpBaseThisMessageMap();
    }

    /// <summary>
    /// Returning 0 tells MFC the background was not erased here; the HelpWnd handler returns 1
    /// instead.
    /// </summary>
    internal static unsafe int HelpBaseOnEraseBackground(CmxuItemHelpBase* window, CDC* pDC)
    {
        return 0;
    }

    /// <summary>
    /// Forwards the notification to NotifyItem with the value at +120, but only when that value is
    /// non-zero.
    /// </summary>
    internal static unsafe void HelpBaseOnNotify(CmxuItemHelpBase* window, tagNMHDR* pNMHDR, int* pResult)
    {
        uint item = *(uint*)((byte*)window + 120);
        if (item != 0u)
        {
            NotifyItem(item);
        }
    }

    internal static unsafe void HelpBaseOnShowWindow(CmxuItemHelpBase* window, int bShow, uint nStatus)
    {
        Default((CWnd*)window);
    }

    /// <summary>
    /// Passes focus on to the value at +116 when it is non-zero; otherwise nothing is done.
    /// </summary>
    internal static unsafe void HelpBaseOnSetFocus(CmxuItemHelpBase* window, CWnd* pOldWnd)
    {
        uint focusWindow = *(uint*)((byte*)window + 116);
        if (focusWindow != 0u)
        {
            SetFocus(focusWindow);
        }
    }

    /// <summary>
    /// Hides the frame through HideHelpWindow without calling Default, so the default close
    /// handling does not run for this frame.
    /// </summary>
    internal static unsafe void FloatingFrameOnClose(CmxuItemHelpFloatingFrame* frame)
    {
        HideHelpWindow((CmxuItemHelpBase*)frame);
    }

    internal static unsafe void FloatingFrameOnActivateApp(CmxuItemHelpFloatingFrame* frame, int bActive, uint dwThreadID)
    {
        Default((CWnd*)frame);
    }

    internal static unsafe AFX_MSGMAP* GetHelpPaneMessageMap(CmxuItemHelpPane* pane)
    {
        return GetHelpPaneThisMessageMap();
    }

    /// <summary>
    /// Passes the owning help window stored at +132, together with this pane, to OnPaneSelected.
    /// OnPaneSelected compares the pane pointer to decide which half was clicked.
    /// </summary>
    internal static unsafe void HelpPaneOnNotify(CmxuItemHelpPane* pane, tagNMHDR* pNMHDR, int* pResult)
    {
        OnPaneSelected(*(CmxuItemHelpWnd**)((byte*)pane + 132), pane);
    }

    internal static unsafe AFX_MSGMAP* GetHelpWndMessageMap(CmxuItemHelpWnd* window)
    {
        return GetHelpWndThisMessageMap();
    }

    /// <summary>
    /// Copies every field of the help record. That covers six strings at +0, +36, +72, +108, +140
    /// and +172, each taken whole (offset 0, count uint.MaxValue) and each followed by an int 28
    /// bytes after its start. It also copies the bytes at +32, +68, +69 and +104. Returns target so
    /// calls can chain.
    /// </summary>
    internal static unsafe CmxuHelpInfo* AssignHelpInfo(CmxuHelpInfo* target, CmxuHelpInfo* source)
    {
        Assign((std.wstring*)target, (std.wstring*)source, 0u, uint.MaxValue);
        *(int*)((byte*)target + 28) = *(int*)((byte*)source + 28);
        *((byte*)target + 32) = *((byte*)source + 32);
        Assign((std.wstring*)((byte*)target + 36), (std.wstring*)((byte*)source + 36), 0u, uint.MaxValue);
        *(int*)((byte*)target + 64) = *(int*)((byte*)source + 64);
        *((byte*)target + 68) = *((byte*)source + 68);
        *((byte*)target + 69) = *((byte*)source + 69);
        Assign((std.wstring*)((byte*)target + 72), (std.wstring*)((byte*)source + 72), 0u, uint.MaxValue);
        *(int*)((byte*)target + 100) = *(int*)((byte*)source + 100);
        *((byte*)target + 104) = *((byte*)source + 104);
        Assign((std.wstring*)((byte*)target + 108), (std.wstring*)((byte*)source + 108), 0u, uint.MaxValue);
        *(int*)((byte*)target + 136) = *(int*)((byte*)source + 136);
        Assign((std.wstring*)((byte*)target + 140), (std.wstring*)((byte*)source + 140), 0u, uint.MaxValue);
        *(int*)((byte*)target + 168) = *(int*)((byte*)source + 168);
        Assign((std.wstring*)((byte*)target + 172), (std.wstring*)((byte*)source + 172), 0u, uint.MaxValue);
        *(int*)((byte*)target + 200) = *(int*)((byte*)source + 200);
        return target;
    }

    /// <summary>
    /// Calls nest. Only the false call that brings the counter at +376 back to zero runs
    /// ShowEffectiveHelp, ShowEffectiveDetailedHelp and Repaint, in that order. An unmatched false
    /// call leaves the counter below zero, so later pairs never reach zero and never refresh.
    /// </summary>
    internal static unsafe void DeferUpdates(CmxuItemHelpWnd* window, [MarshalAs(UnmanagedType.U1)] bool defer)
    {
        if (defer)
        {
            *(int*)((byte*)window + 376) += 1;
        }
        else
        {
            *(int*)((byte*)window + 376) -= 1;
            if (*(int*)((byte*)window + 376) == 0)
            {
                ShowEffectiveHelp(window);
                ShowEffectiveDetailedHelp(window);
                Repaint(window);
            }
        }
    }

    /// <summary>
    /// Clears the help info at +172 when RefersTo returns false for the item's id in the collection
    /// at +152.
    /// </summary>
    internal static unsafe void ClearHelpIfItemNotSelected(CmxuItemHelpWnd* window, ItemReference* item)
    {
        if (!RefersTo((ItemReference*)((byte*)window + 152), *(int*)item))
        {
            ClearHelpInfo((CmxuHelpInfo*)((byte*)window + 172));
        }
    }

    /// <summary>
    /// Picks the effective general and detailed help strings the same way SetHelp does, and returns
    /// true only when both are non-empty. The int at +16 of a string is its non-empty test, so +52
    /// tests the string at +36 and +88 tests the one at +72. For general help, +36 wins if the byte
    /// at +69 is set or +36 is non-empty; otherwise +72 if non-empty, else +0. Detailed help uses
    /// +140, then +172, then +108.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCompleteHelp(CmxuItemHelpWnd* window)
    {
        byte* info = (byte*)window + 172;
        std.wstring* firstHelp;
        std.wstring* secondHelp;
        byte overridden = *(info + 69);
        if (overridden == 0 && *(int*)(info + 52) == 0)
        {
            if (*(int*)(info + 88) != 0)
            {
                firstHelp = (std.wstring*)(info + 72);
            }
            else
            {
                firstHelp = (std.wstring*)info;
            }
        }
        else
        {
            firstHelp = (std.wstring*)(info + 36);
        }
        // Example: with +36 and +72 empty and +0 holding text, +0 is selected. If only +108 holds
        // detailed text, the detailed choice is +108 and the result is true.
        if (*(int*)((byte*)firstHelp + 16) != 0)
        {
            if (overridden == 0 && *(int*)(info + 156) == 0)
            {
                if (*(int*)(info + 188) != 0)
                {
                    secondHelp = (std.wstring*)(info + 172);
                }
                else
                {
                    secondHelp = (std.wstring*)(info + 108);
                }
            }
            else
            {
                secondHelp = (std.wstring*)(info + 140);
            }
            if (*(int*)((byte*)secondHelp + 16) != 0)
            {
                return true;
            }
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsEitherPaneDetached(CmxuItemHelpWnd* window)
    {
        // When PanesCanDetach() returns false, this always reports false whatever the pane bytes
        // hold.
        if (!PanesCanDetach())
        {
            return false;
        }
        // These are the same two bytes that OnPaneSelected requires to be zero before it does
        // anything.
        return *((byte*)window + 129) != 0 || *((byte*)window + 145) != 0;
    }

    /// <summary>
    /// Repaint runs after the default size handling, not before it.
    /// </summary>
    internal static unsafe void HelpWndOnSize(CmxuItemHelpWnd* window, uint nType, int cx, int cy)
    {
        Default((CWnd*)window);
        Repaint(window);
    }

    /// <summary>
    /// Returning non-zero tells MFC the background counts as erased.
    /// </summary>
    internal static unsafe int HelpWndOnEraseBackground(CmxuItemHelpWnd* window, CDC* pDC)
    {
        return 1;
    }

    internal static unsafe void HelpWndOnShowWindow(CmxuItemHelpWnd* window, int bShow, uint nStatus)
    {
        Default((CWnd*)window);
    }

    /// <summary>
    /// Acts only when the bytes at +129 and +145 are both zero and HasCompleteHelp is true. The
    /// pane at +120 is the first and +136 the second; the bytes at +128 and +144 record which is
    /// shown, and showing one clears the other. When neither is shown before the toggle, the
    /// current share from GetPaneShare is first saved at +160 for later restoring.
    /// </summary>
    internal static unsafe void OnPaneSelected(CmxuItemHelpWnd* window, CmxuItemHelpPane* pane)
    {
        byte* self = (byte*)window;
        if (*(self + 129) == 0 && *(self + 145) == 0 && HasCompleteHelp(window))
        {
            if (*(self + 144) == 0 && *(self + 128) == 0)
            {
                *(double*)(self + 160) = GetPaneShare(*(int*)(self + 148), 0);
            }
            CmxuItemHelpPane* secondPane = *(CmxuItemHelpPane**)(self + 136);
            if (pane == secondPane)
            {
                // Clicking the second pane flips +144. For example, 0 becomes 1 and forces +128 to
                // 0, while 1 becomes 0 and leaves +128 unchanged.
                byte secondShown = (byte)(*(self + 144) == 0 ? 1 : 0);
                *(self + 144) = secondShown;
                if (secondShown != 0)
                {
                    *(self + 128) = 0;
                }
            }
            else
            {
                byte firstShown = (byte)(*(self + 128) == 0 ? 1 : 0);
                *(self + 128) = firstShown;
                if (firstShown != 0)
                {
                    *(self + 144) = 0;
                }
            }
            SetArrowDirection(secondPane, *(self + 144) != 0, true);
            SetArrowDirection(*(CmxuItemHelpPane**)(self + 120), *(self + 128) != 0, true);
            byte firstVisible = *(self + 128);
            bool anyShown = firstVisible != 0 || *(self + 144) != 0;
            // anyShown goes to both calls, so each pane receives both its own state and whether
            // any pane is shown.
            SetPaneState(*(int*)(self + 148), 0, firstVisible != 0, anyShown, false);
            SetPaneState(*(int*)(self + 148), 1, *(self + 144) != 0, anyShown, false);
            if (!anyShown)
            {
                CWnd* firstWindow = *(CWnd**)(self + 120);
                HWND__* firstHandle;
                if (firstWindow == null)
                {
                    firstHandle = null;
                }
                else
                {
                    firstHandle = *(HWND__**)((byte*)firstWindow + 32);
                }
                // With no pane shown, the saved share is restored: a saved 0.4 gives the first
                // pane 0.4 and the second 1 - 0.4 = 0.6. Only the second call passes true as its
                // last argument.
                SetPaneShare(*(int*)(self + 148), firstHandle, 100d, *(double*)(self + 160), false);
                CWnd* secondWindow = *(CWnd**)(self + 136);
                HWND__* secondHandle;
                if (secondWindow == null)
                {
                    secondHandle = null;
                }
                else
                {
                    secondHandle = *(HWND__**)((byte*)secondWindow + 32);
                }
                SetPaneShare(*(int*)(self + 148), secondHandle, 100d, 1d - *(double*)(self + 160), true);
            }
            else
            {
                // Index 0 is the first pane and 1 the second, the same numbering as the
                // SetPaneState calls above.
                int index = 0;
                if (*(self + 144) != 0)
                {
                    index = 1;
                }
                // SingleOutPane receives the index of whichever pane is now shown.
                SingleOutPane(*(int*)(self + 148), index, 27, true);
            }
        }
    }

    internal static unsafe CmxuViewWithHelp* ConstructViewWithHelp(CmxuViewWithHelp* view, [MarshalAs(UnmanagedType.U1)] bool showHelp)
    {
        *(bool*)view = showHelp;
        *(int*)((byte*)view + 4) = 0;
        *(int*)((byte*)view + 8) = 0;
        *(int*)((byte*)view + 12) = 0;
        *(int*)((byte*)view + 16) = 180;
        return view;
    }

    internal static unsafe void DestroyViewWithHelp(CmxuViewWithHelp* view)
    {
    }

    /// <summary>
    /// Stores new help text and reports whether the effective help changed. A detailed type writes
    /// the string at +108 and the context id at +136. Any other type writes +0 and +28, and sets
    /// the byte at +32 to 1 only for mxHelpTypeDefault. Before storing, the currently effective
    /// string, chosen as in HasCompleteHelp, is compared with the new one, and the effective
    /// context id with the new id.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SetHelp(CmxuHelpInfo* info, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
    {
        byte* self = (byte*)info;
        bool changed;
        if (helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDetailed)
        {
            bool unchanged = false;
            // An empty help string skips the comparison and always reports a change. Example:
            // effective text equal to the new text with the same context id returns false, while a
            // different id returns true.
            if (*(int*)((byte*)help + 16) != 0)
            {
                std.wstring* current;
                if (*(self + 69) == 0 && *(int*)(self + 156) == 0)
                {
                    if (*(int*)(self + 188) != 0)
                    {
                        current = (std.wstring*)(self + 172);
                    }
                    else
                    {
                        current = (std.wstring*)(self + 108);
                    }
                }
                else
                {
                    current = (std.wstring*)(self + 140);
                }
                unchanged = StringsEqual(current, help) && EffectiveDetailedHelpContextID(info) == helpContextID;
            }
            changed = !unchanged;
            // The assignment happens whether or not changed is true, so the stored value at +108
            // always matches the latest call.
            Assign((std.wstring*)(self + 108), help, 0u, uint.MaxValue);
            *(int*)(self + 136) = (int)helpContextID;
        }
        else
        {
            bool unchanged = false;
            if (*(int*)((byte*)help + 16) != 0)
            {
                std.wstring* current;
                if (*(self + 69) == 0 && *(int*)(self + 52) == 0)
                {
                    if (*(int*)(self + 88) != 0)
                    {
                        current = (std.wstring*)(self + 72);
                    }
                    else
                    {
                        current = (std.wstring*)self;
                    }
                }
                else
                {
                    current = (std.wstring*)(self + 36);
                }
                unchanged = StringsEqual(current, help) && EffectiveHelpContextID(info) == helpContextID;
            }
            changed = !unchanged;
            Assign((std.wstring*)self, help, 0u, uint.MaxValue);
            *(int*)(self + 28) = (int)helpContextID;
            int isDefault = helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDefault ? 1 : 0;
            *(sbyte*)(self + 32) = (sbyte)isDefault;
        }
        return changed;
    }
}
