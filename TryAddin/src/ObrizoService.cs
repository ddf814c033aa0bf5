using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TryAddin
{
    class ObrizoService
    {
        private const int VK_ESCAPE = 0x1B;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// The installed suite's version: the name of its key under HKLM\SOFTWARE\Renrilix\Obrizo
        /// (the newest when there are several), "" when the suite is not installed.
        /// </summary>
        public static string GetObrizoVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Renrilix\\Obrizo"))
            {
                if (key == null)
                    return "";
                return key.GetSubKeyNames().OrderBy(name => name, StringComparer.OrdinalIgnoreCase).LastOrDefault() ?? "";
            }
        }

        /// <summary>
        /// True while Esc is held down and the window is the one in the foreground.
        /// </summary>
        public static bool CheckEscapePressed(IntPtr hwnd)
        {
            return Ribbon1.GetForegroundWindow() == hwnd && (GetAsyncKeyState(VK_ESCAPE) & 0x8000) != 0;
        }
    }
}
