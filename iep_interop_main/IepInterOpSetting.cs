/*
 * Exposes a set of native settings through two pointers created by CNET. One pointer holds the
 * scalar, time, location and string settings; the other holds the scene list. The constructor
 * leaves both null, IepSettingInit creates them, the accessors pass them to the matching CNET
 * function, and Dispose destroys them and sets them back to null. Values are converted at this
 * boundary. Times of day travel as seconds since midnight and come back as TimePoint, durations
 * travel as whole seconds and come back as TimeSpan, and Location goes through an IepLocation
 * struct. After each native call, GC.KeepAlive keeps the instance reachable until that call has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace iep_interop_main
{
	public class IepInterOpSetting : IDisposable
	{
		/// <summary>
		/// Native settings pointer used by every scalar, time, location and string accessor. It is
		/// null from construction until IepSettingInit runs, and null again after Dispose.
		/// </summary>
		unsafe private IepSetting* iep_setting;
		/// <summary>
		/// Native scene pointer, read only by the scene methods (GetSceneList, GetScene,
		/// SceneSelected, DeleteScene, AddScene, ModifyScene). Its lifetime matches iep_setting.
		/// </summary>
		unsafe private IepSettingScene* iep_setting_scene;

		/// <summary>
		/// Allocates nothing native, so IepSettingInit must be called before any accessor other
		/// than the static IsPreInstall.
		/// </summary>
		unsafe public IepInterOpSetting()
		{
			this.iep_setting = default;
			this.iep_setting_scene = default;
		}

		/// <summary>
		/// Destroys each pointer only when it is non-null and then resets it to null. A second call
		/// therefore finds both null and destroys nothing, which makes repeated Dispose calls
		/// harmless.
		/// </summary>
		unsafe private void DestroyIepInterOpSetting()
		{
			if (this.iep_setting != null)
			{
				CNET.DestroyIepSetting(this.iep_setting);
				this.iep_setting = default;
			}

			if (this.iep_setting_scene != null)
			{
				CNET.DestroyIepSettingScene(this.iep_setting_scene);
				this.iep_setting_scene = default;
			}
		}

		/// <summary>
		/// Performs the same steps as DestroyIepInterOpSetting and is reached through
		/// Dispose(false), so both dispose paths release the same pointers in the same order.
		/// </summary>
		unsafe private void FinalizeIepInterOpSetting()
		{
			if (this.iep_setting != null)
			{
				CNET.DestroyIepSetting(this.iep_setting);
				this.iep_setting = default;
			}

			if (this.iep_setting_scene != null)
			{
				CNET.DestroyIepSettingScene(this.iep_setting_scene);
				this.iep_setting_scene = default;
			}
		}

		/// <summary>
		/// Creates both native handles. Every accessor below needs them, so this runs right after
		/// the constructor.
		/// </summary>
		unsafe public int IepSettingInit()
		{
			this.iep_setting = CNET.CreateIepSetting();
			this.iep_setting_scene = CNET.CreateIepSettingScene();
			GC.KeepAlive(this);
			// Returns 0 whatever the two Create calls return.
			return 0;
		}

		/// <summary>
		/// Getters return the native value unchanged. The paired GetDefault method asks the same
		/// pointer for the default, so a caller can compare the two to reset a value.
		/// </summary>
		unsafe public int GetDayTimeColorTemperature()
		{
			// The pointer is passed as it stands, so this call has a valid pointer only between
			// IepSettingInit and Dispose.
			int result = CNET.GetDayTimeColorTemperature(this.iep_setting);
			// Keeps this instance reachable until the native call above has returned. The same
			// step follows every instance call in this class.
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Every setter returns the native bool, marshalled as a single byte (U1). The int argument
		/// is passed through without a range check on this side.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDayTimeColorTemperature(int color_temp)
		{
			bool result = CNET.SetDayTimeColorTemperature(this.iep_setting, color_temp);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDayTimeColorTemperature()
		{
			int result = CNET.GetDefaultDayTimeColorTemperature(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The night-time group mirrors the day-time group, with the same int pass-through and a
		/// default getter.
		/// </summary>
		unsafe public int GetNightTimeColorTemperature()
		{
			int result = CNET.GetNightTimeColorTemperature(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetNightTimeColorTemperature(int color_temp)
		{
			bool result = CNET.SetNightTimeColorTemperature(this.iep_setting, color_temp);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultNightTimeColorTemperature()
		{
			int result = CNET.GetDefaultNightTimeColorTemperature(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Brightness and contrast below repeat the get/set/default triple. No scaling or clamping
		/// is applied here.
		/// </summary>
		unsafe public int GetDayTimeBrightness()
		{
			int result = CNET.GetDayTimeBrightness(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDayTimeBrightness(int brightness)
		{
			bool result = CNET.SetDayTimeBrightness(this.iep_setting, brightness);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDayTimeBrightness()
		{
			int result = CNET.GetDefaultDayTimeBrightness(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetNightTimeBrightness()
		{
			int result = CNET.GetNightTimeBrightness(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetNightTimeBrightness(int brightness)
		{
			bool result = CNET.SetNightTimeBrightness(this.iep_setting, brightness);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultNightTimeBrightness()
		{
			int result = CNET.GetDefaultNightTimeBrightness(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDayTimeContrast()
		{
			int result = CNET.GetDayTimeContrast(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDayTimeContrast(int contrast)
		{
			bool result = CNET.SetDayTimeContrast(this.iep_setting, contrast);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDayTimeContrast()
		{
			int result = CNET.GetDefaultDayTimeContrast(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetNightTimeContrast()
		{
			int result = CNET.GetNightTimeContrast(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetNightTimeContrast(int contrast)
		{
			bool result = CNET.SetNightTimeContrast(this.iep_setting, contrast);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultNightTimeContrast()
		{
			int result = CNET.GetDefaultNightTimeContrast(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The offset is an int that goes to the native side unchanged. Unlike the duration
		/// accessors, no TimeSpan conversion happens here.
		/// </summary>
		unsafe public int GetTransitionOffset()
		{
			int offset = CNET.GetTransitionOffset(this.iep_setting);
			GC.KeepAlive(this);
			return offset;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetTransitionOffset(int offset)
		{
			bool result = CNET.SetTransitionOffset(this.iep_setting, offset);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultTransitionOffset()
		{
			int result = CNET.GetDefaultTransitionOffset(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Boolean settings marshal both the argument and the result as one byte. Each flag has an
		/// Is/Get reader, a Set writer and a GetDefault reader on iep_setting.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetIsManualMode()
		{
			bool result = CNET.GetIsManualMode(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetIsManualMode([MarshalAs(UnmanagedType.U1)] bool is_manual_mode)
		{
			bool result = CNET.SetIsManualMode(this.iep_setting, is_manual_mode);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultIsManualMode()
		{
			bool result = CNET.GetDefaultIsManualMode(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// This flag and the ones that follow, down to EnableEyeUsageTimeWarn, share the same
		/// three-method shape and the same pointer.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableForbiddenAtFullScreen()
		{
			bool result = CNET.IsEnableForbiddenAtFullScreen(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableForbiddenAtFullScreen([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableForbiddenAtFullScreen(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableForbiddenAtFullScreen()
		{
			bool result = CNET.GetDefaultEnableForbiddenAtFullScreen(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableForbiddenAtColorSoftware()
		{
			bool result = CNET.IsEnableForbiddenAtColorSoftware(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableForbiddenAtColorSoftware([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableForbiddenAtColorSoftware(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableForbiddenAtColorSoftware()
		{
			bool result = CNET.GetDefaultEnableForbiddenAtColorSoftware(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableTimeLimit()
		{
			bool result = CNET.IsEnableTimeLimit(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableTimeLimit([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableTimeLimit(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableTimeLimit()
		{
			bool result = CNET.GetDefaultEnableTimeLimit(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableAmbientLightDetect()
		{
			bool result = CNET.IsEnableAmbientLightDetect(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableAmbientLightDetect([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableAmbientLightDetect(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableAmbientLightDetect()
		{
			bool result = CNET.GetDefaultEnableAmbientLightDetect(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableUsageRecord()
		{
			bool result = CNET.IsEnableUsageRecord(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableUsageRecord([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableUsageRecord(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableUsageRecord()
		{
			bool result = CNET.GetDefaultEnableUsageRecord(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableDistanceWarn()
		{
			bool result = CNET.IsEnableDistanceWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableDistanceWarn([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableDistanceWarn(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableDistanceWarn()
		{
			bool result = CNET.GetDefaultEnableDistanceWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableDarkWarn()
		{
			bool result = CNET.IsEnableDarkWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableDarkWarn([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableDarkWarn(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableDarkWarn()
		{
			bool result = CNET.GetDefaultEnableDarkWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The interval stays a plain int here, while the busy and idle intervals are turned into
		/// TimeSpan.
		/// </summary>
		unsafe public int GetAIDetectInterval()
		{
			int result = CNET.GetAIDetectInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetAIDetectInterval(int millisecond)
		{
			bool result = CNET.SetAIDetectInterval(this.iep_setting, millisecond);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultAIDetectInterval()
		{
			int result = CNET.GetDefaultAIDetectInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDistanceWarnRepeat()
		{
			int result = CNET.GetDistanceWarnRepeat(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDistanceWarnRepeat(int count)
		{
			bool result = CNET.SetDistanceWarnRepeat(this.iep_setting, count);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDistanceWarnRepeat()
		{
			int result = CNET.GetDefaultDistanceWarnRepeat(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDarkWarnRepeat()
		{
			int result = CNET.GetDarkWarnRepeat(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDarkWarnRepeat(int count)
		{
			bool result = CNET.SetDarkWarnRepeat(this.iep_setting, count);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDarkWarnRepeat()
		{
			int result = CNET.GetDefaultDarkWarnRepeat(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The threshold is an int passed through unchanged. The warn-repeat and warn-interval
		/// accessors around it follow the same int pattern.
		/// </summary>
		unsafe public int GetDistanceThreshold()
		{
			int result = CNET.GetDistanceThreshold(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDistanceThreshold(int centimeter)
		{
			bool result = CNET.SetDistanceThreshold(this.iep_setting, centimeter);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDistanceThreshold()
		{
			int result = CNET.GetDefaultDistanceThreshold(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The value stays a plain int, unlike GetBusyInterval, which converts its seconds into a
		/// TimeSpan.
		/// </summary>
		unsafe public int GetDistanceWarnInterval()
		{
			int result = CNET.GetDistanceWarnInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDistanceWarnInterval(int second)
		{
			bool result = CNET.SetDistanceWarnInterval(this.iep_setting, second);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDistanceWarnInterval()
		{
			int result = CNET.GetDefaultDistanceWarnInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDarkWarnInterval()
		{
			int result = CNET.GetDarkWarnInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetDarkWarnInterval(int second)
		{
			bool result = CNET.SetDarkWarnInterval(this.iep_setting, second);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultDarkWarnInterval()
		{
			int result = CNET.GetDefaultDarkWarnInterval(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Reads and writes the flag on iep_setting like the other Enable accessors.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableEyeProtect()
		{
			bool result = CNET.IsEnableEyeProtect(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableEyeProtect([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableEyeProtect(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes a boxed ValueType. A null argument returns false before any native call, and a box
		/// that holds anything other than a TimePoint makes the cast below throw
		/// InvalidCastException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetTimeLimitMin(ValueType min)
		{
			if (min == null)
				return false;
			TimePoint tp = (TimePoint) min;
			// Turns the time into seconds since midnight. For 07:30:15 that is (7*60+30)*60+15 =
			// 27015. Fields are not range-checked, so hour 25 yields 90000 and is sent as it is.
			int secs = (tp.hour * 60 + tp.minute) * 60 + tp.second;
			bool result = CNET.SetTimeLimitMin(this.iep_setting, secs);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Works the same way as SetTimeLimitMin: null returns false and the cast requires a boxed
		/// TimePoint. The formula is repeated inline here rather than calling TimePointToSeconds.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetTimeLimitMax(ValueType max)
		{
			if (max == null)
				return false;
			TimePoint tp = (TimePoint) max;
			int secs = (tp.hour * 60 + tp.minute) * 60 + tp.second;
			bool result = CNET.SetTimeLimitMax(this.iep_setting, secs);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsEnableEyeUsageTimeWarn()
		{
			bool result = CNET.IsEnableEyeUsageTimeWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetEnableEyeUsageTimeWarn([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			bool result = CNET.SetEnableEyeUsageTimeWarn(this.iep_setting, enable);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultEnableEyeUsageTimeWarn()
		{
			bool result = CNET.GetDefaultEnableEyeUsageTimeWarn(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The native value is read as seconds and returned as a TimeSpan. For example, 90
		/// becomes 00:01:30.
		/// </summary>
		unsafe public TimeSpan GetBusyInterval()
		{
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetBusyInterval(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		unsafe public TimeSpan GetDefaultBusyInterval()
		{
			// Converts the default from seconds to a TimeSpan in the same way as GetBusyInterval.
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetDefaultBusyInterval(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		/// <summary>
		/// Returns the TimeSpan boxed as ValueType, so callers must unbox it as TimeSpan rather
		/// than as TimePoint.
		/// </summary>
		unsafe public ValueType GetIdleInterval()
		{
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetIdleInterval(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		/// <summary>
		/// The default comes back boxed as well, built from seconds like the current value.
		/// </summary>
		unsafe public ValueType GetDefaultIdleInterval()
		{
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetDefaultIdleInterval(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		/// <summary>
		/// The visibility flag is stored through iep_setting like the other boolean settings.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsMainWindowVisible()
		{
			bool result = CNET.IsMainWindowVisible(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetMainWindowVisible([MarshalAs(UnmanagedType.U1)] bool visible)
		{
			bool result = CNET.SetMainWindowVisible(this.iep_setting, visible);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool GetDefaultMainWindowVisible()
		{
			bool result = CNET.GetDefaultMainWindowVisible(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Static and independent of either pointer, so it can be called before IepSettingInit. It
		/// needs no KeepAlive because no instance is involved.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe static public bool IsPreInstall()
		{
			return CNET.IsPreInstall();
		}


		/// <summary>
		/// The scene type is an int read from iep_setting, not from the scene pointer.
		/// </summary>
		unsafe public int GetSceneType()
		{
			int result = CNET.GetSceneType(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetSceneType(int scene_type)
		{
			bool result = CNET.SetSceneType(this.iep_setting, scene_type);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public int GetDefaultSceneType()
		{
			int result = CNET.GetDefaultSceneType(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Same seconds-since-midnight form as SetTimeLimitMin, read back.
		/// </summary>
		private static TimePoint SecondsToTimePoint(int secs)
		{
			// Splits seconds since midnight into hour, minute and second. For 27015: 27015/3600 =
			// 7, 27015/60 = 450 and 450%60 = 30, and 27015%60 = 15, giving 7:30:15. Input of 86400
			// or more gives an hour of 24 or more.
			return new TimePoint(secs / 3600, secs / 60 % 60, secs % 60);
		}

		/// <summary>
		/// Inverse of SecondsToTimePoint for fields within range. The setters for sunrise and
		/// sunset call it.
		/// </summary>
		private static int TimePointToSeconds(TimePoint tp)
		{
			return (tp.hour * 60 + tp.minute) * 60 + tp.second;
		}

		/// <summary>
		/// Both the current and the default limits are decoded with SecondsToTimePoint, so a value
		/// written as 27015 reads back as 7:30:15.
		/// </summary>
		unsafe public TimePoint GetTimeLimitMin()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetTimeLimitMin(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetDefaultTimeLimitMin()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetDefaultTimeLimitMin(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetTimeLimitMax()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetTimeLimitMax(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetDefaultTimeLimitMax()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetDefaultTimeLimitMax(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The sunrise and sunset getters decode seconds the same way as the time-limit getters.
		/// </summary>
		unsafe public TimePoint GetSunriseTime()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetSunriseTime(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetSunriseTime(ValueType sunrise)
		{
			if (sunrise == null)
				return false;
			// Null returns false. Otherwise the box must hold a TimePoint, which is converted to
			// seconds since midnight.
			bool result = CNET.SetSunriseTime(this.iep_setting, TimePointToSeconds((TimePoint) sunrise));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetDefaultSunriseTime()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetDefaultSunriseTime(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetSunsetTime()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetSunsetTime(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetSunsetTime(ValueType sunset)
		{
			if (sunset == null)
				return false;
			// The sunset setter follows the same null check, cast and seconds conversion as
			// SetSunriseTime.
			bool result = CNET.SetSunsetTime(this.iep_setting, TimePointToSeconds((TimePoint) sunset));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimePoint GetDefaultSunsetTime()
		{
			TimePoint result = SecondsToTimePoint(CNET.GetDefaultSunsetTime(this.iep_setting));
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Seconds in the native store, a TimeSpan here, as GetBusyInterval.
		/// </summary>
		unsafe public TimeSpan GetTransitionDuration()
		{
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetTransitionDuration(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		/// <summary>
		/// Same contract as SetTimeLimitMin, for a boxed TimeSpan.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetTransitionDuration(ValueType duration)
		{
			if (duration == null)
				return false;
			// The int cast truncates TotalSeconds toward zero, so 90.9 s is stored as 90 and later
			// reads back as 00:01:30.
			bool result = CNET.SetTransitionDuration(this.iep_setting, (int) ((TimeSpan) duration).TotalSeconds);
			GC.KeepAlive(this);
			return result;
		}

		unsafe public TimeSpan GetDefaultTransitionDuration()
		{
			// The default duration is converted from seconds to a TimeSpan.
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetDefaultTransitionDuration(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		/// <summary>
		/// Upper bound of the transition slider; never zero.
		/// </summary>
		unsafe public TimeSpan GetMaxTransitionDuration()
		{
			// The bound is read from the native side and converted from seconds like the other
			// durations.
			TimeSpan s = TimeSpan.FromSeconds(CNET.GetMaxTransitionDuration(this.iep_setting));
			GC.KeepAlive(this);
			return s;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetBusyInterval(ValueType interval)
		{
			if (interval == null)
				return false;
			// A null argument returns false. The box must hold a TimeSpan, and fractional seconds
			// are truncated by the int cast, as in SetTransitionDuration.
			bool result = CNET.SetBusyInterval(this.iep_setting, (int) ((TimeSpan) interval).TotalSeconds);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Never null: "no location" comes back as new Location(), whose null_value is true.
		/// </summary>
		unsafe public Location GetLocation()
		{
			IepLocation s;
			// The struct lives in this stack frame, and the native call writes into it through its
			// address. Only the three fields read below are used.
			CNET.GetLocation(this.iep_setting, &s);
			GC.KeepAlive(this);
			// The native flag is an integer, so any non-zero value becomes null_value = true.
			return new Location(s.latitude, s.longitude, s.null_value != 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetLocation(Location loc)
		{
			// A null Location returns false with no native call. A Location whose null_value is
			// true is still sent, carrying that flag.
			if (loc == null)
				return false;
			IepLocation s;
			// ToIepLocation fills the stack struct and returns its address, which stays valid only
			// for the duration of this call.
			bool result = CNET.SetLocation(this.iep_setting, loc.ToIepLocation(&s));
			GC.KeepAlive(this);
			return result;
		}

		unsafe public Location GetDefaultLocation()
		{
			IepLocation s;
			// Decoded the same way as GetLocation, including the != 0 conversion of the flag.
			CNET.GetDefaultLocation(this.iep_setting, &s);
			GC.KeepAlive(this);
			return new Location(s.latitude, s.longitude, s.null_value != 0);
		}

		/// <summary>
		/// The scene name; "" when no scene is active.
		/// </summary>
		unsafe public string GetActiveScene()
		{
			string result = CNET.GetActiveScene(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetActiveScene(string scene)
		{
			// A null argument is replaced with "", so these string setters never pass null to the
			// native call.
			bool result = CNET.SetActiveScene(this.iep_setting, scene ?? "");
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// "LightTheme" or "DarkTheme".
		/// </summary>
		unsafe public string GetCurrentTheme()
		{
			// The string is returned as the native call gives it, without checking it against
			// known theme names.
			string result = CNET.GetCurrentTheme(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetCurrentTheme(string theme)
		{
			bool result = CNET.SetCurrentTheme(this.iep_setting, theme ?? "");
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The eye-test acuity as a decimal string; "" when not tested.
		/// </summary>
		unsafe public string GetLeftEyeCheckResult()
		{
			// The value is passed through as a string, with no numeric parsing on this side.
			string result = CNET.GetLeftEyeCheckResult(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetLeftEyeCheckResult(string check_result)
		{
			bool result = CNET.SetLeftEyeCheckResult(this.iep_setting, check_result ?? "");
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The right-eye getter and setter mirror the left-eye pair, including the null-to-"" step.
		/// </summary>
		unsafe public string GetRightEyeCheckResult()
		{
			string result = CNET.GetRightEyeCheckResult(this.iep_setting);
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SetRightEyeCheckResult(string check_result)
		{
			bool result = CNET.SetRightEyeCheckResult(this.iep_setting, check_result ?? "");
			GC.KeepAlive(this);
			return result;
		}

		unsafe private List<Scene> GetSceneList(bool custom_only)
		{
			List<Scene> scenes = new List<Scene>();
			// custom_only is passed to both the count call and every GetSceneAt call, so the
			// indices 0..count-1 refer to the same subset. A count of 0 or less gives an empty
			// list.
			int count = CNET.GetSceneCount(this.iep_setting_scene, custom_only);
			for (int i = 0; i < count; ++i)
			{
				// A new Scene is made on each iteration, so every list entry has its own fields
				// for GetSceneAt to fill through the refs.
				Scene scene = new Scene();
				CNET.GetSceneAt(this.iep_setting_scene, i, custom_only, ref scene.name, ref scene.preset_type,
					ref scene.color_temperature, ref scene.brightness, ref scene.contrast_ratio, ref scene.count, ref scene.order);
				scenes.Add(scene);
			}
			GC.KeepAlive(this);
			return scenes;
		}

		/// <summary>
		/// Presets and custom scenes, the most selected first.
		/// </summary>
		public List<Scene> GetSortedScenes()
		{
			// The list follows the native index order for the full set. This method adds no
			// sorting of its own.
			return this.GetSceneList(false);
		}

		/// <summary>
		/// Custom scenes only, in the order they were added.
		/// </summary>
		public List<Scene> GetCustomScenes()
		{
			// Same loop with custom_only true.
			return this.GetSceneList(true);
		}

		/// <summary>
		/// 0 when the scene was found and the three values were filled; non-zero otherwise.
		/// </summary>
		unsafe public long GetScene(string name, ref long color_temperature, ref long brightness, ref long contrast_ratio,
			[MarshalAs(UnmanagedType.U1)] bool is_preset)
		{
			// The three ref values are handed to the native call and hold whatever it writes. The
			// result is the native long code unchanged.
			long result = CNET.GetScene(this.iep_setting_scene, name, ref color_temperature, ref brightness, ref contrast_ratio, is_preset);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Records the user's pick, which moves the scene up in GetSortedScenes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool SceneSelected(string name, [MarshalAs(UnmanagedType.U1)] bool is_preset)
		{
			// Uses the scene pointer, with is_preset telling presets and custom scenes apart when
			// names coincide.
			bool result = CNET.SceneSelected(this.iep_setting_scene, name, is_preset);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// 0 when the custom scene was deleted. Presets are never deleted.
		/// </summary>
		unsafe public long DeleteScene(string name)
		{
			// The name is passed as given, and the native long result is returned unchanged.
			long result = CNET.DeleteScene(this.iep_setting_scene, name);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// 0 when the custom scene was added; non-zero when the name is empty or taken.
		/// </summary>
		unsafe public long AddScene(string name, long color_temperature, long brightness, long contrast_ratio)
		{
			// All three values are passed as long, wider than the int scalars on iep_setting.
			long result = CNET.AddScene(this.iep_setting_scene, name, color_temperature, brightness, contrast_ratio);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Renames the scene to new_name and stores the three values; 0 when done. A preset keeps
		/// its name.
		/// </summary>
		unsafe public long ModifyScene(string name, string new_name, long color_temperature, long brightness, long contrast_ratio,
			[MarshalAs(UnmanagedType.U1)] bool is_preset)
		{
			// Passes both the old and the new name with is_preset, and returns the native code as
			// it is.
			long result = CNET.ModifyScene(this.iep_setting_scene, name, new_name, color_temperature, brightness, contrast_ratio, is_preset);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// disposing is true when called from Dispose(). Both branches release the same two handles.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches end in the same null-checked release of both pointers.
			if (disposing)
			{
				this.DestroyIepInterOpSetting();
			}
			else
			{
				this.FinalizeIepInterOpSetting();
			}
		}

		/// <summary>
		/// Releases both pointers at once. SuppressFinalize then tells the runtime to skip
		/// finalization for this instance, since nothing native is left to free.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

	}
}
