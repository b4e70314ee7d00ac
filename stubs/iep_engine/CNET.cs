// Stand-in for the native engine (iep engine DLL) that the C++/CLI interop layer called through
// CNET. It is not the engine: it keeps the settings and scenes in plain text files under the
// folder named by the setting IEP_ENGINE_DIR (default: iep_engine under LocalApplicationData),
// with the called members only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace iep_interop_main
{
    /// <summary>Opaque native settings object; the id names its store.</summary>
    public struct IepSetting { public int id; }

    /// <summary>Opaque native scene store; the id names its list.</summary>
    public struct IepSettingScene { public int id; }

    public struct IepLocation
    {
        public double latitude;
        public double longitude;
        public byte null_value;
    }

    public static unsafe partial class CNET
    {
        /// <summary>One stored scene; preset_type 0 marks a preset.</summary>
        private class SceneRecord
        {
            public string name;
            public int preset_type;
            public long color_temperature, brightness, contrast_ratio, count, order;
        }

        private static readonly object store_lock = new object();
        private static int next_id;
        private static readonly Dictionary<int, Dictionary<string, string>> settings = new Dictionary<int, Dictionary<string, string>>();
        private static readonly Dictionary<int, List<SceneRecord>> scenes = new Dictionary<int, List<SceneRecord>>();

        /// <summary>Every stored setting with its default, as text.</summary>
        private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>
        {
            ["DayTimeColorTemperature"] = "6000", ["NightTimeColorTemperature"] = "4500",
            ["DayTimeBrightness"] = "80", ["NightTimeBrightness"] = "60",
            ["DayTimeContrast"] = "50", ["NightTimeContrast"] = "50",
            ["TransitionOffset"] = "50", ["TransitionDuration"] = "1800", ["MaxTransitionDuration"] = "7200",
            ["IsManualMode"] = "False", ["EnableForbiddenAtFullScreen"] = "False",
            ["EnableForbiddenAtColorSoftware"] = "True", ["EnableTimeLimit"] = "False",
            ["EnableAmbientLightDetect"] = "False", ["EnableUsageRecord"] = "True",
            ["EnableDistanceWarn"] = "False", ["EnableDarkWarn"] = "False",
            ["AIDetectInterval"] = "1000", ["DistanceWarnRepeat"] = "3", ["DarkWarnRepeat"] = "3",
            ["DistanceThreshold"] = "50", ["DistanceWarnInterval"] = "60", ["DarkWarnInterval"] = "60",
            ["EnableEyeProtect"] = "True", ["TimeLimitMin"] = "28800", ["TimeLimitMax"] = "79200",
            ["EnableEyeUsageTimeWarn"] = "False", ["BusyInterval"] = "2700", ["IdleInterval"] = "300",
            ["MainWindowVisible"] = "True", ["SceneType"] = "0",
            ["SunriseTime"] = "21600", ["SunsetTime"] = "64800", ["Location"] = "",
            ["ActiveScene"] = "", ["CurrentTheme"] = "LightTheme",
            ["LeftEyeCheckResult"] = "", ["RightEyeCheckResult"] = "",
        };

        /// <summary>The five presets: name, colour temperature, brightness, contrast.</summary>
        private static readonly (string, long, long, long)[] presets =
        {
            ("office_scene", 5500, 70, 50), ("study_scene", 5000, 65, 50), ("game_scene", 6000, 80, 60),
            ("video_scene", 5800, 75, 55), ("read_scene", 4500, 60, 45),
        };

        private static string Folder()
        {
            string dir = Environment.GetEnvironmentVariable("IEP_ENGINE_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "iep_engine");
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string SettingFile() => Path.Combine(Folder(), "settings.txt");
        private static string SceneFile() => Path.Combine(Folder(), "scenes.txt");

        public static IepSetting* CreateIepSetting()
        {
            lock (store_lock)
            {
                var values = new Dictionary<string, string>();
                if (File.Exists(SettingFile()))
                {
                    foreach (string line in File.ReadAllLines(SettingFile()))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
                IepSetting* s = (IepSetting*)Marshal.AllocHGlobal(sizeof(IepSetting));
                s->id = ++next_id;
                settings[s->id] = values;
                return s;
            }
        }

        public static void DestroyIepSetting(IepSetting* s)
        {
            lock (store_lock)
                settings.Remove(s->id);
            Marshal.FreeHGlobal((IntPtr)s);
        }

        private static string Read(IepSetting* s, string key)
        {
            lock (store_lock)
                return s != null && settings[s->id].TryGetValue(key, out string v) ? v : defaults[key];
        }

        private static bool Write(IepSetting* s, string key, object value)
        {
            if (s == null)
                return false;
            lock (store_lock)
            {
                var values = settings[s->id];
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                File.WriteAllLines(SettingFile(), values.Select(kv => kv.Key + "=" + kv.Value));
                return true;
            }
        }

        private static int Int(IepSetting* s, string key) => int.Parse(Read(s, key), CultureInfo.InvariantCulture);
        private static bool Bool(IepSetting* s, string key) => bool.Parse(Read(s, key));
        private static int DefInt(string key) => int.Parse(defaults[key], CultureInfo.InvariantCulture);
        private static bool DefBool(string key) => bool.Parse(defaults[key]);

        public static int GetDayTimeColorTemperature(IepSetting* s) => Int(s, "DayTimeColorTemperature");
        public static bool SetDayTimeColorTemperature(IepSetting* s, int v) => Write(s, "DayTimeColorTemperature", v);
        public static int GetDefaultDayTimeColorTemperature(IepSetting* s) => DefInt("DayTimeColorTemperature");
        public static int GetNightTimeColorTemperature(IepSetting* s) => Int(s, "NightTimeColorTemperature");
        public static bool SetNightTimeColorTemperature(IepSetting* s, int v) => Write(s, "NightTimeColorTemperature", v);
        public static int GetDefaultNightTimeColorTemperature(IepSetting* s) => DefInt("NightTimeColorTemperature");
        public static int GetDayTimeBrightness(IepSetting* s) => Int(s, "DayTimeBrightness");
        public static bool SetDayTimeBrightness(IepSetting* s, int v) => Write(s, "DayTimeBrightness", v);
        public static int GetDefaultDayTimeBrightness(IepSetting* s) => DefInt("DayTimeBrightness");
        public static int GetNightTimeBrightness(IepSetting* s) => Int(s, "NightTimeBrightness");
        public static bool SetNightTimeBrightness(IepSetting* s, int v) => Write(s, "NightTimeBrightness", v);
        public static int GetDefaultNightTimeBrightness(IepSetting* s) => DefInt("NightTimeBrightness");
        public static int GetDayTimeContrast(IepSetting* s) => Int(s, "DayTimeContrast");
        public static bool SetDayTimeContrast(IepSetting* s, int v) => Write(s, "DayTimeContrast", v);
        public static int GetDefaultDayTimeContrast(IepSetting* s) => DefInt("DayTimeContrast");
        public static int GetNightTimeContrast(IepSetting* s) => Int(s, "NightTimeContrast");
        public static bool SetNightTimeContrast(IepSetting* s, int v) => Write(s, "NightTimeContrast", v);
        public static int GetDefaultNightTimeContrast(IepSetting* s) => DefInt("NightTimeContrast");
        public static int GetTransitionOffset(IepSetting* s) => Int(s, "TransitionOffset");
        public static bool SetTransitionOffset(IepSetting* s, int v) => Write(s, "TransitionOffset", v);
        public static int GetDefaultTransitionOffset(IepSetting* s) => DefInt("TransitionOffset");
        public static bool GetIsManualMode(IepSetting* s) => Bool(s, "IsManualMode");
        public static bool SetIsManualMode(IepSetting* s, bool v) => Write(s, "IsManualMode", v);
        public static bool GetDefaultIsManualMode(IepSetting* s) => DefBool("IsManualMode");
        public static bool IsEnableForbiddenAtFullScreen(IepSetting* s) => Bool(s, "EnableForbiddenAtFullScreen");
        public static bool SetEnableForbiddenAtFullScreen(IepSetting* s, bool v) => Write(s, "EnableForbiddenAtFullScreen", v);
        public static bool GetDefaultEnableForbiddenAtFullScreen(IepSetting* s) => DefBool("EnableForbiddenAtFullScreen");
        public static bool IsEnableForbiddenAtColorSoftware(IepSetting* s) => Bool(s, "EnableForbiddenAtColorSoftware");
        public static bool SetEnableForbiddenAtColorSoftware(IepSetting* s, bool v) => Write(s, "EnableForbiddenAtColorSoftware", v);
        public static bool GetDefaultEnableForbiddenAtColorSoftware(IepSetting* s) => DefBool("EnableForbiddenAtColorSoftware");
        public static bool IsEnableTimeLimit(IepSetting* s) => Bool(s, "EnableTimeLimit");
        public static bool SetEnableTimeLimit(IepSetting* s, bool v) => Write(s, "EnableTimeLimit", v);
        public static bool GetDefaultEnableTimeLimit(IepSetting* s) => DefBool("EnableTimeLimit");
        public static bool IsEnableAmbientLightDetect(IepSetting* s) => Bool(s, "EnableAmbientLightDetect");
        public static bool SetEnableAmbientLightDetect(IepSetting* s, bool v) => Write(s, "EnableAmbientLightDetect", v);
        public static bool GetDefaultEnableAmbientLightDetect(IepSetting* s) => DefBool("EnableAmbientLightDetect");
        public static bool IsEnableUsageRecord(IepSetting* s) => Bool(s, "EnableUsageRecord");
        public static bool SetEnableUsageRecord(IepSetting* s, bool v) => Write(s, "EnableUsageRecord", v);
        public static bool GetDefaultEnableUsageRecord(IepSetting* s) => DefBool("EnableUsageRecord");
        public static bool IsEnableDistanceWarn(IepSetting* s) => Bool(s, "EnableDistanceWarn");
        public static bool SetEnableDistanceWarn(IepSetting* s, bool v) => Write(s, "EnableDistanceWarn", v);
        public static bool GetDefaultEnableDistanceWarn(IepSetting* s) => DefBool("EnableDistanceWarn");
        public static bool IsEnableDarkWarn(IepSetting* s) => Bool(s, "EnableDarkWarn");
        public static bool SetEnableDarkWarn(IepSetting* s, bool v) => Write(s, "EnableDarkWarn", v);
        public static bool GetDefaultEnableDarkWarn(IepSetting* s) => DefBool("EnableDarkWarn");
        public static int GetAIDetectInterval(IepSetting* s) => Int(s, "AIDetectInterval");
        public static bool SetAIDetectInterval(IepSetting* s, int v) => Write(s, "AIDetectInterval", v);
        public static int GetDefaultAIDetectInterval(IepSetting* s) => DefInt("AIDetectInterval");
        public static int GetDistanceWarnRepeat(IepSetting* s) => Int(s, "DistanceWarnRepeat");
        public static bool SetDistanceWarnRepeat(IepSetting* s, int v) => Write(s, "DistanceWarnRepeat", v);
        public static int GetDefaultDistanceWarnRepeat(IepSetting* s) => DefInt("DistanceWarnRepeat");
        public static int GetDarkWarnRepeat(IepSetting* s) => Int(s, "DarkWarnRepeat");
        public static bool SetDarkWarnRepeat(IepSetting* s, int v) => Write(s, "DarkWarnRepeat", v);
        public static int GetDefaultDarkWarnRepeat(IepSetting* s) => DefInt("DarkWarnRepeat");
        public static int GetDistanceThreshold(IepSetting* s) => Int(s, "DistanceThreshold");
        public static bool SetDistanceThreshold(IepSetting* s, int v) => Write(s, "DistanceThreshold", v);
        public static int GetDefaultDistanceThreshold(IepSetting* s) => DefInt("DistanceThreshold");
        public static int GetDistanceWarnInterval(IepSetting* s) => Int(s, "DistanceWarnInterval");
        public static bool SetDistanceWarnInterval(IepSetting* s, int v) => Write(s, "DistanceWarnInterval", v);
        public static int GetDefaultDistanceWarnInterval(IepSetting* s) => DefInt("DistanceWarnInterval");
        public static int GetDarkWarnInterval(IepSetting* s) => Int(s, "DarkWarnInterval");
        public static bool SetDarkWarnInterval(IepSetting* s, int v) => Write(s, "DarkWarnInterval", v);
        public static int GetDefaultDarkWarnInterval(IepSetting* s) => DefInt("DarkWarnInterval");
        public static bool IsEnableEyeProtect(IepSetting* s) => Bool(s, "EnableEyeProtect");
        public static bool SetEnableEyeProtect(IepSetting* s, bool v) => Write(s, "EnableEyeProtect", v);
        public static int GetTimeLimitMin(IepSetting* s) => Int(s, "TimeLimitMin");
        public static bool SetTimeLimitMin(IepSetting* s, int secs) => Write(s, "TimeLimitMin", secs);
        public static int GetDefaultTimeLimitMin(IepSetting* s) => DefInt("TimeLimitMin");
        public static int GetTimeLimitMax(IepSetting* s) => Int(s, "TimeLimitMax");
        public static bool SetTimeLimitMax(IepSetting* s, int secs) => Write(s, "TimeLimitMax", secs);
        public static int GetDefaultTimeLimitMax(IepSetting* s) => DefInt("TimeLimitMax");
        public static bool IsEnableEyeUsageTimeWarn(IepSetting* s) => Bool(s, "EnableEyeUsageTimeWarn");
        public static bool SetEnableEyeUsageTimeWarn(IepSetting* s, bool v) => Write(s, "EnableEyeUsageTimeWarn", v);
        public static bool GetDefaultEnableEyeUsageTimeWarn(IepSetting* s) => DefBool("EnableEyeUsageTimeWarn");
        public static int GetBusyInterval(IepSetting* s) => Int(s, "BusyInterval");
        public static bool SetBusyInterval(IepSetting* s, int secs) => Write(s, "BusyInterval", secs);
        public static int GetDefaultBusyInterval(IepSetting* s) => DefInt("BusyInterval");
        public static int GetIdleInterval(IepSetting* s) => Int(s, "IdleInterval");
        public static int GetDefaultIdleInterval(IepSetting* s) => DefInt("IdleInterval");
        public static bool IsMainWindowVisible(IepSetting* s) => Bool(s, "MainWindowVisible");
        public static bool SetMainWindowVisible(IepSetting* s, bool v) => Write(s, "MainWindowVisible", v);
        public static bool GetDefaultMainWindowVisible(IepSetting* s) => DefBool("MainWindowVisible");
        public static int GetSceneType(IepSetting* s) => Int(s, "SceneType");
        public static bool SetSceneType(IepSetting* s, int v) => Write(s, "SceneType", v);
        public static int GetDefaultSceneType(IepSetting* s) => DefInt("SceneType");
        public static int GetTransitionDuration(IepSetting* s) => Int(s, "TransitionDuration");
        public static bool SetTransitionDuration(IepSetting* s, int secs) => Write(s, "TransitionDuration", secs);
        public static int GetDefaultTransitionDuration(IepSetting* s) => DefInt("TransitionDuration");
        public static int GetMaxTransitionDuration(IepSetting* s) => DefInt("MaxTransitionDuration");
        public static int GetSunriseTime(IepSetting* s) => Int(s, "SunriseTime");
        public static bool SetSunriseTime(IepSetting* s, int secs) => Write(s, "SunriseTime", secs);
        public static int GetDefaultSunriseTime(IepSetting* s) => DefInt("SunriseTime");
        public static int GetSunsetTime(IepSetting* s) => Int(s, "SunsetTime");
        public static bool SetSunsetTime(IepSetting* s, int secs) => Write(s, "SunsetTime", secs);
        public static int GetDefaultSunsetTime(IepSetting* s) => DefInt("SunsetTime");
        public static string GetActiveScene(IepSetting* s) => Read(s, "ActiveScene");
        public static bool SetActiveScene(IepSetting* s, string v) => Write(s, "ActiveScene", v);
        public static string GetCurrentTheme(IepSetting* s) => Read(s, "CurrentTheme");
        public static bool SetCurrentTheme(IepSetting* s, string v) => Write(s, "CurrentTheme", v);
        public static string GetLeftEyeCheckResult(IepSetting* s) => Read(s, "LeftEyeCheckResult");
        public static bool SetLeftEyeCheckResult(IepSetting* s, string v) => Write(s, "LeftEyeCheckResult", v);
        public static string GetRightEyeCheckResult(IepSetting* s) => Read(s, "RightEyeCheckResult");
        public static bool SetRightEyeCheckResult(IepSetting* s, string v) => Write(s, "RightEyeCheckResult", v);

        /// <summary>Pre-installed (OEM) builds set this flag; a build of this folder never is one.</summary>
        public static bool IsPreInstall() => false;

        public static void LocationToStruct(IepLocation* s, double lat, double lon, bool null_value)
        {
            s->latitude = lat;
            s->longitude = lon;
            s->null_value = (byte)(null_value ? 1 : 0);
        }

        /// <summary>The location is stored as "lat;lon", or "" for no location.</summary>
        public static bool SetLocation(IepSetting* s, IepLocation* loc)
        {
            string v = loc->null_value != 0 ? "" : string.Format(CultureInfo.InvariantCulture, "{0:R};{1:R}", loc->latitude, loc->longitude);
            return Write(s, "Location", v);
        }

        public static void GetLocation(IepSetting* s, IepLocation* loc) => ParseLocation(Read(s, "Location"), loc);
        public static void GetDefaultLocation(IepSetting* s, IepLocation* loc) => ParseLocation(defaults["Location"], loc);

        private static void ParseLocation(string v, IepLocation* loc)
        {
            string[] parts = v.Split(';');
            if (parts.Length == 2)
                LocationToStruct(loc, double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), false);
            else
                LocationToStruct(loc, 0, 0, true);
        }

        public static IepSettingScene* CreateIepSettingScene()
        {
            lock (store_lock)
            {
                var list = presets.Select((p, i) => new SceneRecord { name = p.Item1, preset_type = 0, color_temperature = p.Item2, brightness = p.Item3, contrast_ratio = p.Item4, order = i }).ToList();
                if (File.Exists(SceneFile()))
                {
                    list.Clear();
                    foreach (string line in File.ReadAllLines(SceneFile()))
                    {
                        string[] f = line.Split('\t');
                        list.Add(new SceneRecord { name = f[0], preset_type = int.Parse(f[1]), color_temperature = long.Parse(f[2]), brightness = long.Parse(f[3]), contrast_ratio = long.Parse(f[4]), count = long.Parse(f[5]), order = long.Parse(f[6]) });
                    }
                }
                IepSettingScene* s = (IepSettingScene*)Marshal.AllocHGlobal(sizeof(IepSettingScene));
                s->id = ++next_id;
                scenes[s->id] = list;
                return s;
            }
        }

        public static void DestroyIepSettingScene(IepSettingScene* s)
        {
            lock (store_lock)
                scenes.Remove(s->id);
            Marshal.FreeHGlobal((IntPtr)s);
        }

        private static void SaveScenes(List<SceneRecord> list)
        {
            File.WriteAllLines(SceneFile(), list.Select(r => string.Join("\t", r.name, r.preset_type, r.color_temperature, r.brightness, r.contrast_ratio, r.count, r.order)));
        }

        private static SceneRecord Find(IepSettingScene* s, string name, bool is_preset)
        {
            return scenes[s->id].FirstOrDefault(r => r.name == name && (r.preset_type == 0) == is_preset);
        }

        /// <summary>Number of scenes; with custom_only, presets are left out.</summary>
        public static int GetSceneCount(IepSettingScene* s, bool custom_only)
        {
            lock (store_lock)
                return scenes[s->id].Count(r => !custom_only || r.preset_type != 0);
        }

        /// <summary>
        /// The index-th scene: with custom_only, custom scenes in the order they were added;
        /// otherwise all scenes, most selected first, then in the order they were added.
        /// </summary>
        public static void GetSceneAt(IepSettingScene* s, int index, bool custom_only, ref string name, ref int preset_type,
            ref long color_temperature, ref long brightness, ref long contrast_ratio, ref long count, ref long order)
        {
            lock (store_lock)
            {
                var list = custom_only
                    ? scenes[s->id].Where(r => r.preset_type != 0).OrderBy(r => r.order)
                    : scenes[s->id].OrderByDescending(r => r.count).ThenBy(r => r.order);
                SceneRecord r = list.ElementAt(index);
                name = r.name;
                preset_type = r.preset_type;
                color_temperature = r.color_temperature;
                brightness = r.brightness;
                contrast_ratio = r.contrast_ratio;
                count = r.count;
                order = r.order;
            }
        }

        /// <summary>0 = found; 1 = no such scene.</summary>
        public static long GetScene(IepSettingScene* s, string name, ref long color_temperature, ref long brightness, ref long contrast_ratio, bool is_preset)
        {
            lock (store_lock)
            {
                SceneRecord r = Find(s, name, is_preset);
                if (r == null)
                    return 1;
                color_temperature = r.color_temperature;
                brightness = r.brightness;
                contrast_ratio = r.contrast_ratio;
                return 0;
            }
        }

        public static bool SceneSelected(IepSettingScene* s, string name, bool is_preset)
        {
            lock (store_lock)
            {
                SceneRecord r = Find(s, name, is_preset);
                if (r == null)
                    return false;
                r.count++;
                SaveScenes(scenes[s->id]);
                return true;
            }
        }

        /// <summary>0 = deleted; 1 = no such custom scene (presets are never deleted).</summary>
        public static long DeleteScene(IepSettingScene* s, string name)
        {
            lock (store_lock)
            {
                SceneRecord r = Find(s, name, false);
                if (r == null)
                    return 1;
                scenes[s->id].Remove(r);
                SaveScenes(scenes[s->id]);
                return 0;
            }
        }

        /// <summary>0 = added; 2 = the name is empty or taken.</summary>
        public static long AddScene(IepSettingScene* s, string name, long color_temperature, long brightness, long contrast_ratio)
        {
            lock (store_lock)
            {
                var list = scenes[s->id];
                if (string.IsNullOrEmpty(name) || list.Any(r => r.name == name))
                    return 2;
                list.Add(new SceneRecord { name = name, preset_type = 1, color_temperature = color_temperature, brightness = brightness, contrast_ratio = contrast_ratio, order = list.Max(r => r.order) + 1 });
                SaveScenes(list);
                return 0;
            }
        }

        /// <summary>0 = changed; 1 = no such scene; 2 = the new name is empty or taken. Presets keep their name.</summary>
        public static long ModifyScene(IepSettingScene* s, string name, string new_name, long color_temperature, long brightness, long contrast_ratio, bool is_preset)
        {
            lock (store_lock)
            {
                SceneRecord r = Find(s, name, is_preset);
                if (r == null)
                    return 1;
                if (is_preset)
                    new_name = name;
                if (string.IsNullOrEmpty(new_name) || (new_name != name && scenes[s->id].Any(o => o.name == new_name)))
                    return 2;
                r.name = new_name;
                r.color_temperature = color_temperature;
                r.brightness = brightness;
                r.contrast_ratio = contrast_ratio;
                SaveScenes(scenes[s->id]);
                return 0;
            }
        }
    }
}
