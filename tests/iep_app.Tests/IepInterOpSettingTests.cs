/*
 * Checks IepInterOpSetting, a settings store kept in the folder named by IEP_ENGINE_DIR, together
 * with the Log writer. Every test opens a fresh EngineFolder, so the store starts empty and
 * returns its defaults. Persistence is shown by writing through one instance and reading the
 * values back through a later instance opened over the same folder. NewSetting pairs construction
 * with IepSettingInit, so every instance the tests use is initialised.
 */
using System;
using System.IO;
using System.Linq;
using iep_interop_main;
using Xunit;

namespace iep_app.Tests
{
    public class IepInterOpSettingTests
    {
        private static IepInterOpSetting NewSetting()
        {
            IepInterOpSetting setting = new IepInterOpSetting();
            setting.IepSettingInit();
            return setting;
        }

        [Fact]
        public void SettingWrittenByOneInstanceIsReadByTheNext()
        {
            using EngineFolder folder = new EngineFolder();
            // The first instance is disposed before the second opens, so the values can reach the
            // second only through what was stored.
            using (IepInterOpSetting first = NewSetting())
            {
                Assert.True(first.SetDayTimeColorTemperature(5100));
                Assert.True(first.SetEnableEyeProtect(false));
                Assert.True(first.SetBusyInterval(TimeSpan.FromMinutes(50)));
                Assert.True(first.SetTransitionDuration(TimeSpan.FromMinutes(40)));
                Assert.True(first.SetCurrentTheme("DarkTheme"));
                Assert.True(first.SetActiveScene("read_scene"));
                Assert.True(first.SetLeftEyeCheckResult("0.8"));
            }
            using IepInterOpSetting second = NewSetting();
            Assert.Equal(5100, second.GetDayTimeColorTemperature());
            Assert.False(second.IsEnableEyeProtect());
            Assert.Equal(TimeSpan.FromMinutes(50), second.GetBusyInterval());
            Assert.Equal(TimeSpan.FromMinutes(40), second.GetTransitionDuration());
            Assert.Equal("DarkTheme", second.GetCurrentTheme());
            Assert.Equal("read_scene", second.GetActiveScene());
            Assert.Equal("0.8", second.GetLeftEyeCheckResult());
            // A value that was never set reads back as an empty string.
            Assert.Equal("", second.GetRightEyeCheckResult());
        }

        [Fact]
        public void FreshStoreGivesTheDefaultsAndNonZeroDivisors()
        {
            using EngineFolder folder = new EngineFolder();
            using IepInterOpSetting setting = NewSetting();
            // On an empty store every getter returns its default.
            Assert.Equal(setting.GetDefaultDayTimeColorTemperature(), setting.GetDayTimeColorTemperature());
            Assert.Equal(setting.GetDefaultTransitionDuration(), setting.GetTransitionDuration());
            Assert.True(setting.GetDefaultSunriseTime().IsEqual(setting.GetSunriseTime()));
            Assert.True(setting.GetDefaultTimeLimitMax().IsEqual(setting.GetTimeLimitMax()));
            Assert.Equal(setting.GetDefaultBusyInterval(), setting.GetBusyInterval());
            // A positive maximum duration and ordered time limits are what the test name calls
            // non-zero divisors; the default duration must also stay within the maximum.
            Assert.True(setting.GetMaxTransitionDuration() > TimeSpan.Zero);
            Assert.True(setting.GetDefaultTransitionDuration() <= setting.GetMaxTransitionDuration());
            Assert.True(setting.GetTimeLimitMin().IsLessThan(setting.GetTimeLimitMax()));
            // The default location is an object with null_value set, not null.
            Location loc = setting.GetLocation();
            Assert.NotNull(loc);
            Assert.True(loc.null_value);
        }

        [Fact]
        public void TimesGoToSecondsSinceMidnightAndBack()
        {
            using EngineFolder folder = new EngineFolder();
            using IepInterOpSetting setting = NewSetting();
            // Times are stored as seconds since midnight: 1:30:15 is 5415 and 23:59:59 is 86399,
            // the last second of the day, and both must come back unchanged.
            Assert.True(setting.SetTimeLimitMin(new TimePoint(1, 30, 15)));
            Assert.True(setting.SetTimeLimitMax(new TimePoint(23, 59, 59)));
            Assert.True(setting.SetSunsetTime(new TimePoint(19, 5, 0)));
            TimePoint min = setting.GetTimeLimitMin();
            TimePoint max = setting.GetTimeLimitMax();
            Assert.Equal((1, 30, 15), (min.hour, min.minute, min.second));
            Assert.Equal((23, 59, 59), (max.hour, max.minute, max.second));
            // ToString shows hours and minutes as two digits each and drops the seconds.
            Assert.Equal("19:05", setting.GetSunsetTime().ToString());
            // null is refused with false by the time setters and the span setter alike.
            Assert.False(setting.SetTimeLimitMin(null));
            Assert.False(setting.SetSunriseTime(null));
            Assert.False(setting.SetBusyInterval(null));
            // Passing a TimeSpan to a time setter throws InvalidCastException instead of returning
            // false.
            Assert.Throws<InvalidCastException>(() => setting.SetSunriseTime(TimeSpan.FromHours(1)));
        }

