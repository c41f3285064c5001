using System.Runtime.InteropServices;

/// <summary>
/// Notification target. Every dispatch starts with a 12-byte header, then the 52-byte item id
/// at +12 and its arguments from +64.
/// </summary>
internal struct CmxuNotifyTarget
{
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct BaseDispatch
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 68)]
    internal struct NotifyDelayedSelectedDispatch
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 76)]
    internal struct NotifyUpdateUIDispatch
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 84)]
    internal struct NotifyUpdateItemViewsDispatch
    {
    }

    /// <summary>
    /// Help type at +68, the help string at +72 and its context id at +100.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 104)]
    internal struct NotifySetActiveHelpDispatch
    {
    }

    /// <summary>
    /// View id at +64, help type at +88, the help string at +92 and its context id at +120.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 124)]
    internal struct NotifySetActiveViewHelpDispatch
    {
    }

    /// <summary>
    /// The item id at 0, then an int at +52.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct NotifySelectedInfo
    {
    }
}

/// <summary>
/// Six strings at 0, 36, 72, 108, 140 and 172, each followed by its context id at +28; flag bytes
/// at +32, +68, +69 and +104.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 204)]
internal struct CmxuHelpInfo
{
}

/// <summary>
/// A CWnd (HWND at +32) with the focus window at +116 and the notified item at +120.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 124)]
internal struct CmxuItemHelpBase
{
}

[StructLayout(LayoutKind.Sequential, Size = 124)]
internal struct CmxuItemHelpFloatingFrame
{
}

/// <summary>
/// A help base with the owning window at +132, its text at +136 and its arrow byte at +164 (1
/// when the arrow points down).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 168)]
internal struct CmxuItemHelpPane
{
}

/// <summary>
/// Panes at +120 and +136, each followed by its singled-out byte (+128, +144) and detached byte
/// (+129, +145); splitter at +148, item at +152, saved ratio at +160, help info at +172 and the
/// defer counter at +376.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 380)]
internal struct CmxuItemHelpWnd
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct CmxuViewWithHelp
{
}

/// <summary>
/// A CWnd (HWND at +32) holding the GC handle of its frame control at +340 and its delegate map
/// at +344.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 740)]
internal struct CmxuExplorerFrame
{
    [StructLayout(LayoutKind.Sequential, Size = 52)]
    internal struct ItemViewInfo
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 52)]
    internal struct StatusBarTextInfo
    {
    }

    /// <summary>
    /// The message at 0, an event at 4, the result byte at 8 and the reference count at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct PretranslateMsgInfo
    {
    }

    /// <summary>
    /// Forwards each event of the frame control to its handler with the frame it was made for.
    /// </summary>
    internal unsafe class delegate_proxy_type
    {
        private readonly CmxuExplorerFrame* m_p_native_target;

        internal delegate_proxy_type(CmxuExplorerFrame* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        internal void OnHandleRecreated(object sender, System.EventArgs args) => Module1.OnHandleRecreated(m_p_native_target, sender, args);

        internal void OnMenuOpened(object sender, System.EventArgs args) => Module1.OnMenuOpened(m_p_native_target, sender, args);

        internal void OnMenuClosed(object sender, System.EventArgs args) => Module1.OnMenuClosed(m_p_native_target, sender, args);

        internal void OnToolClicked(object sender, System.EventArgs args) => Module1.OnToolClicked(m_p_native_target, sender, args);

        internal void OnViewClosed(object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args) => Module1.OnViewClosed(m_p_native_target, sender, args);

        internal void OnLayoutChanged(object sender, System.EventArgs args) => Module1.OnLayoutChanged(m_p_native_target, sender, args);

        internal void OnViewActivated(object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args) => Module1.OnViewActivated(m_p_native_target, sender, args);
    }
}

/// <summary>
/// A view id: a Guid at 0 and an int at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct _mxViewID
{
}

internal enum __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016
{
    mxHelpTypeDefault = 0,
    mxHelpTypeDetailed = 1
}

internal enum __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031
{
    mxToolTipImageNone = 0,
    mxToolTipImageIcon = 4
}

internal struct ImxItemUI
{
}
