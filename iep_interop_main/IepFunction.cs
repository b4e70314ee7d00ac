using System;
using System.Runtime.InteropServices;

namespace iep_interop_main
{
	/// <summary>
	/// The service, screen and hook calls of the native engine. The statics need no handle; the
	/// instance methods use the screen handle that IepFunctionInit or IepFunctionInitForScreen
	/// creates.
	/// </summary>
	public class IepFunction
	{
		unsafe private IepScreen* iep_screen;

		unsafe public IepFunction()
		{
			this.iep_screen = default;
		}

		unsafe public int IepFunctionInit()
		{
			this.iep_screen = CNET.CreateIepScreen();
			GC.KeepAlive(this);
			return 0;
		}

		/// <summary>
		/// The light init of a probe instance: only the screen handle. 0 = ok.
		/// </summary>
		unsafe public int IepFunctionInitForScreen()
		{
			this.iep_screen = CNET.CreateIepScreen();
			GC.KeepAlive(this);
			return this.iep_screen == null ? 1 : 0;
		}

		/// <summary>
		/// Initialises the hook library; FinalMadCHook undoes it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool InitMadCHook()
		{
			return CNET.InitMadCHook();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool FinalMadCHook()
		{
			return CNET.FinalMadCHook();
		}

		/// <summary>
		/// The MAC of this machine used as the telemetry id; null when none is found.
		/// </summary>
		unsafe static public string GetMacAddress()
		{
			return CNET.GetMacAddress();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool StartIepService()
		{
			return CNET.StartIepService();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool IsIepKbmonRunning()
		{
			return CNET.IsIepKbmonRunning();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SendRestartKbmonMessage()
		{
			return CNET.SendRestartKbmonMessage();
		}

		/// <summary>
		/// Switches protection on or off in the service and kbmon.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SendControlEyeProtectMessage([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			return CNET.SendControlEyeProtectMessage(enable);
		}

		/// <summary>
		/// Tells the service that the settings changed and must be read again.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SendSettingUpdateMessage()
		{
			return CNET.SendSettingUpdateMessage();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SendSetBrightMessage(uint brightness)
		{
			return CNET.SendSetBrightMessage(brightness);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SendSetColorFilterMessage([MarshalAs(UnmanagedType.U1)] bool on)
		{
			return CNET.SendSetColorFilterMessage(on);
		}

		/// <summary>
		/// 0 when done; otherwise a Win32 code (5 while iep_service does the same), which the caller retries on.
		/// </summary>
		unsafe static public int OpenColorFilter()
		{
			return CNET.OpenColorFilter();
		}

		unsafe static public int CloseColorFilter()
		{
			return CNET.CloseColorFilter();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool IsAmbientLightSensorAvailable()
		{
			return CNET.IsAmbientLightSensorAvailable();
		}

		/// <summary>
		/// True when the ambient flag lives in Windows adaptive brightness instead of the app's settings.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool IsSystemAdaptBrightUsed()
		{
			return CNET.IsSystemAdaptBrightUsed();
		}

		/// <summary>
		/// Windows adaptive brightness, not the app setting of the same name.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool IsEnableAmbientLightDetect()
		{
			return CNET.IsEnableSystemAdaptBright();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool SetEnableAmbientLightDetect([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			return CNET.SetEnableSystemAdaptBright(enable);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool GetDefaultEnableAmbientLightDetect()
		{
			return CNET.GetDefaultEnableSystemAdaptBright();
		}

		unsafe static public int GetMinColorTemperature()
		{
			return CNET.GetMinColorTemperature();
		}

		unsafe static public int GetMaxColorTemperature()
		{
			return CNET.GetMaxColorTemperature();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool RefreshPhysicalMonitor()
		{
			bool result = CNET.RefreshPhysicalMonitor(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// How well the screen can be controlled; below 1 means broken.
		/// </summary>
		unsafe public int TestScreenScore()
		{
			int result = CNET.TestScreenScore(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Waits up to timeout_ms for the machine-wide mutex that serialises screen writes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool AcquireUpdateScreenMutex(int timeout_ms)
		{
			bool result = CNET.AcquireUpdateScreenMutex(this.iep_screen, timeout_ms);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool CheckDefaultScreenSettingRecord()
		{
			bool result = CNET.CheckDefaultScreenSettingRecord(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool InitDefaultScreenSettingRecord()
		{
			bool result = CNET.InitDefaultScreenSettingRecord(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SaveCurrentBright()
		{
			bool result = CNET.SaveCurrentBright(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SaveCurrentColorTemperature()
		{
			bool result = CNET.SaveCurrentColorTemperature(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SaveCurrentContrastRatio()
		{
			bool result = CNET.SaveCurrentContrastRatio(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SaveCurrentGammaRamp()
		{
			bool result = CNET.SaveCurrentGammaRamp(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool RestoreBright()
		{
			bool result = CNET.RestoreBright(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool RestoreColorTemperature()
		{
			bool result = CNET.RestoreColorTemperature(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool RestoreContrastRatio()
		{
			bool result = CNET.RestoreContrastRatio(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool RestoreGammaRamp()
		{
			bool result = CNET.RestoreGammaRamp(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Returns to the default record; false when there is none.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool ResetColorTemperature()
		{
			bool result = CNET.ResetColorTemperature(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool ResetContrastRatio()
		{
			bool result = CNET.ResetContrastRatio(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Resets the gamma ramp.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool ResetScreen()
		{
			bool result = CNET.ResetScreen(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool ResetBrightness()
		{
			bool result = CNET.ResetBrightness(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Applied at once.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetBrightness(int brightness)
		{
			bool result = CNET.SetBrightness(this.iep_screen, brightness);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Staged until UpdateScreen.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetColorTemperature(int color_temperature)
		{
			bool result = CNET.SetColorTemperature(this.iep_screen, color_temperature);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Staged until UpdateScreen.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetContrastRatio(int contrast_ratio)
		{
			bool result = CNET.SetContrastRatio(this.iep_screen, contrast_ratio);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool UpdateScreen()
		{
			bool result = CNET.UpdateScreen(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableColorTemperature()
		{
			bool result = CNET.IsEnableColorTemperature(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableContrast()
		{
			bool result = CNET.IsEnableContrast(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The newest queued brightness; uint.MaxValue when there is none.
		/// </summary>
		unsafe public uint GetBrightQueueBack()
		{
			uint result = CNET.GetBrightQueueBack(this.iep_screen);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public void ReleaseUpdateScreenMutex()
		{
			CNET.ReleaseUpdateScreenMutex(this.iep_screen);
			GC.KeepAlive(this);
		}

		unsafe public void ClearBrightQueue()
		{
			CNET.ClearBrightQueue(this.iep_screen);
			GC.KeepAlive(this);
		}

		unsafe public void RaiseApplyDefaultEvent()
		{
			CNET.RaiseApplyDefaultEvent(this.iep_screen);
			GC.KeepAlive(this);
		}
	}
}
