// Stand-in for the user32 bindings that Microsoft.Windows.CsWin32 generates (not served here):
// the two calls ZalveLix makes, through DllImport.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32
{
    public static class PInvoke
    {
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern HWND FindWindow(string? lpClassName, string? lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(HWND hWnd);
    }
}

namespace Windows.Win32.Foundation
{
    public readonly struct HWND
    {
        public readonly nint Value;

        public bool IsNull => Value == 0;
    }
}
