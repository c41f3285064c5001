/*
 * Exercises the Module1 container helpers on raw memory built by hand in the 32-bit layouts that
 * stubs/Std.cs describes: vectors as first, last and end pointers at +0, +4 and +8, deques as
 * counters at +8 to +16, and trees as a head sentinel at +4. Results are read back through pointer
 * offsets. Every block comes from @new, so comparing liveBlocks before and after a call counts the
 * frees it made, net of any allocations. The tests also cover aliasing cases, such as a push whose
 * argument lies inside the vector's own buffer, and overlapping copies.
 */
using Xunit;
using static Module1;

public unsafe class ContainerTests
{
    /// <summary>
    /// Wraps a call under test as (target, argument) so that BlocksFreed can measure the blocks
    /// freed by any helper, whatever its parameter types.
    /// </summary>
    delegate void Operation(void* target, void* argument);

    delegate void* Cloner(byte* source);

    static byte* Block(int size) => (byte*)@new((uint)size);

    static int ReadInt(void* block, int offset) => *(int*)((byte*)block + offset);

    static int[] ReadInts(void* block, int count)
    {
        var values = new int[count];
        for (int i = 0; i < count; i++)
        {
            values[i] = ((int*)block)[i];
        }
        return values;
    }

    /// <summary>
    /// The element count is the byte distance from first to last divided by 4, so a vector whose
    /// pointers are both null gives an empty array.
    /// </summary>
    static int[] Elements(void* vector) => ReadInts(*(int**)vector, (ReadInt(vector, 4) - ReadInt(vector, 0)) / 4);

    /// <summary>
    /// Captures the live block count together with the vector's three pointers, so a single
    /// assertion can check both the free and the pointers left behind.
    /// </summary>
    static int[] LiveBlocksAndPointers(void* vector) => new[] { liveBlocks, ReadInt(vector, 0), ReadInt(vector, 4), ReadInt(vector, 8) };

    /// <summary>
    /// Builds a 12-byte vector holding the given windows in a buffer of the given capacity, so that
    /// a later assignment either fits in place or must reallocate.
    /// </summary>
    static std.si* WindowVector(int capacity, params int[] windows)
    {
        int* vector = (int*)Block(12);
        int* first = (int*)Block(capacity * 4);
        for (int i = 0; i < windows.Length; i++)
        {
            first[i] = windows[i];
        }
        vector[0] = (int)first;
        vector[1] = (int)(first + windows.Length);
        vector[2] = (int)(first + capacity);
        return (std.si*)vector;
    }

    /// <summary>
    /// Byte i holds i * 7 + 1 (truncated to a byte), so a clone that drops or shifts any byte
    /// breaks the comparison.
    /// </summary>
    static byte* Pattern(int size)
    {
        var block = Block(size);
        for (int i = 0; i < size; i++)
        {
            block[i] = (byte)(i * 7 + 1);
        }
        return block;
    }

    static void AssertCloneEqualsSource(int size, Cloner clone, int textOffset = 0, string text = null)
    {
        var source = Pattern(size);
        var sourceText = (std.wstring*)(source + textOffset);
        if (text != null)
        {
            *sourceText = default;
            Make.Text(sourceText, text);
        }
        var copy = (byte*)clone(source);
        // A string of 8 or more characters is stored through a pointer, not inline. With "eight
        // ch" (8 characters), the 4 pointer bytes are excluded from the byte comparison; the copy
        // must instead read back the same text from a different buffer.
        bool onHeap = text?.Length >= 8;
        for (int i = 12; i < size; i++)
        {
            if (!onHeap || i < textOffset || i >= textOffset + 4)
            {
                Assert.Equal(source[i], copy[i]);
            }
        }
        if (onHeap)
        {
            Assert.Equal(text, Make.Read((std.wstring*)(copy + textOffset)));
            Assert.NotEqual(ReadInt(source, textOffset), ReadInt(copy, textOffset));
        }
    }

