/*
 * Exercises the IepFunction screen and service calls, the IepFunctionUpdate download flow and
 * IepFunctionLocation. Each test checks the state those calls leave in the static EngineState
 * fields and in the folder named by IEP_ENGINE_DIR. Each test sets what it reads: service and
 * display fields are assigned directly, the engine folder comes from an EngineFolder, and the feed
 * and location settings go through environment variables that the tests clear again. Because this
 * state is process-wide, the later assertions in a test depend on its earlier calls, so the steps
 * within a test cannot be reordered freely.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using iep_interop_main;
using Xunit;

namespace iep_app.Tests
{
    public class IepFunctionTests
    {
        [Fact]
        public void ProtectionSwitchReachesTheServiceOnlyOnceItRuns()
        {
            // Clears both flags first because EngineState is static and another test may already
            // have started the service; with the service stopped, every message send must report
            // failure.
            EngineState.service_started = EngineState.kbmon_running = false;
            Assert.False(IepFunction.IsIepKbmonRunning());
            Assert.False(IepFunction.SendControlEyeProtectMessage(false));
            Assert.False(IepFunction.SendSettingUpdateMessage());
            Assert.False(IepFunction.SendRestartKbmonMessage());

            // Starting the service is what makes the kbmon check and the later sends succeed.
            Assert.True(IepFunction.StartIepService());
            Assert.True(IepFunction.IsIepKbmonRunning());
            Assert.True(IepFunction.SendControlEyeProtectMessage(false));
            Assert.False(EngineState.eye_protect);
            Assert.True(IepFunction.SendControlEyeProtectMessage(true));
            Assert.True(EngineState.eye_protect);
            // Takes a snapshot of the reload counter so the check below needs exactly one
            // increment, not an absolute count.
            int reloaded = EngineState.settings_reloaded;
            Assert.True(IepFunction.SendSettingUpdateMessage());
            Assert.Equal(reloaded + 1, EngineState.settings_reloaded);
            Assert.True(IepFunction.SendSetBrightMessage(70));
            // uint.MaxValue is refused even while the service runs.
            Assert.False(IepFunction.SendSetBrightMessage(uint.MaxValue));
            Assert.True(IepFunction.GetMaxColorTemperature() > IepFunction.GetMinColorTemperature());
        }

        [Fact]
        public void PreviewCycleRestoresTheSavedValuesAndResetGoesToTheDefaultRecord()
        {
            using EngineFolder folder = new EngineFolder();
            IepFunction function = new IepFunction();
            function.IepFunctionInit();
            // Seeds the display before any default record exists; InitDefaultScreenSettingRecord
            // captures these values (6500, 90, 50), and the reset steps further down must return
            // to exactly them.
            EngineState.display = new DisplayRecord { color_temperature = 6500, brightness = 90, contrast_ratio = 50 };
            // With no default record yet, reset fails and the check reports none.
            Assert.False(function.ResetColorTemperature());
            Assert.False(function.CheckDefaultScreenSettingRecord());
            Assert.True(function.InitDefaultScreenSettingRecord());
            Assert.True(function.CheckDefaultScreenSettingRecord());

            EngineState.display = new DisplayRecord { color_temperature = 5000, brightness = 70, contrast_ratio = 45 };
            // Saves 5000, 70 and 45 so the Restore calls later have something to return to.
            Assert.True(function.SaveCurrentBright() && function.SaveCurrentColorTemperature()
                && function.SaveCurrentContrastRatio() && function.SaveCurrentGammaRamp());
            Assert.True(function.SetBrightness(40));
            Assert.True(function.SetColorTemperature(3000));
            Assert.True(function.SetContrastRatio(30));
            // The Set calls only stage values: the display still shows 5000 until UpdateScreen
            // applies the staged 3000, 40 and 30.
            Assert.Equal(5000, EngineState.display.color_temperature);
            Assert.True(function.UpdateScreen());
            Assert.Equal((3000, 40, 30), (EngineState.display.color_temperature, EngineState.display.brightness, EngineState.display.contrast_ratio));
            // The back of the bright queue is the last brightness applied, 40 here and 70 after
            // the restore.
            Assert.Equal(40u, function.GetBrightQueueBack());
            // Out-of-range values are refused: one above the maximum color temperature, and
            // brightness 101.
            Assert.False(function.SetColorTemperature(IepFunction.GetMaxColorTemperature() + 1));
            Assert.False(function.SetBrightness(101));

            // Restore goes back to what the Save calls stored, not to the default record.
            Assert.True(function.RestoreBright() && function.RestoreColorTemperature()
                && function.RestoreContrastRatio() && function.RestoreGammaRamp());
            Assert.Equal((5000, 70, 45), (EngineState.display.color_temperature, EngineState.display.brightness, EngineState.display.contrast_ratio));
            Assert.Equal(70u, function.GetBrightQueueBack());

            // Reset uses the default record captured earlier, giving 6500, 90 and 50 again.
            Assert.True(function.ResetColorTemperature() && function.ResetContrastRatio()
                && function.ResetScreen() && function.ResetBrightness());
            Assert.Equal((6500, 90, 50), (EngineState.display.color_temperature, EngineState.display.brightness, EngineState.display.contrast_ratio));
            function.ClearBrightQueue();
            // An empty queue reports uint.MaxValue rather than a real brightness.
            Assert.Equal(uint.MaxValue, function.GetBrightQueueBack());

            // Without IepFunctionInit, an instance scores 0 and refuses the save and mutex calls,
            // while the initialised instance scores at least 1.
            IepFunction uninitialised = new IepFunction();
            Assert.Equal(0, uninitialised.TestScreenScore());
            Assert.False(uninitialised.SaveCurrentBright());
            Assert.False(uninitialised.AcquireUpdateScreenMutex(10));
            Assert.True(function.TestScreenScore() >= 1);
        }

        [Fact]
        public void UpdateScreenMutexExcludesASecondHolderUntilReleased()
        {
            IepFunction first = new IepFunction();
            IepFunction second = new IepFunction();
            first.IepFunctionInit();
            // The second instance is set up through IepFunctionInitForScreen, which returns 0
            // here, so that both instances compete for the update-screen mutex.
            Assert.Equal(0, second.IepFunctionInitForScreen());
            Assert.True(first.AcquireUpdateScreenMutex(1000));
            // The second holder waits its 100 ms and gives up while the first still holds the
            // mutex.
            Assert.False(OnOwnThread(() => second.AcquireUpdateScreenMutex(100)));
            first.ReleaseUpdateScreenMutex();
            // After the release, the second instance gets the mutex and lets go of it on that same
            // thread before the thread ends.
            Assert.True(OnOwnThread(() =>
            {
                bool acquired = second.AcquireUpdateScreenMutex(1000);
                second.ReleaseUpdateScreenMutex();
                return acquired;
            }));
        }

        /// <summary>Runs the call on a thread of its own (a task could run inline on this one).</summary>
        private static bool OnOwnThread(Func<bool> call)
        {
            // result is written on the new thread and read only after Join returns, so the read
            // sees the call's value.
            bool result = false;
            Thread thread = new Thread(() => result = call());
            thread.Start();
            thread.Join();
            return result;
        }

        [Fact]
        public void ColorFilterOpensAndCloses()
        {
            // The return value is ignored because the service may already be running from an
            // earlier test; only the filter results below matter.
            IepFunction.StartIepService();
            Assert.Equal(0, IepFunction.OpenColorFilter());
            Assert.True(EngineState.color_filter);
            // The local filter flag follows Open and Close, and the service-side flag is checked
            // after the false message.
            Assert.True(IepFunction.SendSetColorFilterMessage(true));
            Assert.Equal(0, IepFunction.CloseColorFilter());
            Assert.False(EngineState.color_filter);
            Assert.True(IepFunction.SendSetColorFilterMessage(false));
            Assert.False(EngineState.service_color_filter);
        }

        /// <summary>Writes a feed offering version 2.0.0.0 with a package of the given size.</summary>
        private static string WriteFeed(string dir, int size)
        {
            string package = Path.Combine(dir, "iep_setup_2.0.exe");
            // Package bytes run 0, 1, 2 and so on, wrapping after 255, so a copy can be compared
            // byte for byte.
            File.WriteAllBytes(package, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            // In the file, notes holds a backslash and an n as two characters; the offer returns
            // them as a real line break, giving Faster, a newline, then Fixes.
            File.WriteAllLines(Path.Combine(dir, "update.txt"), new[] { "version=2.0.0.0", "date=2026-12-01", "notes=Faster\\nFixes", "package=iep_setup_2.0.exe" });
            // Points the update check at this folder; callers clear IEP_UPDATE_FEED at the end.
            Environment.SetEnvironmentVariable("IEP_UPDATE_FEED", dir);
            return package;
        }

        [Fact]
        public void UpdateIsOfferedForAnOlderVersionOnly()
        {
            using EngineFolder folder = new EngineFolder();
            // A feed folder that does not exist gives no offer.
            Environment.SetEnvironmentVariable("IEP_UPDATE_FEED", Path.Combine(folder.path, "none"));
            Assert.Null(IepFunctionUpdate.CheckForUpdates("1.0.0.0", 1));
            // 3 * 1024 * 1024 = 3145728 bytes is reported as "3 MB".
            string package = WriteFeed(folder.path, 3 * 1024 * 1024);
            var offer = IepFunctionUpdate.CheckForUpdates("1.5.0.0", 1);
            Assert.Equal(("2.0.0.0", "3 MB", "2026-12-01", "Faster\nFixes", package), (offer.Item1, offer.Item2, offer.Item3, offer.Item4, offer.Item5));
            // The same or a newer installed version gets null.
            Assert.Null(IepFunctionUpdate.CheckForUpdates("2.0.0.0", 1));
            Assert.Null(IepFunctionUpdate.CheckForUpdates("2.1.0.0", 1));
            Environment.SetEnvironmentVariable("IEP_UPDATE_FEED", null);
        }

        [Fact]
        public void DownloadReportsProgressAndCompletesWithTheCopiedPackage()
        {
            using EngineFolder folder = new EngineFolder();
            string package = WriteFeed(folder.path, 300 * 1024);
            // A leftover folder for an older version, which DeleteOldPack below must remove.
            Directory.CreateDirectory(Path.Combine(folder.path, "update", "1.0.0.0"));
            var events = new List<string>();
            var percents = new List<int>();
            string copied = null;
            using var done = new ManualResetEventSlim();
            IepFunctionUpdate update = new IepFunctionUpdate();
            // Start before Init has no callbacks to report to and returns non-zero.
            Assert.NotEqual(0, update.Start("2.0.0.0", package));
            // The callbacks are, in order: started, progress (total, percent, speed, level 0 to
            // 3), completed with the copied path, failed with a code, and restart. Only completed
            // and failed set done.
            Assert.Equal(0, update.Init(t => events.Add("started"), (t, total, pct, speed, level) => { percents.Add(pct); Assert.InRange(level, 0, 3); },
                (t, path) => { copied = path; done.Set(); }, (t, code) => { events.Add("failed " + code); done.Set(); }, t => events.Add("restart")));
            update.DeleteOldPack("2.0.0.0");
            Assert.False(Directory.Exists(Path.Combine(folder.path, "update", "1.0.0.0")));
            Assert.Equal(0, update.Start("2.0.0.0", package));
            // The 300 KB package gives five progress reports ending at 100, and the copy matches
            // the source.
            Assert.True(done.Wait(10000));
            Assert.Equal(new[] { "started" }, events);
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(copied));
            Assert.Equal(5, percents.Count);
            Assert.Equal(100, percents.Last());

            done.Reset();
            // Starting the same version again fires restart instead of started and still ends in
            // completed, since only completed or failed can set done.
            Assert.Equal(0, update.Start("2.0.0.0", package));
            Assert.True(done.Wait(10000));
            Assert.Equal(new[] { "started", "restart" }, events);

            done.Reset();
            File.Delete(package);
            Assert.Equal(0, update.Start("3.0.0.0", package));
            Assert.True(done.Wait(10000));
            Assert.Equal("failed 2", events.Last());
            Environment.SetEnvironmentVariable("IEP_UPDATE_FEED", null);
        }

        [Fact]
        public void StopCancelsTheDownloadAndDeletesThePackage()
        {
            using EngineFolder folder = new EngineFolder();
            string package = WriteFeed(folder.path, 1024 * 1024);
            IepFunctionUpdate update = new IepFunctionUpdate();
            bool completed = false;
            int reports = 0;
            using var stopped = new ManualResetEventSlim();
            // The first progress report stops the download and deletes its package (true), from
            // inside the callback.
            update.Init(t => { }, (t, total, pct, speed, level) =>
            {
                if (++reports == 1)
                    Assert.Equal(0, update.Stop("2.0.0.0", true));
                stopped.Set();
            }, (t, path) => completed = true, (t, code) => { }, t => { });
            Assert.Equal(0, update.Start("2.0.0.0", package));
            Assert.True(stopped.Wait(10000));
            // A second Stop after the download has ended still returns 0.
            Assert.Equal(0, update.Stop("2.0.0.0", true));
            Assert.False(completed);
            // Exactly one report and no completion show that the stop took effect before any
            // further report.
            Assert.Equal(1, reports);
            // Downloads live under update/<version> in the engine folder, and stopping with true
            // removes that folder.
            Assert.False(Directory.Exists(Path.Combine(folder.path, "update", "2.0.0.0")));
            Environment.SetEnvironmentVariable("IEP_UPDATE_FEED", null);
        }

        [Fact]
        public void LocationFixComesFromTheSettingAndNoFixAfterTheTimeout()
        {
            double latitude = 0, longitude = 0;
            bool tip = false;
            using IepFunctionLocation location = new IepFunctionLocation();
            // IEP_LOCATION set as latitude,longitude gives an immediate fix with those values.
            Environment.SetEnvironmentVariable("IEP_LOCATION", "55.7558,37.617");
            Assert.Equal(0, location.WaitForLocationReport(10000, ref latitude, ref longitude, ref tip));
            Assert.Equal((55.7558, 37.617), (latitude, longitude));
            Environment.SetEnvironmentVariable("IEP_LOCATION", null);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Without the setting the wait runs out: a 200 ms wait must take at least about 150
            // ms, return non-zero and leave tip false.
            Assert.NotEqual(0, location.WaitForLocationReport(200, ref latitude, ref longitude, ref tip));
            Assert.InRange(clock.ElapsedMilliseconds, 150, 5000);
            Assert.False(tip);
            // RequestPermissions accepts a zero window handle and returns 0.
            Assert.Equal(0, location.RequestPermissions(IntPtr.Zero, true));
        }
    }
}
