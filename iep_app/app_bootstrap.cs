/*
 * Runs the program as a single instance. The first launch builds the WPF App, uses one
 * command-line flag to choose the window visibility and balloon tip, and blocks in app.Run until
 * the app ends. Later launches start no second UI. Their arguments are forwarded to
 * OnStartupNextInstance in the running process, which reacts to the same flags through the shared
 * app field. If that field or its main window is missing, the running process relaunches its own
 * executable once and kills itself on any later such request.
 */
using iep_interop_main;
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;

namespace iep_app
{
    class SingleInstanceApplicationWrapper : WindowsFormsApplicationBase
    {
        /// <summary>
        /// Created in OnStartup and read by OnStartupNextInstance. It stays null if OnStartup threw
        /// before constructing it, and the next-instance path treats that as a reason to relaunch.
        /// </summary>
        private App app;
        /// <summary>
        /// Counts relaunches from OnStartupNextInstance and is never reset, so only the first
        /// missing-window request spawns a process.
        /// </summary>
        private int restart_count;
        public SingleInstanceApplicationWrapper()
        {
            // Makes later launches hand their arguments to this process through
            // OnStartupNextInstance instead of running OnStartup themselves.
            this.IsSingleInstance = true;
            this.restart_count = 0;
        }
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            try
            {
                base.OnStartup(eventArgs);
                
                //Initial application environment
                this.app = new App();
                // With no arguments, the service is started on a separate thread after a 1 s pause
                // so that app.Run is not held up. Execution then falls through to the default
                // visible path below.
                if (eventArgs.CommandLine.Count == 0)
                {
                    var t = new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        IepFunction.StartIepService();
                    });
                    t.Start();
                }
                //Load commandline for other powershell command. Will visible later
                if (eventArgs.CommandLine.Count == 1)
                {
                    iep_interop_main.Log.LogInfo("OnStartup {0}", eventArgs.CommandLine[0]);
                    // Each recognised flag except --close_silent runs the app with the main window
                    // hidden and returns. An unrecognised single flag falls through to the default
                    // visible path.
                    if (eventArgs.CommandLine[0] == "--hide_silent")
                    {
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        // Returning false tells the base class not to go on to its own run step,
                        // so its Windows Forms loop never starts. By this point app.Run has
                        // already blocked until the WPF app ended.
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--hide_start")
                    {
                        this.app.InvokeAsyncWithTimeout(() =>
                        {
                            this.app.ShowBalloonTipWithButton();
                        }, 1000);
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--hide_change")
                    {
                        this.app.InvokeAsyncWithTimeout(() =>
                        {
                            this.app.ShowBalloonTip();
                        }, 1000);
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_silent")
                    {
                        // Exits at once: app was constructed but is never run, and no balloon is
                        // shown.
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_start")
                    {
                        this.app.InvokeAsyncWithTimeout(() =>
                        {
                            // Unlike --close_change, this passes 5000 to ShutDownDelay and pairs
                            // it with the balloon that has a button.
                            this.app.ShutDownDelay(5000);
                            this.app.ShowBalloonTipWithButton();
                        }, 1000);
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_change")
                    {
                        this.app.InvokeAsyncWithTimeout(() =>
                        {
                            this.app.ShutDownDelay();
                            this.app.ShowBalloonTip();
                        }, 1000);
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        return false;
                    }
                    else if (eventArgs.CommandLine[0] == "--busy")
                    {
                        this.app.InvokeAsyncWithTimeout(() =>
                        {
                            this.app.ShowBusyBalloonTip();
                        }, 1000);
                        this.app.main_window_is_hide = true;

                        this.app.Run();
                        return false;
                    }
                }
                else
                {
                    // Two or more arguments are only logged, then get the same visible default as
                    // no arguments.
                    iep_interop_main.Log.LogInfo("OnStartup args count: {0}", eventArgs.CommandLine.Count);
                }
                this.app.InvokeAsyncWithTimeout(() =>
                {
                    this.app.ShowBalloonTipWithButton();
                }, 1000);
                // Default path for no, several or unrecognised arguments: the balloon with a
                // button is queued and the window starts visible.
                this.app.main_window_is_hide = false;

                this.app.Run();
                return false;
            }
            catch (Exception e)
            {
                // Logs the outer exception with its HResult in hex, then walks the InnerException
                // chain and logs each level. The bare throw rethrows while keeping the original
                // stack.
                iep_interop_main.Log.LogError(
                    "exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                    e.HResult,
                    e.Message,
                    e.Source,
                    e.StackTrace,
                    e.GetType());
                Exception inner_e = e.InnerException;
                while (inner_e != null)
                {
                    iep_interop_main.Log.LogError(
                        "exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                        inner_e.HResult,
                        inner_e.Message,
                        inner_e.Source,
                        inner_e.StackTrace,
                        inner_e.GetType());
                    inner_e = inner_e.InnerException;
                }
                throw;
            }
        }
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                base.OnStartupNextInstance(eventArgs);

                //Initial application environment for other visible.
                if (this.app == null || this.app.MainWindow == null)
                {
                    // The running process has no usable window. The first such request schedules a
                    // relaunch; any later one kills this process.
                    if (restart_count != 0)
                    {
                        iep_interop_main.Log.LogInfo("OnStartupNextInstance stop");
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                    restart_count ++;
                    iep_interop_main.Log.LogInfo("OnStartupNextInstance restart");
                    // After 500 ms the current executable is started again, with the forwarded
                    // argument if there was exactly one. With more than one argument, nothing is
                    // started and only the count is logged.
                    var t = new Thread(() =>
                    {
                        Thread.Sleep(500);
                        if (eventArgs.CommandLine.Count == 0)
                        {
                            System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        }
                        //Load commandline for other powershell command. Will visible later
                        else if (eventArgs.CommandLine.Count == 1)
                        {
                            System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName,
                                eventArgs.CommandLine[0]);
                        }
                        else
                        {
                            iep_interop_main.Log.LogInfo("OnStartupNextInstance args count: {0}", eventArgs.CommandLine.Count);
                        }
                    });
                    t.Start();
                    return;
                }

                //Load commandline for other powershell command
                if (eventArgs.CommandLine.Count == 0)
                {
                    // No arguments: starts the service the same way OnStartup does, then falls
                    // through to show the balloon and activate the window.
                    var t = new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        IepFunction.StartIepService();
                    });
                    t.Start();
                }
                if (eventArgs.CommandLine.Count == 1)
                {
                    iep_interop_main.Log.LogInfo("OnStartupNextInstance {0}", eventArgs.CommandLine[0]);
                    // In a running instance, --hide_silent, --hide_start and --close_start change
                    // nothing.
                    if (eventArgs.CommandLine[0] == "--hide_silent")
                    {
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--hide_start")
                    {
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--hide_change")
                    {
                        this.app.ShowBalloonTip();
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_silent")
                    {
                        // ShutDownDelay(0) is called only while the window is hidden, so a window
                        // the user has open is left running.
                        if (this.app.MainWindow.Visibility == Visibility.Hidden)
                        {
                            this.app.ShutDownDelay(0);
                        }
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_start")
                    {
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--close_change")
                    {
                        // Shutdown is limited to a hidden window here too, but the balloon is
                        // shown either way.
                        if (this.app.MainWindow.Visibility == Visibility.Hidden)
                        {
                            this.app.ShutDownDelay();
                        }
                        this.app.ShowBalloonTip();
                        return;
                    }
                    else if (eventArgs.CommandLine[0] == "--busy")
                    {
                        this.app.ShowBusyBalloonTip();
                        return;
                    }
                }
                else
                {
                    iep_interop_main.Log.LogInfo("OnStartupNextInstance args count: {0}", eventArgs.CommandLine.Count);
                }
                // Default for no, several or unrecognised arguments: shows the balloon with a
                // button and brings the app forward.
                this.app.ShowBalloonTipWithButton();
                this.app.Activate();
            }
            catch (Exception e)
            {
                // Same logging of the exception chain and rethrow as in OnStartup.
                iep_interop_main.Log.LogError(
                    "exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                    e.HResult,
                    e.Message,
                    e.Source,
                    e.StackTrace,
                    e.GetType());
                Exception inner_e = e.InnerException;
                while (inner_e != null)
                {
                    iep_interop_main.Log.LogError(
                        "exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                        inner_e.HResult,
                        inner_e.Message,
                        inner_e.Source,
                        inner_e.StackTrace,
                        inner_e.GetType());
                    inner_e = inner_e.InnerException;
                }
                throw;
            }
            
        }
    }
    class Startup
    {
        /// <summary>
        /// WPF needs its UI thread to be STA, so this attribute must stay on Main.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new SingleInstanceApplicationWrapper();
            // In the first process this enters OnStartup; in a later one it forwards args to the
            // running instance.
            application.Run(args);
        }
    }
    
}
