/*
 * Checks the app's logic classes with xUnit: the ranges StaticContext reads through the interop
 * setting, solar times, the eye-check cycle and its level search, vision values, location text,
 * and the two gradient walkers. Each test builds its own objects. Only the first test uses an
 * EngineFolder, which it disposes at the end. The location test changes the current culture and
 * puts it back in a finally block. Drain pulls values from a gradient until it returns null, so
 * the gradient tests compare whole sequences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using iep_app.Pages;
using iep_app.Utils;
using iep_interop_main;
using Xunit;

namespace iep_app.Tests
{
    public class AppLogicTests
    {
        [Fact]
        public void StaticContextReadsTheRangesFromTheInteropLayer()
        {
            using EngineFolder folder = new EngineFolder();
            using IepInterOpSetting setting = new IepInterOpSetting();
            // The setting is initialised before ReadStaticInfo reads from it. The asserts check
            // only the shape of the ranges: max above min, the default inside them, and a positive
            // transition duration equal to the setting's own.
            setting.IepSettingInit();
            StaticContext context = new StaticContext();
            context.ReadStaticInfo(setting);
            Assert.True(context.max_color_temp > context.min_color_temp);
            Assert.InRange(context.default_color_temp, context.min_color_temp, context.max_color_temp);
            Assert.Equal(setting.GetMaxTransitionDuration(), context.max_trans_dura);
            Assert.True(context.max_trans_dura > TimeSpan.Zero);
        }

        [Fact]
        public void SolarTimesForAPlaceAndTheirPolarCases()
        {
            SolarTimes moscow = GetSolarTime.Calculate(new Location(55.7558, 37.617), new DateTimeOffset(2024, 6, 21, 12, 0, 0, TimeSpan.FromHours(3)));
            Assert.False(moscow.is_polar_day || moscow.is_polar_night);
            // Times are compared as minutes of the day, so 03:35 is 3*60+35 = 215. Sunrise and
            // sunset each get a 20-minute window around the expected local time.
            Assert.InRange(moscow.sunrise.hour * 60 + moscow.sunrise.minute, 3 * 60 + 35, 3 * 60 + 55);
            Assert.InRange(moscow.sunset.hour * 60 + moscow.sunset.minute, 21 * 60 + 8, 21 * 60 + 28);

            Location tromso = new Location(69.65, 18.96);
            // At this latitude the June solstice gives polar day and the December solstice gives
            // polar night. Neither result may set both flags.
            SolarTimes summer = GetSolarTime.Calculate(tromso, new DateTimeOffset(2024, 6, 21, 12, 0, 0, TimeSpan.FromHours(2)));
            Assert.True(summer.is_polar_day);
            Assert.False(summer.is_polar_night);
            SolarTimes winter = GetSolarTime.Calculate(tromso, new DateTimeOffset(2024, 12, 21, 12, 0, 0, TimeSpan.FromHours(1)));
            Assert.True(winter.is_polar_night);
            Assert.False(winter.is_polar_day);
        }

        [Fact]
        public void EyeCheckingPassesThreeRightInARowAndFailsOnFourErrors()
        {
            EyeChecking checking = new EyeChecking();
            Assert.Equal(checking.GetNextDirection(), checking.GetDirection());
            checking.InitEyeCheckCycle();
            // The miss on the second answer does not end the cycle. Success comes on the fifth
            // answer, after three rights in a row.
            Assert.Equal(EResult.Unknown, checking.Examine(true));
            Assert.Equal(EResult.Unknown, checking.Examine(false));
            Assert.Equal(EResult.Unknown, checking.Examine(true));
            Assert.Equal(EResult.Unknown, checking.Examine(true));
            Assert.Equal(EResult.Success, checking.Examine(true));

            // Counting from the Success, right answers between the wrong ones do not clear them.
            // The fourth wrong answer gives Failure, and ExamineFailure then reports Failure too.
            foreach (bool answer in new[] { false, true, false, true, false })
                Assert.Equal(EResult.Unknown, checking.Examine(answer));
            Assert.Equal(EResult.Failure, checking.Examine(false));
            Assert.Equal(EResult.Failure, checking.ExamineFailure());
        }

        [Fact]
        public void EyeCheckingLevelSearchEndsWhereItTurnsBack()
        {
            EyeChecking checking = new EyeChecking();
            checking.InitEyeVisionLevel(EyeVisionResult.Result_15);
            // Starting at 15, a pass moves up to 16 and a fail there ends the search (null). The
            // final level is the last one passed, 15.
            Assert.Equal(EyeVisionResult.Result_16, checking.GetNextLevel(EResult.Success));
            Assert.Null(checking.GetNextLevel(EResult.Failure));
            Assert.Equal(EyeVisionResult.Result_15, checking.GetFinalLevel());

            checking.InitEyeVisionLevel(EyeVisionResult.Result_12);
            // Failing at 12 and then at 11 ends at Result_Min rather than at a numbered level.
            Assert.Equal(EyeVisionResult.Result_11, checking.GetNextLevel(EResult.Failure));
            Assert.Null(checking.GetNextLevel(EResult.Failure));
            Assert.Equal(EyeVisionResult.Result_Min, checking.GetFinalLevel());

            checking.InitEyeVisionLevel(EyeVisionResult.Result_23);
            // A pass at 23 gives no next level, and 23 stays as the final level.
            Assert.Null(checking.GetNextLevel(EResult.Success));
            Assert.Equal(EyeVisionResult.Result_23, checking.GetFinalLevel());

            checking.InitEyeVisionLevel(EyeVisionResult.Result_14);
            // A fail at 14 moves down to 13, and a pass there ends the search with 13 as the
            // result.
            Assert.Equal(EyeVisionResult.Result_13, checking.GetNextLevel(EResult.Failure));
            Assert.Null(checking.GetNextLevel(EResult.Success));
            Assert.Equal(EyeVisionResult.Result_13, checking.GetFinalLevel());
        }

        [Fact]
        public void EyeVisionValueGoesFromDecimalAndBack()
        {
            // "1.0" maps to Result_21, which reads back as "1.0" decimal and "5.0" logarithmic. An
            // empty string, "1" without a decimal part, and a default value all count as empty.
            EyeVisionValue normal = new EyeVisionValue(EyeVisionValue.GetEyeVisionResultFromDecimal("1.0"));
            Assert.Equal(EyeVisionResult.Result_21, normal.Result);
            Assert.Equal("1.0", normal.DecimalResult);
            Assert.Equal("5.0", normal.LogarithmResult);
            Assert.False(normal.IsEmpty());
            Assert.True(new EyeVisionValue(EyeVisionValue.GetEyeVisionResultFromDecimal("")).IsEmpty());
            Assert.True(new EyeVisionValue(EyeVisionValue.GetEyeVisionResultFromDecimal("1")).IsEmpty());
            Assert.Equal("", new EyeVisionValue().DecimalResult);
        }

        [Fact]
        public void LocationTextShownInSettingsReadsBackInEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // ru-RU writes decimals with a comma. The shown text must still use points, with
                // the longitude padded to three whole digits, and must parse back to the same
                // location.
                CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
                Location moscow = new Location(55.7558, 37.617);
                Assert.Equal("55.7558, 037.617", moscow.ToString());
                Assert.True(GeoLocation.TryParse(moscow.ToString()).IsEqual(moscow));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The separator here is a full-width comma. N gives a positive latitude and W a
            // negative longitude, while text with no numbers gives null.
            Assert.True(GeoLocation.TryParse("30N，120W").IsEqual(new Location(30, -120)));
            Assert.Null(GeoLocation.TryParse("north"));
        }

        /// <summary>
        /// Stops at the first null. A source that never returns null would loop forever.
        /// </summary>
        private static List<uint> Drain(Func<uint?> next)
        {
            var values = new List<uint>();
            for (uint? v = next(); v != null; v = next())
                values.Add(v.Value);
            return values;
        }

        [Fact]
        public void GradientValueTriesTheTargetThenStepsBackTowardTheCurrentValue()
        {
            GradientValue gradient = new GradientValue(50, 2, 10);
            gradient.SetCurrentValue(62);
            gradient.SetTargetValue(80);
            // From 62 toward 80, the target comes first and then steps of 3 go back toward 62,
            // stopping at 65.
            Assert.Equal(new uint[] { 80, 77, 74, 71, 68, 65 }, Drain(gradient.GetValue));

            gradient.SetCurrentValue(30);
            gradient.SetTargetValue(56);
            // This walk stops at 50 instead of reaching the current value 30. Equal current and
            // target values yield nothing.
            Assert.Equal(new uint[] { 56, 54, 52, 50 }, Drain(gradient.GetValue));

            gradient.SetCurrentValue(56);
            gradient.SetTargetValue(56);
            Assert.Empty(Drain(gradient.GetValue));

            // A preferred step below one still moves one unit at a time.
            GradientValue fine = new GradientValue(50, 0.5, 10);
            fine.SetCurrentValue(50);
            fine.SetTargetValue(52);
            Assert.Equal(new uint[] { 52, 51 }, Drain(fine.GetValue));
        }

        [Fact]
        public void GradientCenterValueJumpsWhenFixedAndWalksTheWholePathOtherwise()
        {
            GradientCenterValue gradient = new GradientCenterValue(50, 10, 3);
            gradient.SetTargetValue(20);
            // The values start at the target and walk back to 50 in steps of 10. A fixed target
            // instead sets the current value at once and yields only that value.
            Assert.Equal(new uint[] { 20, 30, 40, 50 }, Drain(gradient.GetValue));
            gradient.SetTargetValue(75, true);
            Assert.Equal(75u, gradient.GetCurrentValue());
            Assert.Equal(new uint[] { 75 }, Drain(gradient.GetValue));

            GradientCenterValue fine = new GradientCenterValue(50, 0.5, 10);
            fine.SetTargetValue(52);
            // With a step of 0.5 the walk still moves one unit at a time: 52, 51, 50.
            Assert.Equal(new uint[] { 52, 51, 50 }, Drain(fine.GetValue));
        }
    }
}
