/*
 * Drives a WPF page that shows a 24-hour ring clock, split into sunrise, day, sunset and night
 * arcs, with a sun marker at the current time. It also works out the colour temperature,
 * brightness and contrast for that time from the day and night settings in a shared
 * DynamicContext. InitStableInfo turns sunrise, sunset and the transition settings into four start
 * times and spans, which GetSunState, InitVolatileInfo and the drawing methods all read. A
 * one-second clock timer keeps the page current, while a 20 ms timer runs a ten-second preview
 * that sweeps a full day and pushes each value to a ScreenPreview. preview_dict hands the
 * ScreenPreview between this preview and PreviewButton previews, and stops it when the last one
 * ends.
 */
using iep_app.Controls;
using iep_app.Utils;
using iep_interop_main;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace iep_app.Pages
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        //并发预览同步委托函数
        public async void WaitForPreviewCanceled(Action? action)
        {
            // Runs every registered stop action first, so each active preview resets its own
            // controls before the shared ScreenPreview is torn down.
            foreach (var kvp in preview_dict)
            {
                kvp.Value();
            }
            if (preview_dict.Count > 0)
            {
                // A ScreenPreview is stopped only when a preview was registered. The field is
                // nulled before the await, so code running while Stop completes sees no active
                // preview, and the click handlers would build a new one.
                preview_dict.Clear();
                var temp = screen_preview;
                screen_preview = null;
                await temp.Stop(null, true);
            }
            // action runs on a new thread once the stop has finished, so it does not run on the UI
            // thread, and anything it does with WPF elements has to go through the Dispatcher. A
            // null action leaves the thread with nothing to do.
            Thread thread = new Thread(()=>
            {
                
                if(action != null)action();
            });
            thread.Start();



        }
        public MainPage()
        {
            // dyn_context must be taken from the main window before InitMainPage runs, because
            // InitStableInfo and InitVolatileInfo read its times, transition settings and day and
            // night values.
            MainWindow main_window = (MainWindow)App.Current.MainWindow;
            dyn_context = main_window.dyn_context;

            InitializeComponent();

            // context is created after InitializeComponent but before InitMainPage, which writes
            // the computed times and current values into it. It becomes the DataContext only after
            // those values are filled.
            context = new MainPageContext();

            InitMainPage();
            DataContext = context;

            //倒计时
            timeout_timer.Interval = TimeSpan.FromMilliseconds(20);
            // The countdown timer is only wired here. general_preview_btn_Click starts it, and it
            // ticks every 20 ms during a preview.
            timeout_timer.Tick += Timeout_timer_Tick;
        }
        ~MainPage()
        {
            clock_timer.Stop();
        }

        #region 界面逻辑
        /// <summary>
        /// Order matters here. InitSunClockCanvas adds the four arc paths before the sun, so the
        /// sun is drawn on top. InitStableInfo must run before InitVolatileInfo and DrawSunRing,
        /// because both read the start times and spans it sets. StableInfoUpdated stamps today's
        /// date, so the first clock tick does not recompute the same data.
        /// </summary>
        private void InitMainPage()
        {
            StableInfoUpdated();
            InitSunClockCanvas();
            InitStableInfo();
            InitVolatileInfo();

            DrawSunRing();
            DrawSun();

            //时间线程
            clock_timer.Interval = TimeSpan.FromSeconds(1);
            // ClockUpdate runs once a second on the UI thread and recomputes the ring only when
            // its checks require it.
            clock_timer.Tick += ClockUpdate;
            clock_timer.Start();
        }

        /// <summary>
        /// Recomputes everything in the same order as InitMainPage without re-adding canvas
        /// children, since DrawSunRing and DrawSun add their shapes only when they are absent.
        /// </summary>
        public void UpDateMainPage()
        {
            StableInfoUpdated();
            InitStableInfo();
            InitVolatileInfo();

            DrawSunRing();
            DrawSun();
        }
        //获取日出日落 天 夜 进度
        private double GetTransitionRate(SunState sun_state)
        {
            // The rate comes from TimePoint.AtRange for the current time within the sunrise or
            // sunset window and feeds the blend in InitVolatileInfo. Day, Night and any other
            // state return 1.0, which InitVolatileInfo does not use for those states.
            TimePoint cur_tp = new(context.CurTime);
            switch (sun_state)
            {
                case SunState.Sunrise:
                    return cur_tp.AtRange(sunrise_start_time, sunrise_span);
                case SunState.Day:
                    return 1.0;
                case SunState.Sunset:
                    return cur_tp.AtRange(sunset_start_time, sunset_span);
                case SunState.Night:
                    return 1.0;
                default: return 1.0;
            }
        }
        private SunState GetSunState()
        {
            // Sunrise and day are tested as one window starting at sunrise_start_time, since the
            // day phase follows sunrise directly, and the first sunrise_span of that window is
            // Sunrise. Any time outside that window and the sunset window counts as Night. With
            // the boundaries from InitStableInfo's example, 05:30 is Sunrise, 12:00 is Day, 18:00
            // is Sunset and 23:00 is Night.
            TimePoint cur_tp = new(context.CurTime);
            if (cur_tp.InRange(sunrise_start_time, sunrise_span + day_span))
            {
                if (cur_tp.InRange(sunrise_start_time, sunrise_span)) return SunState.Sunrise;
                return SunState.Day;
            }
            else if (cur_tp.InRange(sunset_start_time, sunset_span))
            {
                return SunState.Sunset;
            }
            return SunState.Night;
        }

        #region 太阳图钟
        private void InitSunClockCanvas()
        {
            sunrise_path.Fill = sunrise_color;
            sun_clock_canvas.Children.Add(sunrise_path);
            sunset_path.Fill = sunset_color;
            sun_clock_canvas.Children.Add(sunset_path);
            day_path.Fill = day_color;
            sun_clock_canvas.Children.Add(day_path);
            night_path.Fill = night_color;
            sun_clock_canvas.Children.Add(night_path);

            // The sun is 30 px across, the same width as the ring between in_arc_r and out_arc_r.
            // It is added after the paths so it stays on top.
            sun.Height = sun.Width = 30;
            sun.Fill = sun_color;
            sun_clock_canvas.Children.Add(sun);
        }
        private void InitStableInfo()
        {
            // Computes the four phases of the ring. In automatic mode with a location whose
            // null_value is false, sunrise and sunset come from GetSolarTime for today, together
            // with the polar day and night flags. Otherwise the manually stored times are used and
            // both polar flags stay false.
            TimeSpan dyn_trans_dura = dyn_context.TransDura;
            int dyn_trans_offset = dyn_context.TransOffset;
            //sunrise场合的调整
            bool use_auto_solar_time = false;
            bool is_polar_day = false, is_polar_night = false;
            if (!dyn_context.IsManualMode)
            {
                Location loc = dyn_context.CurLocation;

                if (!loc.null_value)
                {
                    SolarTimes solar_times = GetSolarTime.Calculate(loc, DateTimeOffset.Now);

                    context.SunriseTime = solar_times.sunrise;
                    context.SunsetTime = solar_times.sunset;
                    is_polar_day = solar_times.is_polar_day;
                    is_polar_night = solar_times.is_polar_night;
                    use_auto_solar_time = true;
                }
            }
            if (!use_auto_solar_time)
            {
                context.SunriseTime = dyn_context.SunriseTime;
                context.SunsetTime = dyn_context.SunsetTime;
            }

            TimeSpan temp;
            // The transition length is split by TransOffset as a percentage. sunrise_act is the
            // part that lies in the night (before sunrise and after sunset), and sunset_act is the
            // part inside the day (after sunrise and before sunset). Both are truncated to whole
            // seconds. Example: 60 minutes with offset 30 gives sunrise_act 42 min and sunset_act
            // 18 min.
            TimeSpan sunrise_act = TimeSpan.FromTicks(dyn_trans_dura.Ticks * (100 - dyn_trans_offset) / 100); 
            sunrise_act = TimeSpan.FromSeconds((long)sunrise_act.TotalSeconds);
            temp = TimeSpan.FromTicks(dyn_trans_dura.Ticks * dyn_trans_offset / 100);
            TimeSpan sunset_act = TimeSpan.FromSeconds((long)temp.TotalSeconds);//计算转场时间

            day_span = TimePoint.GetSpan(context.SunriseTime, context.SunsetTime);
            night_span = TimePoint.GetSpan(context.SunsetTime, context.SunriseTime);
            // The polar flags override the computed spans, so the ring is all day or all night.
            if (is_polar_day)
            {
                day_span = new TimeSpan(24, 0, 0);
                night_span = new TimeSpan(0, 0, 0);
            }
            if (is_polar_night)
            {
                day_span = new TimeSpan(0, 0, 0);
                night_span = new TimeSpan(24, 0, 0);
            }
            // Each part is taken twice from its own half (the day loses sunset_act after sunrise
            // and again before sunset), so it is capped at half that half; otherwise day_span or
            // night_span below would go negative. Under polar day, night_span is zero, so
            // sunrise_act becomes zero.
            if(day_span <= (sunset_act + sunset_act))
            {
                sunset_act = TimeSpan.FromTicks(day_span.Ticks / 2);
            }
            if (night_span <= (sunrise_act + sunrise_act))
            {
                sunrise_act = TimeSpan.FromTicks(night_span.Ticks / 2);
            }

            // The sunrise transition runs from sunrise_act before sunrise to sunset_act after it,
            // and the sunset transition runs from sunset_act before sunset to sunrise_act after
            // it. The four spans still add up to the day_span plus night_span computed above.
            // Example: sunrise 06:00, sunset 18:00 and 42/18 minutes give sunrise 05:18 for 60
            // min, day 06:18 for 11 h 24 min, sunset 17:42 for 60 min and night 18:42 for 10 h 36
            // min, ending back at 05:18.
            sunrise_start_time = context.SunriseTime.Substract(sunrise_act);
            sunset_start_time = context.SunsetTime.Substract(sunset_act);
            sunrise_span = sunset_span = sunset_act + sunrise_act;
            day_start_time = context.SunriseTime.Add(sunset_act);
            day_span = day_span - sunset_act - sunset_act;
            night_start_time = context.SunsetTime.Add(sunrise_act);
            night_span = night_span - sunrise_act - sunrise_act;
        }
        private void DrawSunRing()
        {
            // Each phase is handled in three cases. A span of zero or less gets an empty geometry,
            // a span under 360 degrees gets an arc ring, and a full 360 degrees gets two
            // concentric circles, because an arc whose end equals its start draws nothing. A
            // GeometryGroup fills with EvenOdd by default, so the two circles render as a ring.
            double srst_agl = TimeToAngle(sunrise_start_time);
            double sr_agl = SpanToAngle(sunrise_span);
            double sst_agl = TimeToAngle(sunset_start_time);
            double ss_agl = SpanToAngle(sunset_span);
            double dst_agl = TimeToAngle(day_start_time);
            double day_agl = SpanToAngle(day_span);
            double nst_agl = TimeToAngle(night_start_time);
            double night_agl = SpanToAngle(night_span);

            if (sr_agl <= 0)
            {
                PathGeometry geo = new PathGeometry();
                sunrise_path.Data = geo;
                // Paths are added only when absent, so repeated redraws from ClockUpdate or
                // UpDateMainPage just replace Data.
                if (!sun_clock_canvas.Children.Contains(sunrise_path))
                    sun_clock_canvas.Children.Add(sunrise_path);
            }
            else if (sr_agl > 0 && sr_agl < 360)
            {
                PathGeometry geo = DrawArcRing(srst_agl, sr_agl);
                sunrise_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(sunrise_path))
                    sun_clock_canvas.Children.Add(sunrise_path);
            }
            else if (sr_agl >= 360)
            {
                EllipseGeometry geo1 = new EllipseGeometry(new Point(center_x, center_y), out_arc_r, out_arc_r);
                EllipseGeometry geo2 = new EllipseGeometry(new Point(center_x, center_y), in_arc_r, in_arc_r);
                GeometryGroup geometry = new GeometryGroup();
                geometry.Children.Add(geo1);
                geometry.Children.Add(geo2);
                sunrise_path.Data = geometry;
                if (!sun_clock_canvas.Children.Contains(sunrise_path))
                    sun_clock_canvas.Children.Add(sunrise_path);
            }

            if (ss_agl <= 0)
            {
                PathGeometry geo = new PathGeometry();
                sunset_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(sunset_path))
                    sun_clock_canvas.Children.Add(sunset_path);
            }
            else if (ss_agl > 0 && ss_agl < 360)
            {
                PathGeometry geo = DrawArcRing(sst_agl, ss_agl);
                sunset_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(sunset_path))
                    sun_clock_canvas.Children.Add(sunset_path);
            }
            else if (ss_agl >= 360)
            {
                EllipseGeometry geo1 = new EllipseGeometry(new Point(center_x, center_y), out_arc_r, out_arc_r);
                EllipseGeometry geo2 = new EllipseGeometry(new Point(center_x, center_y), in_arc_r, in_arc_r);
                GeometryGroup geometry = new GeometryGroup();
                geometry.Children.Add(geo1);
                geometry.Children.Add(geo2);
                sunset_path.Data = geometry;
                if (!sun_clock_canvas.Children.Contains(sunset_path))
                    sun_clock_canvas.Children.Add(sunset_path);
            }

            if (day_agl <= 0)
            {
                PathGeometry geo = new PathGeometry();
                day_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(day_path))
                    sun_clock_canvas.Children.Add(day_path);
            }
            else if (day_agl > 0 && day_agl < 360)
            {
                PathGeometry geo = DrawArcRing(dst_agl, day_agl);
                day_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(day_path))
                    sun_clock_canvas.Children.Add(day_path);
            }
            else if (day_agl >= 360)
            {
                EllipseGeometry geo1 = new EllipseGeometry(new Point(center_x, center_y), out_arc_r, out_arc_r);
                EllipseGeometry geo2 = new EllipseGeometry(new Point(center_x, center_y), in_arc_r, in_arc_r);
                GeometryGroup geometry = new GeometryGroup();
                geometry.Children.Add(geo1);
                geometry.Children.Add(geo2);
                day_path.Data = geometry;
                if (!sun_clock_canvas.Children.Contains(day_path))
                    sun_clock_canvas.Children.Add(day_path);
            }

            if (night_agl <= 0)
            {
                PathGeometry geo = new PathGeometry();
                night_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(night_path))
                    sun_clock_canvas.Children.Add(night_path);
            }
            else if (night_agl > 0 && night_agl < 360)
            {
                PathGeometry geo = DrawArcRing(nst_agl, night_agl);
                night_path.Data = geo;
                if (!sun_clock_canvas.Children.Contains(night_path))
                    sun_clock_canvas.Children.Add(night_path);
            }
            else if (night_agl >= 360)
            {
                EllipseGeometry geo1 = new EllipseGeometry(new Point(center_x, center_y), out_arc_r, out_arc_r);
                EllipseGeometry geo2 = new EllipseGeometry(new Point(center_x, center_y), in_arc_r, in_arc_r);
                GeometryGroup geometry = new GeometryGroup();
                geometry.Children.Add(geo1);
                geometry.Children.Add(geo2);
                night_path.Data = geometry;
                if (!sun_clock_canvas.Children.Contains(night_path))
                    sun_clock_canvas.Children.Add(night_path);
            }
        }
        private void DrawSun()
        {
            // Only the first point is used. Canvas.Left and Top are offset by sun_r, so the 30 px
            // ellipse is centred on the trace circle.
            var (rising, setting) = GetSunPoint();
            sun.SetValue(Canvas.LeftProperty, rising.X - sun_r);
            sun.SetValue(Canvas.TopProperty, rising.Y - sun_r);
            if (!sun_clock_canvas.Children.Contains(sun))
                sun_clock_canvas.Children.Add(sun);
        }
        private Tuple<Point, Point> GetSunPoint()
        {
            // Places the sun on the circle of radius sun_trace_r (122), midway between the ring
            // edges, at the angle for the current time. Screen y grows downward, so the sine term
            // is subtracted from center_y. setting is the same point reflected through the centre.
            double cur_agl = TimeToAngle(new TimePoint(context.CurTime));
            double cur_radian = AngleToRad(cur_agl);
            Point rising = new Point(center_x + sun_trace_r * Math.Cos(cur_radian), center_y - sun_trace_r * Math.Sin(cur_radian));
            Point setting = new Point(center_x - sun_trace_r * Math.Cos(cur_radian), center_y + sun_trace_r * Math.Sin(cur_radian));
            return new Tuple<Point, Point>(rising, setting);
        }
        private PathGeometry DrawArcRing(double start_agl, double agl_span)
        {
            // Builds a closed band: an outer arc from start to end, a line inward, an inner arc
            // back, and a line out again. Angles decrease as time advances, so the outer arc
            // sweeps clockwise on screen and the inner arc counterclockwise. IsLargeArc is needed
            // past 180 degrees, or WPF would take the short way between the same endpoints.
            bool is_reflex_angle = agl_span > 180;
            double end_agl = start_agl - agl_span;
            // start_agl comes from TimeToAngle, so it lies in [0, 360), and agl_span is below 360
            // on this path, so one wrap is enough. Example: a 05:30 start is 7.5 degrees, and a 15
            // degree span ends at -7.5, which wraps to 352.5.
            if (end_agl < 0) end_agl += 360;

            double start_radian = AngleToRad(start_agl);
            double end_radian = AngleToRad(end_agl);

            double costheta1 = Math.Cos(start_radian), sintheta1 = Math.Sin(start_radian);
            double costheta2 = Math.Cos(end_radian), sintheta2 = Math.Sin(end_radian);

            // Angles are measured counterclockwise on a y-down canvas, so the points use center_y
            // minus r times the sine, as in GetSunPoint.
            Point out_p1 = new Point(center_x + out_arc_r * costheta1, center_y - out_arc_r * sintheta1),
                in_p1 = new Point(center_x + in_arc_r * costheta1, center_y - in_arc_r * sintheta1),
                out_p2 = new Point(center_x + out_arc_r * costheta2, center_y - out_arc_r * sintheta2),
                in_p2 = new Point(center_x + in_arc_r * costheta2, center_y - in_arc_r * sintheta2);

            Size out_arc_size = new Size(out_arc_r, out_arc_r), in_arc_size = new Size(in_arc_r, in_arc_r);
            SweepDirection s1 = SweepDirection.Clockwise, s2 = SweepDirection.Counterclockwise;

            PathGeometry pathGeometry = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.StartPoint = out_p1;
            figure.IsClosed = false;
            figure.Segments.Add(new ArcSegment()
            {
                Point = out_p2,
                Size = out_arc_size,
                IsLargeArc = is_reflex_angle,
                SweepDirection = s1
            });
            figure.Segments.Add(new LineSegment()
            {
                Point = in_p2
            });
            figure.Segments.Add(new ArcSegment()
            {
                Point = in_p1,
                Size = in_arc_size,
                IsLargeArc = is_reflex_angle,
                SweepDirection = s2
            });
            figure.Segments.Add(new LineSegment()
            {
                Point = out_p1
            });
            pathGeometry.Figures.Add(figure);
            return pathGeometry;
        }
        #endregion


        #region 时间线程触发更新函数
        private void ClockUpdate(object? sender, EventArgs e)
        {
            //合法性检测
            if (context.CurTime == DateTime.Now)
                return;
            //更新当前时间
            context.CurTime = DateTime.Now;
            // The time is refreshed every second. The phase boundaries are recomputed and the ring
            // redrawn only when the date changes or dyn_context.should_update is set.
            // StableInfoUpdated runs before InitStableInfo, so the flag is cleared and the date
            // stamped for this pass. The current values and the sun move on every tick.
            if (IsStableInfoShouldUpdate())
            {
                StableInfoUpdated();
                InitStableInfo();
                DrawSunRing();
            }

            //重算当前信息
            InitVolatileInfo();
            //重新绘制图钟
            DrawSun();
        }
        #endregion

        #region 类函数
        //暂时计算出小时分钟来代替float 因为算法比较特殊
        private double TimeToAngle(TimePoint time)
        {
            // Maps a clock time to degrees counterclockwise from the right at 15 degrees per hour.
            // Midnight sits at 90 (top), 06:00 at 0 (right), 12:00 at 270 (bottom) and 18:00 at
            // 180 (left). Example: 05:30 gives a total of 82.5 and an angle of 7.5.
            double total = time.hour * 15 + time.minute / 4.0 + time.second / 240.0;
            double agl = 90 - total;
            if (agl < 0) agl += 360;
            return agl;
        }

        //与上述时间换算一样
        private double SpanToAngle(TimeSpan time)
        {
            // 1440 minutes make 360 degrees, the same 4 minutes per degree as TimeToAngle, so a 60
            // minute span is 15 degrees.
            return time.TotalMinutes / 4.0;
        }
        private double AngleToRad(double angle)
        {
            return angle * Math.PI / 180.0;
        }
        #endregion

        #region 静态信息判定

        private void StableInfoUpdated()
        {
            // Clears the update request and records today's date, which IsStableInfoShouldUpdate
            // compares against.
            dyn_context.should_update = false;
            context.last_update_time = DateTime.Today;
        }
        private bool IsStableInfoShouldUpdate()
        {
            // Recomputation is due when the flag is set or when the stored date is not today,
            // which happens on the first tick after midnight.
            bool result = true;
            if (!dyn_context.should_update)
            {
                if (context.last_update_time.Date == DateTime.Today.Date)
                    result = false;
            }
            return result;
        }
        private void Timeout_timer_Tick(object? sender, EventArgs e)
        {
            // The timer is stopped while the tick is handled and restarted only if the preview
            // continues. The next tick therefore comes 20 ms after this work, and the countdown
            // ends without a further tick.
            timeout_timer.Stop();
            //检查倒计时文本是否为空
            var Unit_Second = this.TryFindResource("TopBalloon_Unit_Second") as string;

            // The preview lasts ten seconds from timeout_time, which is set when the preview
            // button is clicked. The resource string is a format with one placeholder for whole
            // seconds, and when it is not found the label is left unchanged.
            TimeSpan dl = DateTime.Now - timeout_time, limit = TimeSpan.FromSeconds(10);
            if (dl < limit)
            {
                // The elapsed milliseconds times 18/125 become minutes added to start_time, so the
                // 10 000 ms window maps to 1440 minutes, one full day. After 5 s the simulated
                // clock is 720 minutes (12 h) past start_time.
                TimeSpan left = limit - dl;
                //时间更新
                if (Unit_Second != null) timer_label.Content = string.Format(Unit_Second, Math.Ceiling(left.TotalSeconds));
                //效果刷新
                context.CurTime = start_time.AddMinutes(dl.TotalMilliseconds * 18 / 125);
                // The values for the simulated time are recomputed and sent to the ScreenPreview
                // that MainPage_PreviewButtonClick created or reused.
                InitVolatileInfo();
                DrawSun();
                screen_preview.SetScreenProperty(context.CurColorTemperature, context.CurBrightness, context.CurContrast);
                timeout_timer.Start();
            }
            else
            {
                //时间刷新
                if (Unit_Second != null) timer_label.Content = string.Format(Unit_Second, 0);
                //自动停止
                stop_btn_Click(null, null);
            }
        }
        #endregion

        #region 界面交互函数
        private void general_preview_btn_Click(object sender, RoutedEventArgs e)
        {
            // The countdown starts from now. MainPage_PreviewButtonClick then stops other
            // previews, pauses the clock timer and records start_time, so the sweep begins at the
            // clock time shown when the button was pressed.
            general_preview_btn.IsEnabled = false;
            stop_btn.IsEnabled = true;
            previewing_bd.Visibility = Visibility.Visible;

            timeout_time = DateTime.Now;
            timeout_timer.Start();
            MainPage_PreviewButtonClick();
        }

        private void stop_btn_Click(object? sender, RoutedEventArgs e)
        {
            // stop_preview must run before MainPage_PreviewStopButtonClick, because it still calls
            // screen_preview, which the latter sets to null when this was the last preview.
            stop_preview();
            MainPage_PreviewStopButtonClick();
        }

        public void stop_preview()
        {
            // This is also the action stored in preview_dict and invoked when another preview
            // takes over. It resets the buttons, returns the clock to real time, restarts the
            // one-second timer and sets the ScreenPreview back to a 100 ms refresh instead of
            // stopping it.
            timeout_timer.Stop();
            stop_btn.IsEnabled = false;
            general_preview_btn.IsEnabled = true;
            previewing_bd.Visibility = Visibility.Hidden;

            //恢复静态图钟
            context.CurTime = DateTime.Now;
            InitVolatileInfo();
            DrawSun();
            clock_timer.Start();
            screen_preview.SetRefreshInterval(TimeSpan.FromMilliseconds(100));
        }
        private void PreviewButton_PreviewButtonClick(object sender, RoutedEventArgs e)
        {
            // Every registered preview is stopped and the map cleared, so this button's stop
            // button and stop action become the only entry. The ScreenPreview is created on first
            // use and otherwise reused with this button's colour temperature, brightness and
            // contrast.
            if (sender is PreviewButton preview_btn)
            {
                foreach (var kvp in preview_dict)
                {
                    kvp.Value();
                }
                preview_dict.Clear();

                //加入当前按键
                preview_dict.Add(preview_btn.stop_btn, preview_btn.stop_preview);

                if (screen_preview == null)
                {
                    //屏幕预览
                    screen_preview = new ScreenPreview();
                    screen_preview.SetScreenProperty(preview_btn.PreviewColorTemperature, preview_btn.PreviewBrightness, preview_btn.PreviewContrast);
                    screen_preview.Start();
                }
                else
                    screen_preview.SetScreenProperty(preview_btn.PreviewColorTemperature, preview_btn.PreviewBrightness, preview_btn.PreviewContrast);
            }
        }

        private void MainPage_PreviewButtonClick()
        {
            // This is the same hand-over as for a PreviewButton, but it registers this page's
            // stop_btn and stop_preview. The preview refreshes every 50 ms and SetScreenProperty
            // is called without values, since the countdown tick supplies them every 20 ms.
            foreach (var kvp in preview_dict)
            {
                kvp.Value();
            }
            preview_dict.Clear();

            //加入当前按键
            preview_dict.Add(stop_btn, stop_preview);

            if (screen_preview == null)
            {
                //屏幕预览
                screen_preview = new ScreenPreview();
                screen_preview.SetRefreshInterval(TimeSpan.FromMilliseconds(50));
                screen_preview.SetScreenProperty();
                screen_preview.Start();
            }
            else
            {
                screen_preview.SetRefreshInterval(TimeSpan.FromMilliseconds(50));
                screen_preview.SetScreenProperty();
            }

            //停止时钟预览
            clock_timer.Stop();
            // The one-second clock is paused so it does not overwrite the simulated time.
            // start_time anchors the sweep in Timeout_timer_Tick.
            start_time = context.CurTime;
        }
        private void PreviewButton_PreviewStopButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is PreviewButton preview_btn)
            {
                // Only a registered button counts. The ScreenPreview is stopped and dropped only
                // when no other preview remains, so a stop for a preview that was already replaced
                // leaves the running one alone.
                if (preview_dict.Remove(preview_btn.stop_btn))
                {
                    if (preview_dict.Count > 0) return;

                    //屏幕预览集体停止
                    screen_preview.Stop(null, true);
                    screen_preview = null;
                }
            }
        }

        private void MainPage_PreviewStopButtonClick()
        {
            // The same rule applies to this page's own stop button.
            if (preview_dict.Remove(stop_btn))
            {
                if (preview_dict.Count > 0) return;

                //屏幕预览
                screen_preview.Stop(null, true);
                screen_preview = null;
            }
        }
        private void InitVolatileInfo()
        {
            // Sunrise blends from night towards day values and sunset from day towards night,
            // using the rate from GetTransitionRate, and each result is truncated to int. Example:
            // night 3400, day 6500 and rate 0.25 give 4175 at sunrise and 5725 at sunset.
            context.CurSunState = GetSunState();
            double r = GetTransitionRate(context.CurSunState);
            switch (context.CurSunState)
            {
                case SunState.Sunrise:
                    context.CurColorTemperature = (int)(dyn_context.NightColorTemp + r * (dyn_context.DayColorTemp - dyn_context.NightColorTemp));
                    context.CurBrightness = (int)(dyn_context.NightBrightness + r * (dyn_context.DayBrightness - dyn_context.NightBrightness));
                    context.CurContrast = (int)(dyn_context.NightContrast + r * (dyn_context.DayContrast - dyn_context.NightContrast));
                    break;
                case SunState.Day:
                    context.CurColorTemperature = dyn_context.DayColorTemp;
                    context.CurBrightness = dyn_context.DayBrightness;
                    context.CurContrast = dyn_context.DayContrast;
                    break;
                case SunState.Sunset:
                    context.CurColorTemperature = (int)(dyn_context.DayColorTemp - r * (dyn_context.DayColorTemp - dyn_context.NightColorTemp));
                    context.CurBrightness = (int)(dyn_context.DayBrightness - r * (dyn_context.DayBrightness - dyn_context.NightBrightness));
                    context.CurContrast = (int)(dyn_context.DayContrast - r * (dyn_context.DayContrast - dyn_context.NightContrast));
                    break;
                case SunState.Night:
                    context.CurColorTemperature = dyn_context.NightColorTemp;
                    context.CurBrightness = dyn_context.NightBrightness;
                    context.CurContrast = dyn_context.NightContrast;
                    break;
            }
        }

        #endregion
        #endregion

        #region 持久数据及界面数据
        /// <summary>
        /// Holds the bound values the page shows: current time, sunrise, sunset, state, colour
        /// temperature, brightness and contrast.
        /// </summary>
        MainPageContext context;
        /// <summary>
        /// Ring geometry is in canvas units. The ring is 30 wide between radius 107 and 137,
        /// matching the 30 px sun, and sun_trace_r is 122, the ring's midline.
        /// </summary>
        const double center_x = 140, center_y = 140;
        const double sun_r = 15, out_arc_r = 137, in_arc_r = 107, sun_trace_r = (out_arc_r + in_arc_r) / 2;
        SolidColorBrush sun_color = new SolidColorBrush(Color.FromArgb(255, 255, 165, 107));
        SolidColorBrush sunrise_color = new SolidColorBrush(Color.FromArgb(255, 253, 238, 203));
        SolidColorBrush sunset_color = new SolidColorBrush(Color.FromArgb(255, 253, 238, 203));
        SolidColorBrush day_color = new SolidColorBrush(Color.FromArgb(255, 242, 249, 255));
        SolidColorBrush night_color = new SolidColorBrush(Color.FromArgb(255, 255, 211, 129));
        /// <summary>
        /// Ticks once a second outside previews and is paused during the main preview.
        /// </summary>
        DispatcherTimer clock_timer = new DispatcherTimer();
        Ellipse sun = new Ellipse();
        Path sunrise_path = new Path(), sunset_path = new Path(), day_path = new Path(), night_path = new Path();

        /// <summary>
        /// These phase boundaries are set by InitStableInfo and read by GetSunState,
        /// GetTransitionRate and DrawSunRing. sunrise_span and sunset_span are always assigned the
        /// same value.
        /// </summary>
        TimePoint sunrise_start_time;
        TimeSpan sunrise_span;
        TimePoint day_start_time;
        TimeSpan day_span;
        TimePoint sunset_start_time;
        TimeSpan sunset_span;
        TimePoint night_start_time;
        TimeSpan night_span;

        /// <summary>
        /// Render priority lets preview ticks run ahead of lower-priority dispatcher work.
        /// </summary>
        DispatcherTimer timeout_timer = new DispatcherTimer(DispatcherPriority.Render);
        /// <summary>
        /// timeout_time is when the ten-second preview began, and start_time is the clock time it
        /// sweeps forward from.
        /// </summary>
        DateTime timeout_time = DateTime.Now, start_time = DateTime.Now;
        /// <summary>
        /// The click handlers clear this map before adding, so after either one it holds a single
        /// entry. The stop handlers use the remaining count to decide whether the ScreenPreview can
        /// be stopped.
        /// </summary>
        Dictionary<Button, Action> preview_dict = new Dictionary<Button, Action>{ };//按键和停止函数的映射
        DynamicContext dyn_context;
        /// <summary>
        /// Null while no preview runs. The preview click handlers create it, and it is set back to
        /// null when the last preview stops.
        /// </summary>
        ScreenPreview screen_preview;
        #endregion
    }
    /// <summary>
    /// Plain holder pairing a scene string with an int type, starting as an empty string and 0.
    /// </summary>
    public class ActiveSceneType
    {
        public string scene;
        public int type;
        public ActiveSceneType()
        {
            scene = "";
            type = 0;
        }
    }
}
