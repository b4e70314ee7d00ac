/*
 * Runs a two-eye visual acuity check as a WPF page, driven by CurrentEyeCheckState: an optional
 * guide, then the right eye, then the left eye, with a results view after each eye. Changes to
 * CurrentEyeCheckState and GuideIndex go through their static property-changed callbacks into
 * instance methods that switch panels and, for the checking states, reset eye_checking to the
 * starting level. Each answer comes from a direction button, the keyboard command or the quit
 * button, and eye_checking judges it. EResultChanged then either redraws the E or stores that
 * eye's final result and moves to the next state. Keyboard commands reach the page through the
 * static _this, which is set only while the page is loaded.
 */
using iep_app.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace iep_app.Pages
{
    /// <summary>
    /// Interaction logic for EyeCheckZonePage.xaml
    /// </summary>
    public partial class EyeCheckZonePage : Page
    {
        #region --视力测试相关属性--
        
        /// <summary>
        /// Gets or sets CurrentEyeCheckState
        /// </summary>
        public EyeCheckState CurrentEyeCheckState
        {
            // Setting a different value runs EyeCheckStateChangedCallback; assigning the value it
            // already holds does not, which is why InitEyeCheckState passes through Unknown first.
            get { return (EyeCheckState)GetValue(CurrentEyeCheckStateProperty); }
            set { SetValue(CurrentEyeCheckStateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CurrentEyeCheckState.
        public static readonly DependencyProperty CurrentEyeCheckStateProperty =
            DependencyProperty.Register("CurrentEyeCheckState", typeof(EyeCheckState), typeof(EyeCheckZonePage),
            new FrameworkPropertyMetadata(EyeCheckState.Unknown, new PropertyChangedCallback(EyeCheckStateChangedCallback)));

        /// <summary>
        /// Gets or sets GuideIndex
        /// </summary>
        public int GuideIndex
        {
            // guide_index_changed handles -1 to 2: -1, the default, hides every guide panel, and
            // 0, 1 and 2 each show one panel.
            get { return (int)GetValue(GuideIndexProperty); }
            set { SetValue(GuideIndexProperty, value); }
        }

        // Using a DependencyProperty as the backing store for GuideIndex.
        public static readonly DependencyProperty GuideIndexProperty =
            DependencyProperty.Register("GuideIndex", typeof(int), typeof(EyeCheckZonePage),
            new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(GuideIndexChangedCallback)));

        /// <summary>
        /// Raised by EResultChanged right after LeftEyeCheckResult is set, since that property has
        /// no change callback of its own; the event bubbles up to the page's ancestors.
        /// </summary>
        public event RoutedEventHandler LeftEyeCheckResultChanged
        {
            add { AddHandler(LeftEyeCheckResultChangedEvent, value); }
            remove { RemoveHandler(LeftEyeCheckResultChangedEvent, value); }
        }
        public static readonly RoutedEvent LeftEyeCheckResultChangedEvent =
            EventManager.RegisterRoutedEvent("LeftEyeCheckResultChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EyeCheckZonePage));
        /// <summary>
        /// Final left-eye result of the current run; InitEyeCheckState resets it to an empty
        /// EyeVisionValue.
        /// </summary>
        public EyeVisionValue LeftEyeCheckResult
        {
            get { return (EyeVisionValue)GetValue(LeftEyeCheckResultProperty); }
            set { SetValue(LeftEyeCheckResultProperty, value); }
        }

        public static readonly DependencyProperty LeftEyeCheckResultProperty =
            DependencyProperty.Register("LeftEyeCheckResult", typeof(EyeVisionValue), typeof(EyeCheckZonePage),
            new FrameworkPropertyMetadata(new EyeVisionValue()));
        /// <summary>
        /// Counterpart of LeftEyeCheckResultChanged, raised when the right eye's final result is
        /// stored.
        /// </summary>
        public event RoutedEventHandler RightEyeCheckResultChanged
        {
            add { AddHandler(RightEyeCheckResultChangedEvent, value); }
            remove { RemoveHandler(RightEyeCheckResultChangedEvent, value); }
        }
        public static readonly RoutedEvent RightEyeCheckResultChangedEvent =
            EventManager.RegisterRoutedEvent("RightEyeCheckResultChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EyeCheckZonePage));
        public EyeVisionValue RightEyeCheckResult
        {
            get { return (EyeVisionValue)GetValue(RightEyeCheckResultProperty); }
            set { SetValue(RightEyeCheckResultProperty, value); }
        }

        public static readonly DependencyProperty RightEyeCheckResultProperty =
            DependencyProperty.Register("RightEyeCheckResult", typeof(EyeVisionValue), typeof(EyeCheckZonePage),
            new FrameworkPropertyMetadata(new EyeVisionValue()));

        /// <summary>
        /// Results handed to the last InitEyeCheckState call, kept apart from the result
        /// properties, which are cleared there.
        /// </summary>
        internal EyeVisionValue last_left_eye_check_result = new EyeVisionValue();
        internal EyeVisionValue last_right_eye_check_result = new EyeVisionValue();

        /// <summary>
        /// Scores answers and supplies levels and directions for the eye being checked;
        /// InitEyeCheckState replaces it with a new instance.
        /// </summary>
        private EyeChecking eye_checking = new EyeChecking();
        /// <summary>
        /// One animation shared by all answers; with only From set, each run fades result_bd from 0
        /// back to its normal opacity over the duration.
        /// </summary>
        private DoubleAnimation opacity_animation = new DoubleAnimation();

        public EyeCheckZonePage()
        {
            InitializeComponent();

            this.opacity_animation.From = 0;
            this.opacity_animation.Duration = TimeSpan.FromMilliseconds(500);
        }

        #endregion

        /// <summary>
        /// Resets panels, results and the test object for a new run; eye_check_btn_Click calls it
        /// with the finished results to start a recheck.
        /// </summary>
        public void InitEyeCheckState(EyeVisionValue left_eye_check_result, EyeVisionValue right_eye_check_result)
        {
            this.eyecheck_gd0.Visibility = Visibility.Hidden;
            this.eyecheck_gd1.Visibility = Visibility.Hidden;
            this.eyecheck_gd2.Visibility = Visibility.Hidden;

            this.guide_sp0.Visibility = Visibility.Hidden;
            this.guide_sp1.Visibility = Visibility.Hidden;
            this.guide_sp2.Visibility = Visibility.Hidden;

            this.last_left_eye_check_result = left_eye_check_result;
            this.last_right_eye_check_result = right_eye_check_result;

            this.LeftEyeCheckResult = new EyeVisionValue();
            this.RightEyeCheckResult = new EyeVisionValue();

            this.eye_checking = new EyeChecking();

            // Passing through Unknown and -1 makes the assignments below real changes, so their
            // callbacks fire even when the page was already in Guide or RightChecking.
            this.CurrentEyeCheckState = EyeCheckState.Unknown;
            this.GuideIndex = -1;

            // Both empty means there are no earlier results, so the guide is shown first;
            // otherwise it is skipped and the right eye is checked at once.
            if(left_eye_check_result.IsEmpty() && right_eye_check_result.IsEmpty())
            {
                this.CurrentEyeCheckState = EyeCheckState.Guide;
                this.GuideIndex = 0;
            }
            else
            {
                this.CurrentEyeCheckState = EyeCheckState.RightChecking;
            }
        }

        /// <summary>
        /// Goes back to the zone page; nothing happens when the main window is not a MainWindow.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current?.MainWindow as MainWindow)?.ShowZonePage();
        }

        
        
        /// <summary>
        /// Each click advances GuideIndex until it reaches the last child of guide_gd, and a click
        /// there starts the right-eye check. With three children, clicks move 0 to 1, 1 to 2, then
        /// start checking.
        /// </summary>
        private void guide_btn_Click(object sender, RoutedEventArgs e)
        {
            if(this.GuideIndex < this.guide_gd.Children.Count - 1)
            {
                ++this.GuideIndex;
            }
            else
            {
                this.CurrentEyeCheckState = EyeCheckState.RightChecking;
            }
        }
        /// <summary>
        /// Static callback registered in CurrentEyeCheckStateProperty's metadata; it forwards to
        /// the page instance whose value changed.
        /// </summary>
        public static void EyeCheckStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EyeCheckZonePage)?.eyecheckstate_changed();
        }
        /// <summary>
        /// Maps a direction to a rotation in degrees for E_rt. WPF rotates clockwise on screen, so
        /// Right is 0, Down 90, Left 180 and Up 270. Any other value gets 0, the same as Right.
        /// </summary>
        internal double GetAngle(EDirection e_direction)
        {
            switch (e_direction)
            {
                case EDirection.Up:
                    return 270.0;
                case EDirection.Down:
                    return 90.0;
                case EDirection.Left:
                    return 180.0;
                case EDirection.Right:
                    return 0.0;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Shows the grid for the new state: eyecheck_gd0 for the guide, eyecheck_gd1 while an eye
        /// is checked and eyecheck_gd2 for results. The two checking states differ only in the
        /// chosen eye and the hint text.
        /// </summary>
        private void eyecheckstate_changed()
        {
            switch (this.CurrentEyeCheckState)
            {
                case EyeCheckState.Unknown:
                    {
                        this.eyecheck_gd0.Visibility = Visibility.Hidden;
                        this.eyecheck_gd1.Visibility = Visibility.Hidden;
                        this.eyecheck_gd2.Visibility = Visibility.Hidden;
                    }
                    break;
                case EyeCheckState.Guide:
                    {
                        this.eyecheck_gd0.Visibility = Visibility.Visible;
                        this.eyecheck_gd1.Visibility = Visibility.Hidden;
                        this.eyecheck_gd2.Visibility = Visibility.Hidden;
                    }
                    break;
                case EyeCheckState.RightChecking:
                    {
                        this.eyecheck_gd1.Visibility = Visibility.Visible;
                        this.eyecheck_gd0.Visibility = Visibility.Hidden;
                        this.eyecheck_gd2.Visibility = Visibility.Hidden;

                        this.check_guide_tb.Text = this.TryFindResource("ZonePage_EyeCheckZonePage_Check_WarnDetailRight") as string;

                        // The eye is set before the cycle and level are initialised, and
                        // EResultChanged later reads it to decide which result property receives
                        // the final level.
                        this.eye_checking.eye = Eye.RightEye;
                        this.eye_checking.InitEyeCheckCycle();

                        // Each eye starts at MinStartLevel; the values shown next are read back
                        // from eye_checking rather than taken from this variable.
                        EyeVisionResult e_result = EyeVisionValue.MinStartLevel;
                        this.eye_checking.InitEyeVisionLevel(e_result);

                        var vv = new EyeVisionValue(this.eye_checking.GetLevel());

                        this.logarithm_result_tb.Text = vv.LogarithmResult;
                        this.decimal_result_tb.Text = vv.DecimalResult;
                        
                        // The E's width comes from the level, so the symbol is resized whenever
                        // the level changes.
                        this.E_bd.Width = vv.ESize;

                        // Draws the first direction for this level; direction_button_click later
                        // compares the answer with GetDirection.
                        this.E_rt.Angle = this.GetAngle(this.eye_checking.GetNextDirection());

                        // Clears the correct or wrong feedback left from the previous eye.
                        this.result_bd.Visibility = Visibility.Hidden;
                        this.success_img.Visibility = Visibility.Hidden;
                        this.failure_img.Visibility = Visibility.Hidden;
                    }
                    break;
                case EyeCheckState.RightDisplayResult:
                    {
                        this.eyecheck_gd2.Visibility = Visibility.Visible;
                        this.eyecheck_gd0.Visibility = Visibility.Hidden;
                        this.eyecheck_gd1.Visibility = Visibility.Hidden;

                        // Only a result equal to ZeroLevelDegree gets the congratulation view; any
                        // other degree shows the advice.
                        if(this.RightEyeCheckResult.DegreeResult == EyeVisionValue.ZeroLevelDegree)
                        {
                            this.congratulation_gd.Visibility = Visibility.Visible;
                            this.advice_gd.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.advice_gd.Visibility = Visibility.Visible;
                            this.congratulation_gd.Visibility = Visibility.Hidden;
                        }

                        // The results button now leads on to the left eye, see
                        // eye_check_btn_Click.
                        this.eye_check_btn.Content = this.TryFindResource("ZonePage_EyeCheckZonePage_CheckResult_CheckNext") as string;
                    }
                    break;
                case EyeCheckState.LeftChecking:
                    {
                        this.eyecheck_gd1.Visibility = Visibility.Visible;
                        this.eyecheck_gd0.Visibility = Visibility.Hidden;
                        this.eyecheck_gd2.Visibility = Visibility.Hidden;

                        this.check_guide_tb.Text = this.TryFindResource("ZonePage_EyeCheckZonePage_Check_WarnDetailLeft") as string;

                        // Same setup as RightChecking, for the left eye.
                        this.eye_checking.eye = Eye.LeftEye;
                        this.eye_checking.InitEyeCheckCycle();

                        EyeVisionResult e_result = EyeVisionValue.MinStartLevel;
                        this.eye_checking.InitEyeVisionLevel(e_result);

                        var vv = new EyeVisionValue(this.eye_checking.GetLevel());

                        this.logarithm_result_tb.Text = vv.LogarithmResult;
                        this.decimal_result_tb.Text = vv.DecimalResult;

                        this.E_bd.Width = vv.ESize;

                        this.E_rt.Angle = this.GetAngle(this.eye_checking.GetNextDirection());

                        this.result_bd.Visibility = Visibility.Hidden;
                        this.success_img.Visibility = Visibility.Hidden;
                        this.failure_img.Visibility = Visibility.Hidden;
                    }
                    break;
                case EyeCheckState.AllDisplayResult:
                    {
                        this.eyecheck_gd2.Visibility = Visibility.Visible;
                        this.eyecheck_gd0.Visibility = Visibility.Hidden;
                        this.eyecheck_gd1.Visibility = Visibility.Hidden;

                        // Congratulation requires both eyes at ZeroLevelDegree; one eye with any
                        // other degree is enough to show the advice.
                        if (this.RightEyeCheckResult.DegreeResult == EyeVisionValue.ZeroLevelDegree
                            && this.LeftEyeCheckResult.DegreeResult == EyeVisionValue.ZeroLevelDegree)
                        {
                            this.congratulation_gd.Visibility = Visibility.Visible;
                            this.advice_gd.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.congratulation_gd.Visibility = Visibility.Hidden;
                            this.advice_gd.Visibility = Visibility.Visible;
                        }

                        // The button now restarts the whole run through InitEyeCheckState.
                        this.eye_check_btn.Content = this.TryFindResource("ZonePage_EyeCheckZonePage_CheckResult_Recheck") as string;
                    }
                    break;
            }
        }

        /// <summary>
        /// Static callback for GuideIndexProperty, forwarding to the page instance.
        /// </summary>
        public static void GuideIndexChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EyeCheckZonePage)?.guide_index_changed();
        }

        /// <summary>
        /// Each Ellipse in ellipse_sp gets the current fill if its position equals GuideIndex and
        /// the normal fill otherwise. Children that are not ellipses still count toward the
        /// position but are skipped.
        /// </summary>
        private void guide_index_changed()
        {
            for (int index = 0; index < this.ellipse_sp.Children.Count; ++index)
            {
                var ellipse = this.ellipse_sp.Children[index] as System.Windows.Shapes.Ellipse;
                if(ellipse != null)
                {
                    if(index == this.GuideIndex)
                    {
                        ellipse.Fill = this.TryFindResource("Theme.EyeCheckZonePage.CurrentGuide.Ellipse.Fill") as SolidColorBrush;
                    }
                    else
                    {
                        ellipse.Fill = this.TryFindResource("Theme.EyeCheckZonePage.Guide.Ellipse.Fill") as SolidColorBrush;
                    }
                }
            }

            // Step 2 is treated as the last step: the button reads as ready and becomes the
            // default button, so Enter activates it.
            if(this.GuideIndex == 2)
            {
                this.guide_btn.Content = this.TryFindResource("ZonePage_EyeCheckZonePage_Guide_ReadyButton") as string;
                this.guide_btn.IsDefault = true;
            }
            else
            {
                this.guide_btn.Content = this.TryFindResource("ZonePage_EyeCheckZonePage_Guide_NextButton") as string;
                this.guide_btn.IsDefault = false;
            }
            // Values outside -1 to 2 match no case and leave the panels as they were.
            switch(this.GuideIndex)
            {
                case -1:
                    {
                        this.guide_sp0.Visibility = Visibility.Hidden;
                        this.guide_sp1.Visibility = Visibility.Hidden;
                        this.guide_sp2.Visibility = Visibility.Hidden;
                    }
                    break;
                case 0:
                    {
                        this.guide_sp0.Visibility = Visibility.Visible;
                        this.guide_sp1.Visibility = Visibility.Hidden;
                        this.guide_sp2.Visibility = Visibility.Hidden;
                    }
                    break;
                case 1:
                    {
                        this.guide_sp1.Visibility = Visibility.Visible;
                        this.guide_sp0.Visibility = Visibility.Hidden;
                        this.guide_sp2.Visibility = Visibility.Hidden;
                    }
                    break;
                case 2:
                    {
                        this.guide_sp2.Visibility = Visibility.Visible;
                        this.guide_sp0.Visibility = Visibility.Hidden;
                        this.guide_sp1.Visibility = Visibility.Hidden;
                    }
                    break;
            }
        }
        /// <summary>
        /// Success or Failure closes a cycle. A null next level means this eye is done, and its
        /// final level is stored, announced and followed by the next state. A next level other than
        /// Result_Unknown starts a new cycle at the level read back from eye_checking. Any other
        /// result only turns the E to the next direction within the current cycle.
        /// </summary>
        private void EResultChanged(EResult result)
        {
            if(result == EResult.Success || result == EResult.Failure)
            {
                var next_level = this.eye_checking.GetNextLevel(result);
                if(!next_level.HasValue)
                {
                    var final_level = this.eye_checking.GetFinalLevel();
                    // A final level of Result_Unknown records nothing and leaves the state
                    // unchanged.
                    if(final_level != EyeVisionResult.Result_Unknown)
                    {
                        // A final level of Result_Min is stored as MinStartLevel, so the result is
                        // never recorded below the starting level.
                        if(final_level == EyeVisionResult.Result_Min)
                        {
                            final_level = EyeVisionValue.MinStartLevel;
                        }

                        // The left eye ends the run and shows both results; the right eye shows
                        // its own result and waits for the button.
                        if (this.eye_checking.eye == Eye.LeftEye)
                        {
                            this.LeftEyeCheckResult = new EyeVisionValue(final_level);
                            RoutedEventArgs e_left_done = new RoutedEventArgs(LeftEyeCheckResultChangedEvent, this);
                            RaiseEvent(e_left_done);

                            this.CurrentEyeCheckState = EyeCheckState.AllDisplayResult;
                        }
                        else
                        {
                            this.RightEyeCheckResult = new EyeVisionValue(final_level);
                            RoutedEventArgs e_right_done = new RoutedEventArgs(RightEyeCheckResultChangedEvent, this);
                            RaiseEvent(e_right_done);

                            this.CurrentEyeCheckState = EyeCheckState.RightDisplayResult;
                        }
                    }
                }
                else if(next_level != EyeVisionResult.Result_Unknown)
                {
                    // The new cycle's level is read back from eye_checking and redrawn in the text
                    // fields and the E's size.
                    this.eye_checking.InitEyeCheckCycle();
                    
                    var vv = new EyeVisionValue(this.eye_checking.GetLevel());
                    this.logarithm_result_tb.Text = vv.LogarithmResult;
                    this.decimal_result_tb.Text = vv.DecimalResult;
                    this.E_bd.Width = vv.ESize;

                    this.E_rt.Angle = this.GetAngle(this.eye_checking.GetNextDirection());
                }
            }
            else
            {
                this.E_rt.Angle = this.GetAngle(this.eye_checking.GetNextDirection());
            }
        }
        /// <summary>
        /// The feedback border fades in from 0 on every answer and gets the colour and icon for
        /// right or wrong. Examine then receives whether the answer matched the direction currently
        /// shown.
        /// </summary>
        private void direction_button_click(EDirection e_direction)
        {
            this.result_bd.BeginAnimation(UIElement.OpacityProperty, this.opacity_animation);

            bool is_same = (this.eye_checking.GetDirection() == e_direction) ? true : false;
            if (is_same)
            {
                this.result_bd.Visibility = Visibility.Visible;
                this.result_bd.Background = this.TryFindResource("Theme.EyeCheckZonePage.SameDirectionResult.Border.Background") as SolidColorBrush;
                this.success_img.Visibility = Visibility.Visible;
                this.failure_img.Visibility = Visibility.Hidden;
            }
            else
            {
                this.result_bd.Visibility = Visibility.Visible;
                this.result_bd.Background = this.TryFindResource("Theme.EyeCheckZonePage.NotSameDirectionResult.Border.Background") as SolidColorBrush;
                this.failure_img.Visibility = Visibility.Visible;
                this.success_img.Visibility = Visibility.Hidden;
            }
            EResult e_result = this.eye_checking.Examine(is_same);
            EResultChanged(e_result);
        }
        /// <summary>
        /// The four direction buttons all go through direction_button_click.
        /// </summary>
        private void up_button_Click(object sender, RoutedEventArgs e)
        {
            this.direction_button_click(EDirection.Up);
        }

        private void left_button_Click(object sender, RoutedEventArgs e)
        {
            this.direction_button_click(EDirection.Left);
        }

        private void right_button_Click(object sender, RoutedEventArgs e)
        {
            this.direction_button_click(EDirection.Right);
        }

        private void down_button_Click(object sender, RoutedEventArgs e)
        {
            this.direction_button_click(EDirection.Down);
        }

        /// <summary>
        /// In RightDisplayResult it moves on to the left eye. In AllDisplayResult it restarts with
        /// the finished results, which skips the guide unless both are empty. The second check
        /// cannot match after the first one switches to LeftChecking, so one click takes one step.
        /// </summary>
        private void eye_check_btn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentEyeCheckState == EyeCheckState.RightDisplayResult)
            {
                this.CurrentEyeCheckState = EyeCheckState.LeftChecking;
            }
            if (this.CurrentEyeCheckState == EyeCheckState.AllDisplayResult)
            {
                this.InitEyeCheckState(this.LeftEyeCheckResult, this.RightEyeCheckResult);
            }
        }

        /// <summary>
        /// Leaves the children alone when their widths fit. If they add up to more than the panel,
        /// every child gets the panel's width and takes a full row. For a panel 300 wide with
        /// children of 200 and 150, the sum 350 exceeds 300 and both become 300 wide.
        /// </summary>
        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var wp = sender as WrapPanel;
            if (wp != null)
            {
                double children_width_sum = 0;
                foreach (FrameworkElement child in wp.Children)
                {
                    children_width_sum += child.ActualWidth;
                }
                if (children_width_sum <= wp.ActualWidth)
                {
                    return;
                }

                foreach (FrameworkElement child in wp.Children)
                {
                    child.Width = wp.ActualWidth;
                }
            }
        }

        /// <summary>
        /// Gives up on the current E. It shows the wrong-answer feedback without the fade and
        /// reports ExamineFailure, which EResultChanged handles like any other answer.
        /// </summary>
        private void quit_check_btn_Click(object sender, RoutedEventArgs e)
        {
            result_bd.Visibility = Visibility.Visible;
            result_bd.Background = this.TryFindResource("Theme.EyeCheckZonePage.NotSameDirectionResult.Border.Background") as SolidColorBrush;
            failure_img.Visibility = Visibility.Visible;
            success_img.Visibility = Visibility.Hidden;
            EResult e_result = this.eye_checking.ExamineFailure();
            EResultChanged(e_result);
        }

        #region --键盘方向键相关--
        /// <summary>
        /// Returns a new KeyBoardDirectionCommand on every read.
        /// </summary>
        public static ICommand keyboard_direction_command
        {
            get
            {
                return new KeyBoardDirectionCommand();
            }
        }
        /// <summary>
        /// Turns the command parameter into a direction for the loaded page. Only the exact texts
        /// Up, Down, Left and Right match; null, a non-string or any other text does nothing.
        /// </summary>
        public static void KeyBoardDirectionExecute(object parameter)
        {
            if (_this == null)
                return;

            var direction = parameter as string;
            if (direction == null)
                return;

            switch(direction)
            {
                case "Up":
                    _this.direction_button_click(EDirection.Up);
                    break;
                case "Down":
                    _this.direction_button_click(EDirection.Down);
                    break;
                case "Left":
                    _this.direction_button_click(EDirection.Left);
                    break;
                case "Right":
                    _this.direction_button_click(EDirection.Right);
                    break;
            }
        }
        /// <summary>
        /// True only while a page is loaded and an eye is being checked, so direction keys do
        /// nothing in the guide and result views.
        /// </summary>
        public static bool KeyBoardDirectionCanExecute(object parameter)
        {
            if (_this == null)
                return false;

            if (_this.CurrentEyeCheckState != EyeCheckState.RightChecking && _this.CurrentEyeCheckState != EyeCheckState.LeftChecking)
                return false;

            return true;
        }
        /// <summary>
        /// The page the static command methods act on; set when the page loads and cleared when it
        /// unloads, so at most one page is reachable at a time.
        /// </summary>
        private static EyeCheckZonePage _this = null;
        #endregion

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            _this = this;
        }

        private void me_Unloaded(object sender, RoutedEventArgs e)
        {
            _this = null;
        }
    }
}