    /// <summary>
    /// A tree object whose head points to a root with a left child (that has a right child) and
    /// a right child; the value vectors, if any, each own a 4-byte block.
    /// </summary>
    static byte* Tree(int nodeSize, int nilOffset, bool withVectors = false)
    {
        var tree = Block(12);
        byte* head = null;
        byte* Node(byte* left, byte* right)
        {
            var node = Block(nodeSize);
            for (int i = 12; i < nilOffset; i++)
            {
                node[i] = 17;
            }
            // The head is built first while head is still null, so only the four real nodes get a
            // block.
            if (withVectors && head != null)
            {
                *(byte**)(node + 12) = Block(4);
            }
            *(byte**)node = left;
            *(byte**)(node + 8) = right;
            return node;
        }
        head = Node(null, null);
        // The set nil byte marks the head as the sentinel where erasing stops; every leaf's child
        // pointers point back to it.
        head[nilOffset] = 1;
        *(byte**)(tree + 4) = head;
        *(byte**)(head + 4) = Node(Node(head, Node(head, head)), Node(head, head));
        return tree;
    }

    static int BlocksFreed(void* target, Operation operation, void* argument = null)
    {
        int before = liveBlocks;
        operation(target, argument);
        return before - liveBlocks;
    }

    static void AssertErasesEveryNode(int nodeSize, int nilOffset, Operation erase, bool withVectors = false)
    {
        var tree = Tree(nodeSize, nilOffset, withVectors);
        var head = *(byte**)(tree + 4);
        // Erasing from the head frees nothing because its nil byte is set. Erasing from the root
        // frees the 4 nodes, or 8 blocks when each node also owns a value block; the head itself
        // is never freed.
        Assert.Equal(0, BlocksFreed(tree, erase, head));
        Assert.Equal(withVectors ? 8 : 4, BlocksFreed(tree, erase, *(byte**)(head + 4)));
    }

    [Fact]
    public void ClonesEqualSources()
    {
        AssertCloneEqualsSource(68, source => CloneNotifyDelayedSelectedDispatch((CmxuNotifyTarget.NotifyDelayedSelectedDispatch*)source));
        AssertCloneEqualsSource(76, source => CloneNotifyUpdateUIDispatch((CmxuNotifyTarget.NotifyUpdateUIDispatch*)source));
        AssertCloneEqualsSource(84, source => CloneNotifyUpdateItemViewsDispatch((CmxuNotifyTarget.NotifyUpdateItemViewsDispatch*)source));
        AssertCloneEqualsSource(104, source => CloneNotifySetActiveHelpDispatch((CmxuNotifyTarget.NotifySetActiveHelpDispatch*)source), 72, "eight ch");
        AssertCloneEqualsSource(124, source => CloneNotifySetActiveViewHelpDispatch((CmxuNotifyTarget.NotifySetActiveViewHelpDispatch*)source), 92, "eight ch");
    }

    [Fact]
    public void DispatchVector()
    {
        var vector = (std.po*)Block(12);
        for (int dispatch = 11; dispatch < 40; dispatch += 11)
        {
            // The value of the local int serves as the dispatch pointer, so the vector receives
            // 11, 22 and 33.
            PushBackDispatch(vector, (CmxuNotifyTarget.BaseDispatch**)&dispatch);
        }
        var first = *(CmxuNotifyTarget.BaseDispatch***)vector;
        // Pushes a reference into the vector's own buffer; the expected trailing 11 requires the
        // value to survive any regrowth.
        PushBackDispatch(vector, first);
        Assert.Equal(new[] { 11, 22, 33, 11 }, Elements(vector));
        first = *(CmxuNotifyTarget.BaseDispatch***)vector;
        // The source range [first, first + 3) overlaps the destination first + 1. The expected
        // result 11, 11, 22, 33 and the returned end first + 4 require a copy that behaves like
        // memmove.
        Assert.True(first + 4 == CopyDispatches(vector, first, first + 3, first + 1));
        Assert.Equal(new[] { 11, 11, 22, 33 }, Elements(vector));
        int blocksBefore = liveBlocks;
        TidyDispatchVector(vector);
        TidyDispatchVector(vector);
        // The second tidy must free nothing more: after the first, the pointers are null and
        // exactly one buffer has been freed.
        Assert.Equal(new[] { blocksBefore - 1, 0, 0, 0 }, LiveBlocksAndPointers(vector));
    }

