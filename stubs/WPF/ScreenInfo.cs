// Stands in for the maker's WPF library (replacement written for this project): the screen that shows a window.
namespace Selvinex.WPF
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;


	/// <summary>
	/// The screen (monitor) that shows a window, with its bounds in device-independent units.
	/// </summary>
	public class ScreenInfo
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left, Top, Right, Bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MONITORINFO
		{
			public int cbSize;
			public RECT rcMonitor;
			public RECT rcWork;
			public uint dwFlags;
		}

		private const uint MONITOR_DEFAULTTONEAREST = 2;

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

		[DllImport("user32.dll")]
		private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

		public Rect Bounds { get; private set; }

		private ScreenInfo(Rect bounds) {
			this.Bounds = bounds;
		}

		/// <summary>
		/// The monitor with the largest part of the window (the nearest one when it shows on
		/// none, the primary one before it has a handle), in the window's device-independent units.
		/// </summary>
		public static ScreenInfo FromWindow(Window window) {
			MONITORINFO info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };

			if (!GetMonitorInfo(MonitorFromWindow(new WindowInteropHelper(window).Handle, MONITOR_DEFAULTTONEAREST), ref info))
				return new ScreenInfo(new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));

			// Pixels to device-independent units at the window's DPI (96 DPI gives a scale of 1).
			DpiScale dpi = VisualTreeHelper.GetDpi(window);
			return new ScreenInfo(new Rect(info.rcMonitor.Left / dpi.DpiScaleX, info.rcMonitor.Top / dpi.DpiScaleY, (info.rcMonitor.Right - info.rcMonitor.Left) / dpi.DpiScaleX, (info.rcMonitor.Bottom - info.rcMonitor.Top) / dpi.DpiScaleY));
		}
	}
}
