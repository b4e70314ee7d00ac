// Stand-in for the tray-icon library's Interop types that iep_app uses (see TaskbarIcon.cs).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public struct Point
    {
        public int X;
        public int Y;
    }

    public class AppBarInfo
    {
        public enum ScreenEdge
        {
            Undefined = -1,
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3,
        }
    }

    internal static class WinApi
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr window);
    }

    public static class TrayInfo
    {
        /// <summary>Device pixels per 96-DPI unit of the primary screen.</summary>
        internal static double DpiScale()
        {
            PropertyInfo dpi = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            return dpi == null ? 1.0 : (int)dpi.GetValue(null, null) / 96.0;
        }

        /// <summary>The callers' points are already in device pixels, so they pass unchanged.</summary>
        public static Point GetDeviceCoordinates(Point point)
        {
            return point;
        }
    }
}