    [Fact]
    public void DequePopFront()
    {
        var popFronts = new Operation[] { (deque, _) => PopFront((std.pz*)deque), (deque, _) => PopFront((std.sq*)deque) };
        foreach (var popFront in popFronts)
        {
            // Holds map 0, map size 2, front offset 6 and count 3. Because the map is null, each
            // pop can only adjust the offset and the count.
            int* deque = stackalloc[] { 0, 0, 2, 6, 3 };
            popFront(deque, null);
            Assert.Equal(new[] { 7, 2 }, ReadInts(deque + 3, 2));
            popFront(deque, null);
            // The offset 7 + 1 = 8 wraps to 0 with a map size of 2.
            Assert.Equal(new[] { 0, 1 }, ReadInts(deque + 3, 2));
            deque[3] = 2;
            popFront(deque, null);
            // Popping the last element resets the offset to 0.
            Assert.Equal(new[] { 0, 0 }, ReadInts(deque + 3, 2));
            deque[3] = 5;
            popFront(deque, null);
            // Popping an empty deque leaves the offset and count as they were.
            Assert.Equal(new[] { 5, 0 }, ReadInts(deque + 3, 2));
        }
    }

    [Fact]
    public void TreesFreeEveryNode()
    {
        AssertErasesEveryNode(74, 73, (tree, root) => EraseSubtree((std.pt*)tree, (std.qn._Node*)root));
        AssertErasesEveryNode(70, 69, (tree, root) => EraseSubtree((std.pw*)tree, (std.qq._Node*)root));
        AssertErasesEveryNode(26, 25, (tree, root) => EraseSubtree((std.pr*)tree, (std.qj._Node*)root));
        AssertErasesEveryNode(66, 65, (tree, root) => EraseSubtree((std.sm*)tree, (std.tp._Node*)root));
        AssertErasesEveryNode(26, 25, (tree, root) => EraseSubtree((std.sr*)tree, (std.tx._Node*)root), true);
        // Destroying these maps frees the 4 nodes plus the head (5 blocks), and also each node's
        // value block (9 blocks). The sg map frees only its head, leaving its nodes allocated.
        Assert.Equal(5, BlocksFreed(Tree(42, 41), (tree, _) => DestroyMap((std.se*)tree)));
        Assert.Equal(9, BlocksFreed(Tree(26, 25, true), (tree, _) => DestroyMap((std.sf*)tree)));
        Assert.Equal(1, BlocksFreed(Tree(26, 25), (tree, _) => DestroyMap((std.sg*)tree)));
    }

    [Fact]
    public void WindowList()
    {
        var windowList = WindowVector(4, 1, 2, 3);
        int first = ReadInt(windowList, 0);
        AssignWindowVector(windowList, WindowVector(2, 7, 8));
        Assert.Equal(new[] { 7, 8 }, Elements(windowList));
        AssignWindowVector(windowList, WindowVector(3, 4, 5, 6));
        Assert.Equal(new[] { 4, 5, 6 }, Elements(windowList));
        AssignWindowVector(windowList, (std.si*)Block(12));
        Assert.Empty(Elements(windowList));
        // Self-assignment returns the target, and none of the assignments above (up to 3 elements
        // into capacity 4) replaced the original buffer.
        Assert.True(AssignWindowVector(windowList, windowList) == windowList);
        Assert.Equal(first, ReadInt(windowList, 0));
        var larger = WindowVector(5, 1, 2, 3, 4, 5);
        int blocksBefore = liveBlocks;
        AssignWindowVector(windowList, larger);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Elements(windowList));
        // Growing from capacity 4 to 5 elements allocates one buffer and frees the old one, so the
        // live block count is unchanged.
        Assert.Equal(blocksBefore, liveBlocks);
        windowList = WindowVector(2, 1, 2);
        // Pushes the vector's own first element while the vector is full at capacity 2, so the
        // value must be read before the buffer moves.
        PushBackWindow(windowList, (HWND__**)ReadInt(windowList, 0));
        int window = 9;
        PushBackWindow(windowList, (HWND__**)&window);
        Assert.Equal(new[] { 1, 2, 1, 9 }, Elements(windowList));
        blocksBefore = liveBlocks;
        DestroyVector((std.sj*)windowList);
        TidyWindowVector(windowList);
        // Together, the two calls free the buffer once and leave all three pointers null.
        Assert.Equal(new[] { blocksBefore - 1, 0, 0, 0 }, LiveBlocksAndPointers(windowList));
    }
}
