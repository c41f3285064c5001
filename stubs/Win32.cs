// Stand-in for Windows: a table of windows with their owning threads, sent and posted messages
// with a per-thread queue, kernel events and handles, focus, cursors and BSTR lengths.
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Keeps a table of windows keyed by handle, each with its owning thread and message map. Sent
/// messages dispatch at once through AfxWndProc, while posted ones wait in a per-thread queue until
/// PumpMessages runs on that thread.
/// </summary>
internal struct HWND__ { }

internal struct HICON__ { }

internal struct tagMSG { internal int hwnd; internal uint message; internal uint wParam; internal int lParam; }

internal struct tagPOINT { internal int x; internal int y; }

internal struct tagRECT { internal int left; internal int top; internal int right; internal int bottom; }

internal struct tagWINDOWPOS { internal int hwnd; internal int hwndInsertAfter; internal int x; internal int y; internal int cx; internal int cy; internal uint flags; }

internal struct tagNMHDR { internal int hwndFrom; internal uint idFrom; internal uint code; }

internal unsafe partial class Module1
{
    internal sealed class Window
    {
        internal uint ThreadId;
        internal CWnd* Object;
        internal AFX_MSGMAP* MessageMap;
        internal tagPOINT Origin;
        internal bool Visible;
        internal bool Invalidated;
    }

    internal static readonly Dictionary<int, Window> windows = new Dictionary<int, Window>();
    internal static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
    private static readonly Dictionary<uint, Queue<tagMSG>> postedMessages = new Dictionary<uint, Queue<tagMSG>>();
    private static readonly List<string> windowMessages = new List<string>();
    private static int lastHandle = 0x1000;
    internal static int focusWindow;
    internal static int cursor;

    private static Window WindowOf(int hwnd)
    {
        lock (windows)
        {
            return windows.TryGetValue(hwnd, out Window window) ? window : null;
        }
    }

    /// <summary>
    /// A visible window owned by the calling thread, at the given screen origin, dispatching
    /// through map to the CWnd attached to it.
    /// </summary>
    internal static HWND__* CreateWindow(CWnd* owner, AFX_MSGMAP* map, int x, int y)
    {
        int hwnd = Interlocked.Add(ref lastHandle, 4);
        lock (windows)
        {
            windows[hwnd] = new Window { ThreadId = GetCurrentThreadId(), MessageMap = map, Origin = new tagPOINT { x = x, y = y }, Visible = true };
        }
        Attach(owner, (HWND__*)hwnd);
        return (HWND__*)hwnd;
    }

    internal static uint GetCurrentThreadId()
    {
        return (uint)Thread.CurrentThread.ManagedThreadId;
    }

    internal static uint GetWindowThreadProcessId(HWND__* hwnd, int processId)
    {
        // The processId argument is ignored, whereas Windows writes the owning process id through
        // it.
        return WindowOf((int)hwnd)?.ThreadId ?? 0u;
    }

    internal static int SendMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
    {
        Window window = WindowOf((int)hwnd);
        if (window == null || window.Object == null)
        {
            return 0;
        }
        // Runs the handler on the calling thread even when another thread owns the window, unlike
        // Windows, which dispatches on the owning thread.
        return AfxWndProc(window.Object, window.MessageMap, message, wParam, lParam);
    }

    internal static int SendMessageW(HWND__* hwnd, uint message, uint wParam, void* lParam)
    {
        return SendMessageW(hwnd, message, wParam, (int)lParam);
    }

    /// <summary>
    /// Queues the message for the window's thread; PumpMessages on that thread delivers it.
    /// </summary>
    internal static int PostMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
    {
        Window window = WindowOf((int)hwnd);
        if (window == null)
        {
            return 0;
        }
        lock (postedMessages)
        {
            if (!postedMessages.TryGetValue(window.ThreadId, out Queue<tagMSG> queue))
            {
                postedMessages[window.ThreadId] = queue = new Queue<tagMSG>();
            }
            queue.Enqueue(new tagMSG { hwnd = (int)hwnd, message = message, wParam = wParam, lParam = lParam });
        }
        return 1;
    }

    internal static int PostMessageW(HWND__* hwnd, uint message, uint wParam, void* lParam)
    {
        return PostMessageW(hwnd, message, wParam, (int)lParam);
    }

