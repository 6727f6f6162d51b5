/*
 * Lets only one process run at a time. The first launch creates and owns a named mutex. Any later
 * launch finds that mutex already held, logs this and shuts itself down. The first process also
 * logs unhandled exceptions and points the FFmpeg bindings at a relative folder of native
 * libraries.
 */
using System;
using System.Threading;
using System.Windows;

namespace LormeLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App 
    {
        /// <summary>
        /// Static, so the mutex stays referenced for the life of the process; a later launch
        /// detects it while this process holds it.
        /// </summary>
        static Mutex _mutex = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {   //For Ensure only one InstaShare process will be created.
            // isNewInstance is false when another process already created a mutex with this name;
            // that case ends this launch before any other setup.
            _mutex = new Mutex(true, "InstaShare2App", out bool isNewInstance);
            if (!isNewInstance)
            {
                Log.srvlog.Info("Already exist app, shut down current app.");
                Application.Current.Shutdown();
                return;
            }
            AppDomain.CurrentDomain.UnhandledException += (object s, UnhandledExceptionEventArgs argu) =>
            {
                Exception ex = (Exception)argu.ExceptionObject;
                Log.srvlog.Error($"[Unhandled] {ex.Message}");
            };
            FFmpeg.AutoGen.ffmpeg.RootPath = @"ffmpeg\x86_64";
        }
    }
}
