// Stand-in for the native engine's service, screen, updater and location calls (the part of the
// iep engine DLL behind IepFunction, IepFunctionUpdate and IepFunctionLocation). There is no
// iep_service, kbmon, monitor, colour filter, light sensor, hook library or location device
// here: this file keeps their state in memory, the screen's default record under IEP_ENGINE_DIR,
// reads the update feed from the folder or file named by IEP_UPDATE_FEED and the location fix
// from IEP_LOCATION ("lat,lon").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace iep_interop_main
{
    /// <summary>Opaque native screen object.</summary>
    public struct IepScreen { public int id; }

    /// <summary>One set of display values: applied now, saved before a preview, or the default record.</summary>
    public class DisplayRecord
    {
        public int color_temperature = 6600;
        public int brightness = 100;
        public int contrast_ratio = 50;
        public double gamma = 1.0;
    }

    /// <summary>What the stand-in's service, kbmon, colour filter and display hold now.</summary>
    public static class EngineState
    {
        public static bool hook_initialized;
        public static bool service_started;
        public static bool kbmon_running;
        public static int kbmon_restarts;
        public static bool eye_protect = true;
        public static int settings_reloaded;
        public static uint service_brightness;
        public static bool service_color_filter;
        public static bool color_filter;
        public static bool system_adapt_bright;
        public static int apply_default_events;
        public static DisplayRecord display = new DisplayRecord();
        public static DisplayRecord saved = new DisplayRecord();
        public static int? staged_color_temperature, staged_contrast_ratio;
        public static List<uint> bright_queue = new List<uint>();
    }

    public static unsafe partial class CNET
    {
        private const int min_color_temperature = 2000;
        private const int max_color_temperature = 7500;
        private const string update_screen_mutex_name = "iep_update_screen_mutex";
        private static readonly Dictionary<int, Mutex> screen_mutexes = new Dictionary<int, Mutex>();

        public static bool InitMadCHook()
        {
            EngineState.hook_initialized = true;
            return true;
        }

        public static bool FinalMadCHook()
        {
            EngineState.hook_initialized = false;
            return true;
        }

        /// <summary>The address of the first working network card that has one, as AA-BB-CC-DD-EE-FF.</summary>
        public static string GetMacAddress()
        {
            byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length == 6);
            return mac == null ? null : string.Join("-", mac.Select(b => b.ToString("X2")));
        }

        public static bool StartIepService()
        {
            EngineState.service_started = true;
            EngineState.kbmon_running = true;
            return true;
        }

        public static bool IsIepKbmonRunning() => EngineState.kbmon_running;

        public static bool SendRestartKbmonMessage()
        {
            if (!EngineState.service_started)
                return false;
            EngineState.kbmon_restarts++;
            EngineState.kbmon_running = true;
            return true;
        }

        public static bool SendControlEyeProtectMessage(bool enable)
        {
            if (!EngineState.service_started)
                return false;
            EngineState.eye_protect = enable;
            return true;
        }

        public static bool SendSettingUpdateMessage()
        {
            if (!EngineState.service_started)
                return false;
            EngineState.settings_reloaded++;
            return true;
        }

        public static bool SendSetBrightMessage(uint brightness)
        {
            if (!EngineState.service_started || brightness > 100)
                return false;
            EngineState.service_brightness = brightness;
            return true;
        }

        public static bool SendSetColorFilterMessage(bool on)
        {
            if (!EngineState.service_started)
                return false;
            EngineState.service_color_filter = on;
            return true;
        }

        public static int OpenColorFilter()
        {
            EngineState.color_filter = true;
            return 0;
        }

        public static int CloseColorFilter()
        {
            EngineState.color_filter = false;
            return 0;
        }

        /// <summary>This machine has no ambient-light sensor.</summary>
        public static bool IsAmbientLightSensorAvailable() => false;
        public static bool IsSystemAdaptBrightUsed() => false;
        public static bool IsEnableSystemAdaptBright() => EngineState.system_adapt_bright;
        public static bool SetEnableSystemAdaptBright(bool enable)
        {
            EngineState.system_adapt_bright = enable;
            return true;
        }
        public static bool GetDefaultEnableSystemAdaptBright() => false;
        public static int GetMinColorTemperature() => min_color_temperature;
        public static int GetMaxColorTemperature() => max_color_temperature;

        public static IepScreen* CreateIepScreen()
        {
            lock (store_lock)
            {
                IepScreen* s = (IepScreen*)Marshal.AllocHGlobal(sizeof(IepScreen));
                s->id = ++next_id;
                screen_mutexes[s->id] = new Mutex(false, update_screen_mutex_name);
                return s;
            }
        }

        /// <summary>1 = every part of the screen can be set; 0 = no screen handle.</summary>
        public static int TestScreenScore(IepScreen* s) => s == null ? 0 : 1;
        public static bool RefreshPhysicalMonitor(IepScreen* s) => s != null;

        public static bool AcquireUpdateScreenMutex(IepScreen* s, int timeout_ms)
        {
            if (s == null)
                return false;
            try
            {
                return screen_mutexes[s->id].WaitOne(timeout_ms);
            }
            catch (AbandonedMutexException)
            {
                // The holder ended without releasing: the mutex now belongs to this thread.
                return true;
            }
        }

        public static void ReleaseUpdateScreenMutex(IepScreen* s)
        {
            screen_mutexes[s->id].ReleaseMutex();
        }

        private static string DefaultRecordFile() => Path.Combine(Folder(), "screen_default.txt");

        public static bool CheckDefaultScreenSettingRecord(IepScreen* s) => s != null && File.Exists(DefaultRecordFile());

        /// <summary>Records what the display shows now as the values to go back to.</summary>
        public static bool InitDefaultScreenSettingRecord(IepScreen* s)
        {
            if (s == null)
                return false;
            DisplayRecord d = EngineState.display;
            File.WriteAllText(DefaultRecordFile(), string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                d.color_temperature, d.brightness, d.contrast_ratio, d.gamma));
            return true;
        }

        private static DisplayRecord DefaultRecord()
        {
            if (!File.Exists(DefaultRecordFile()))
                return null;
            string[] f = File.ReadAllText(DefaultRecordFile()).Split(' ');
            return new DisplayRecord
            {
                color_temperature = int.Parse(f[0]), brightness = int.Parse(f[1]), contrast_ratio = int.Parse(f[2]),
                gamma = double.Parse(f[3], CultureInfo.InvariantCulture),
            };
        }

        /// <summary>Runs copy when there is a screen handle.</summary>
        private static bool OnScreen(IepScreen* s, Action copy)
        {
            if (s == null)
                return false;
            copy();
            return true;
        }

        /// <summary>Applies the default record; false without a screen handle or a record.</summary>
        private static bool Reset(IepScreen* s, Func<DisplayRecord, bool> apply)
        {
            DisplayRecord d = s == null ? null : DefaultRecord();
            return d != null && apply(d);
        }

        public static bool SaveCurrentBright(IepScreen* s) => OnScreen(s, () => EngineState.saved.brightness = EngineState.display.brightness);
        public static bool SaveCurrentColorTemperature(IepScreen* s) => OnScreen(s, () => EngineState.saved.color_temperature = EngineState.display.color_temperature);
        public static bool SaveCurrentContrastRatio(IepScreen* s) => OnScreen(s, () => EngineState.saved.contrast_ratio = EngineState.display.contrast_ratio);
        public static bool SaveCurrentGammaRamp(IepScreen* s) => OnScreen(s, () => EngineState.saved.gamma = EngineState.display.gamma);

        public static bool RestoreBright(IepScreen* s) => SetBrightness(s, EngineState.saved.brightness);
        public static bool RestoreColorTemperature(IepScreen* s) => OnScreen(s, () => EngineState.display.color_temperature = EngineState.saved.color_temperature);
        public static bool RestoreContrastRatio(IepScreen* s) => OnScreen(s, () => EngineState.display.contrast_ratio = EngineState.saved.contrast_ratio);
        public static bool RestoreGammaRamp(IepScreen* s) => OnScreen(s, () => EngineState.display.gamma = EngineState.saved.gamma);

        public static bool ResetColorTemperature(IepScreen* s) => Reset(s, d => OnScreen(s, () => EngineState.display.color_temperature = d.color_temperature));
        public static bool ResetContrastRatio(IepScreen* s) => Reset(s, d => OnScreen(s, () => EngineState.display.contrast_ratio = d.contrast_ratio));
        public static bool ResetScreen(IepScreen* s) => Reset(s, d => OnScreen(s, () => EngineState.display.gamma = d.gamma));
        public static bool ResetBrightness(IepScreen* s) => Reset(s, d => SetBrightness(s, d.brightness));

        /// <summary>Applied at once; each value also goes onto the brightness queue.</summary>
        public static bool SetBrightness(IepScreen* s, int brightness)
        {
            if (s == null || brightness < 0 || brightness > 100)
                return false;
            lock (store_lock)
            {
                EngineState.display.brightness = brightness;
                EngineState.bright_queue.Add((uint)brightness);
            }
            return true;
        }

        /// <summary>Staged only; UpdateScreen applies it.</summary>
        public static bool SetColorTemperature(IepScreen* s, int color_temperature)
        {
            if (s == null || color_temperature < min_color_temperature || color_temperature > max_color_temperature)
                return false;
            EngineState.staged_color_temperature = color_temperature;
            return true;
        }

        public static bool SetContrastRatio(IepScreen* s, int contrast_ratio)
        {
            if (s == null || contrast_ratio < 0 || contrast_ratio > 100)
                return false;
            EngineState.staged_contrast_ratio = contrast_ratio;
            return true;
        }

        public static bool UpdateScreen(IepScreen* s)
        {
            if (s == null)
                return false;
            EngineState.display.color_temperature = EngineState.staged_color_temperature ?? EngineState.display.color_temperature;
            EngineState.display.contrast_ratio = EngineState.staged_contrast_ratio ?? EngineState.display.contrast_ratio;
            EngineState.staged_color_temperature = EngineState.staged_contrast_ratio = null;
            return true;
        }

        /// <summary>The stand-in's monitor has no DDC/CI: values are reached step by step.</summary>
        public static bool IsEnableColorTemperature(IepScreen* s) => false;
        public static bool IsEnableContrast(IepScreen* s) => false;

        public static uint GetBrightQueueBack(IepScreen* s)
        {
            lock (store_lock)
                return s == null || EngineState.bright_queue.Count == 0 ? uint.MaxValue : EngineState.bright_queue[EngineState.bright_queue.Count - 1];
        }

        public static void ClearBrightQueue(IepScreen* s)
        {
            lock (store_lock)
                EngineState.bright_queue.Clear();
        }

        public static void RaiseApplyDefaultEvent(IepScreen* s)
        {
            EngineState.apply_default_events++;
        }

        /// <summary>Win32 ERROR_TIMEOUT: no fix came within the wait.</summary>
        private const int error_timeout = 1460;

        /// <summary>0 with the fix from IEP_LOCATION; without one, error_timeout after the wait.</summary>
        public static int WaitForLocationReport(int timeout_ms, ref double latitude, ref double longitude, ref bool tip)
        {
            string[] fix = (Environment.GetEnvironmentVariable("IEP_LOCATION") ?? "").Split(',');
            if (fix.Length == 2
                && double.TryParse(fix[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(fix[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                latitude = lat;
                longitude = lon;
                return 0;
            }
            Thread.Sleep(timeout_ms);
            return error_timeout;
        }

        /// <summary>There is no permission prompt here: access is granted.</summary>
        public static int RequestPermissions(IntPtr hwnd, bool modal) => 0;
    }
}
