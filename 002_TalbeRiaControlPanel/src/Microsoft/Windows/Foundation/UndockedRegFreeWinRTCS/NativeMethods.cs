/*
 * Declares one native entry point in Microsoft.WindowsAppRuntime.dll and returns its int result to
 * callers unchanged.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
  [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
  internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
