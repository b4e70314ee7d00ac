using System;
using System.Runtime.InteropServices;

namespace iep_interop_main
{
	/// <summary>
	/// The Windows location device. Used on an STA thread and disposed after each use.
	/// </summary>
	public class IepFunctionLocation : IDisposable
	{
		/// <summary>
		/// 0 when a fix came within timeout_ms. tip is set when location access is denied, so the
		/// caller can ask for permission.
		/// </summary>
		public int WaitForLocationReport(int timeout_ms, ref double latitude, ref double longitude,
			[MarshalAs(UnmanagedType.U1)] ref bool tip)
		{
			int result = CNET.WaitForLocationReport(timeout_ms, ref latitude, ref longitude, ref tip);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Shows the permission prompt over hwnd; 0 = granted.
		/// </summary>
		public int RequestPermissions(IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool modal)
		{
			int result = CNET.RequestPermissions(hwnd, modal);
			GC.KeepAlive(this);
			return result;
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