    /// <summary>
    /// Delivers the messages posted to the calling thread's windows; returns how many.
    /// </summary>
    internal static int PumpMessages()
    {
        int count = 0;
        while (true)
        {
            tagMSG message;
            lock (postedMessages)
            {
                if (!postedMessages.TryGetValue(GetCurrentThreadId(), out Queue<tagMSG> queue) || queue.Count == 0)
                {
                    return count;
                }
                message = queue.Dequeue();
            }
            SendMessageW((HWND__*)message.hwnd, message.message, message.wParam, message.lParam);
            count++;
        }
    }

    private static int NewHandle(object value)
    {
        int handle = Interlocked.Add(ref lastHandle, 4);
        lock (handles)
        {
            handles[handle] = value;
        }
        return handle;
    }

    internal static int CreateEventW(int attributes, int manualReset, int initialState, int name)
    {
        // Attributes and name are ignored, so same-named events are not shared as in Windows.
        return NewHandle(new EventWaitHandle(initialState != 0, manualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset));
    }

    internal static int SetEvent(int handle)
    {
        lock (handles)
        {
            // An unknown handle throws KeyNotFoundException here, where Windows returns 0.
            return ((EventWaitHandle)handles[handle]).Set() ? 1 : 0;
        }
    }

    internal static int CloseHandle(int handle)
    {
        lock (handles)
        {
            (handles[handle] as IDisposable)?.Dispose();
            return handles.Remove(handle) ? 1 : 0;
        }
    }

    internal static int InterlockedDecrement(int* addend)
    {
        return Interlocked.Decrement(ref *addend);
    }

    /// <summary>
    /// The pseudo handles: -1 for the current process, -2 for the current thread.
    /// </summary>
    internal static void* GetCurrentProcess()
    {
        return (void*)-1;
    }

    internal static void* GetCurrentThread()
    {
        return (void*)-2;
    }

    /// <summary>
    /// Writes a new handle to what the source handle names; the current thread's pseudo handle
    /// becomes a real handle of the calling thread.
    /// </summary>
    internal static int DuplicateHandle(void* sourceProcess, void* source, void* targetProcess, int target, uint access, int inherit, uint options)
    {
        object value;
        if (source == GetCurrentThread())
        {
            value = Thread.CurrentThread;
        }
        else
        {
            lock (handles)
            {
                value = handles[(int)source];
            }
        }
        *(int*)target = NewHandle(value);
        return 1;
    }

    internal static int SetFocus(uint hwnd)
    {
        return Interlocked.Exchange(ref focusWindow, (int)hwnd);
    }

    internal static int ScreenToClient(int hwnd, tagPOINT* point)
    {
        Window window = WindowOf(hwnd);
        if (window == null)
        {
            return 0;
        }
        point->x -= window.Origin.x;
        point->y -= window.Origin.y;
        return 1;
    }

    /// <summary>
    /// System cursors are their own handles.
    /// </summary>
    internal static int LoadCursorW(int instance, int cursorName)
    {
        return cursorName;
    }

    internal static int SetCursor(int newCursor)
    {
        return Interlocked.Exchange(ref cursor, newCursor);
    }

    internal static int InvalidateRect(HWND__* hwnd, tagRECT* rect, int erase)
    {
        Window window = WindowOf((int)hwnd);
        if (window == null)
        {
            return 0;
        }
        window.Invalidated = true;
        return 1;
    }

    internal static int ShowWindow(HWND__* hwnd, int command)
    {
        Window window = WindowOf((int)hwnd);
        bool wasVisible = window != null && window.Visible;
        if (window != null)
        {
            window.Visible = command != 0;
        }
        return wasVisible ? 1 : 0;
    }

    /// <summary>
    /// Registered messages start at 0xC000; a name registered again gets the same message.
    /// </summary>
    internal static uint RegisterWindowMessageW(string name)
    {
        lock (windowMessages)
        {
            if (!windowMessages.Contains(name))
            {
                windowMessages.Add(name);
            }
            return 0xC000u + (uint)windowMessages.IndexOf(name);
        }
    }

    /// <summary>
    /// A BSTR's byte length stands in the 4 bytes before its characters.
    /// </summary>
    internal static uint SysStringLen(uint bstr)
    {
        // A zero bstr is read through here, where Windows returns 0 for a null BSTR.
        return *(uint*)(bstr - 4u) / 2u;
    }
}