        [Fact]
        public void LocationIsStoredAndClearedWithNoLocation()
        {
            using EngineFolder folder = new EngineFolder();
            using IepInterOpSetting setting = NewSetting();
            Location moscow = new Location(55.7558, 37.617);
            Assert.True(setting.SetLocation(moscow));
            Assert.True(setting.GetLocation().IsEqual(moscow));
            // An empty Location clears the stored one, which then reads back with null_value set.
            Assert.True(setting.SetLocation(new Location()));
            Assert.True(setting.GetLocation().null_value);
            Assert.True(setting.GetDefaultLocation().null_value);
        }

        [Fact]
        public void ScenesAreListedAddedChangedSelectedAndDeleted()
        {
            using EngineFolder folder = new EngineFolder();
            using IepInterOpSetting setting = NewSetting();
            string[] presets = { "office_scene", "study_scene", "game_scene", "video_scene", "read_scene" };
            // A fresh store lists the five presets in this order, all with preset_type 0, and no
            // custom scenes.
            Assert.Equal(presets, setting.GetSortedScenes().Select(s => s.name));
            Assert.All(setting.GetSortedScenes(), s => Assert.Equal(0, s.preset_type));
            Assert.Empty(setting.GetCustomScenes());

            // Adding fails on a name already in use, whether by a custom scene or a preset.
            Assert.Equal(0, setting.AddScene("mine", 4000, 40, 30));
            Assert.NotEqual(0, setting.AddScene("mine", 4100, 41, 31));
            Assert.NotEqual(0, setting.AddScene("office_scene", 4100, 41, 31));
            long ct = 0, br = 0, contrast = 0;
            // With the last argument false the custom scene mine is found; with true the same name
            // is not.
            Assert.Equal(0, setting.GetScene("mine", ref ct, ref br, ref contrast, false));
            Assert.Equal((4000L, 40L, 30L), (ct, br, contrast));
            Assert.NotEqual(0, setting.GetScene("mine", ref ct, ref br, ref contrast, true));

            // Renames mine to evening and gives it new values.
            Assert.Equal(0, setting.ModifyScene("mine", "evening", 3500, 35, 25, false));
            Assert.Equal(new[] { "evening" }, setting.GetCustomScenes().Select(s => s.name));
            // Afterwards the preset is still found under read_scene, now with 4400.
            Assert.Equal(0, setting.ModifyScene("read_scene", "renamed", 4400, 50, 40, true));
            Assert.Equal(0, setting.GetScene("read_scene", ref ct, ref br, ref contrast, true));
            Assert.Equal(4400L, ct);

            // Selections are counted: evening, picked twice, sorts ahead of game_scene, picked
            // once, which sorts ahead of the unpicked presets.
            Assert.True(setting.SceneSelected("evening", false));
            Assert.True(setting.SceneSelected("evening", false));
            Assert.True(setting.SceneSelected("game_scene", true));
            Assert.Equal(new[] { "evening", "game_scene", "office_scene" }, setting.GetSortedScenes().Take(3).Select(s => s.name));

            // A new instance on the same folder keeps this ranking, so selections are stored.
            using (IepInterOpSetting reopened = NewSetting())
                Assert.Equal("evening", reopened.GetSortedScenes()[0].name);

            // Presets cannot be deleted; a custom scene can be deleted once, and a second delete
            // fails.
            Assert.NotEqual(0, setting.DeleteScene("office_scene"));
            Assert.Equal(0, setting.DeleteScene("evening"));
            Assert.NotEqual(0, setting.DeleteScene("evening"));
            Assert.NotEqual(0, setting.GetScene("nowhere", ref ct, ref br, ref contrast, false));
            Assert.False(setting.SceneSelected("nowhere", false));
            // Only the five presets remain after evening is gone.
            Assert.Equal(5, setting.GetSortedScenes().Count);
        }

        [Fact]
        public void LogWritesTimedLinesWithTheirLevel()
        {
            using EngineFolder folder = new EngineFolder();
            Log.LogInitialize(folder.path, "test.log", 1, false, 137);
            Log.LogInfo("started {0}", 7);
            Log.LogWarn("Failed to SetSunsetTime");
            Log.LogError("exception error: {0:X}", 255);
            // Shuts down before reading, so the file holds all three lines.
            Log.LogShutDown();
            // Each line starts with a 23-character timestamp that DateTime can parse and ends with
            // the level in brackets and the formatted message, so 255 with {0:X} becomes FF.
            string[] lines = File.ReadAllLines(Path.Combine(folder.path, "test.log"));
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("[INFO] started 7", lines[0]);
            Assert.EndsWith("[WARN] Failed to SetSunsetTime", lines[1]);
            Assert.EndsWith("[ERROR] exception error: FF", lines[2]);
            Assert.True(DateTime.TryParse(lines[0].Substring(0, 23), out _));
        }
    }
}
