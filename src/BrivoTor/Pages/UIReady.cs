using System.Diagnostics;
using Microsoft.UI.Dispatching;

namespace BrivoTor.Pages;

/// <summary>
/// Thread check for page code that must run on the UI thread.
/// </summary>
internal static class UIReady
{
    /// <summary>
    /// Asserts in debug builds that the caller runs on a thread with a dispatcher queue, the UI thread.
    /// </summary>
    public static void AssertUIThread() => Debug.Assert(DispatcherQueue.GetForCurrentThread() is not null);
}
