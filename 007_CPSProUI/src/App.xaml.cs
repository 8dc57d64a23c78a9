/*
 * Starts the WPF application with a splash screen and a global exception handler, and keeps it to
 * a single running instance through a named pipe called "CPSproUI". On startup the process first
 * tries to connect as a pipe client. If another instance answers, it sends its command-line
 * arguments over the pipe and shuts down. Otherwise it opens up to three asynchronous pipe
 * servers. Each server, after serving one client, hands the received arguments to the main window
 * on the UI thread and replaces itself with a fresh server. The first instance's own arguments
 * wait until the main window has loaded, and the splash closes then.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using CPSProUI;
using CPSProUI.i18n;
using CPSProUI.QuestionEditor;
using System.Runtime.InteropServices;
using Prinonia.Polygraph.Inputs;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shown from Main and closed in OnLoadCompleted, which then sets it to null so it is
        /// closed only once.
        /// </summary>
        private SplashScreen mSplash = null;
        /// <summary>
        /// Number of pipe servers Start tries to keep listening at the same time, so later launches
        /// can connect while another connection is being served.
        /// </summary>
        const int MAX_PIPES = 3;
        /// <summary>
        /// Arguments of this first instance, held from OnStartup until OnLoadCompleted can pass
        /// them to the main window, and set to null once they have been forwarded.
        /// </summary>
        string[] appStartupArguments = null;

        [STAThread()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();

            // Shown before Run and without auto-close, so it stays up through startup until
            // OnLoadCompleted closes it.
            app.mSplash = new SplashScreen(Assembly.GetAssembly(typeof(App)), "Icons/CPSproIcons/Fusion_Splash_Screen.png");
            app.mSplash.Show(false);

            #region ADD EXCEPTION HANDLERS

            //Handle Not Implemented exceptions and show to user a warning instead of typing out the entire exception
            UEHandling.FailWithException.AddExceptionHandler(typeof(System.NotImplementedException), (Exception e) =>
            {
                // A NotImplementedException with an empty message falls back to the localized
                // coming-soon text, and any other message is shown as it is.
                string message = I18n.tr("cpsproi18n_universal__coming_soon");
                if (e.Message != string.Empty)
                {
                    message = e.Message;
                }

                NavigationManager.ShowError(message, "", MessageBoxImage.Asterisk);
                return true;
            });

            #endregion

            UEHandling.FailWithException.AttachTo(app, "support@vendor.example");
            app.Run();
        }

        private bool IsRunning(StartupEventArgs e)
        {
            // Client side of the single-instance check: a connection within 250 ms means another
            // instance's server is already listening.
            NamedPipeClientStream client = new NamedPipeClientStream(".", "CPSproUI", PipeDirection.Out);
            try
            {
                client.Connect(250);
                // Each argument goes out in its own Write, and the message-mode server gathers
                // messages one by one into its argument list.
                foreach (var arg in e.Args)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(arg);
                    client.Write(bytes, 0, bytes.Length);
                }
                client.Flush();
                client.Close();

                return true;// App already running
            }
            catch
            {
                // no-op
            }
            // Any failure, including the connect timeout when no server exists, counts as no other
            // instance running.
            return false;
        }
        private bool Start()
        {
            int pipes = 0;
            // A failed attempt is logged and skipped, and startup still goes on as long as at
            // least one server was created.
            for (int i = 0; i < MAX_PIPES; i++)
            {
                try
                {
                    StartPipeServer();
                    pipes++;
                }
                catch (Exception ex)
                {
                    Log.LogError(string.Format("Error creating PIPE. Successfully started {0} of {1}.", pipes, MAX_PIPES), ex);
                }
            }

            return pipes > 0;
        }
        private void StartPipeServer()
        {
            // MaxAllowedServerInstances lets several servers with the same name exist together,
            // which both Start and the restart in OnNamedPipeConnection depend on.
            NamedPipeServerStream server = new NamedPipeServerStream
                (
                    "CPSproUI",
                    PipeDirection.In,
                    NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous
                );
            // The server is passed as the async state so the callback can end the wait on it and
            // read from it.
            IAsyncResult result = server.BeginWaitForConnection(new AsyncCallback(OnNamedPipeConnection), server);
            if (result.CompletedSynchronously)
            {
                MessageBox.Show(I18n.tr("cpsproi18n_app_named_pipe_completed_synchronously"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void OnNamedPipeConnection(IAsyncResult result)
        {
            List<string> args;
            try
            {
                NamedPipeServerStream server = result.AsyncState as NamedPipeServerStream;
                server.EndWaitForConnection(result);

                args = new List<string>();
                // The inner do-while gathers one message in 256-byte chunks until
                // IsMessageComplete. The outer loop keeps taking messages until a read returns 0
                // bytes, which means the client has closed its end.
                int eof = 0;
                for (; ; )
                {
                    StringBuilder message = new StringBuilder(256);
                    byte[] buffer = new byte[256];
                    do
                    {
                        // A failed read is treated the same as the end of the stream.
                        eof = 0;
                        try
                        {
                            eof = server.Read(buffer, 0, buffer.Length);
                        }
                        catch
                        {
                            // no-op
                        }

                        if (eof == 0)
                        {
                            // Nothing more to read from stream
                            break;
                        }
                        string token = Encoding.UTF8.GetString(buffer, 0, eof);
                        message.Append(token);
                    }
                    while (!server.IsMessageComplete);

                    if (eof == 0)
                    {
                        break;
                    }
                    // Messages with this prefix are not passed on as arguments, but the window is
                    // still brought forward below.
                    if (!message.ToString().StartsWith("://EPMNotification/"))
                    {
                        args.Add(message.ToString());
                    }
                }
                if (server.IsConnected)
                {
                    server.Disconnect();
                }
                server.Close();
                server.Dispose();

                // The callback runs off the UI thread, so the window work is queued to the
                // dispatcher. A minimized main window is restored and activated even when no
                // arguments arrived.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window1 mainWindow = this.MainWindow as Window1;
                    if (mainWindow == null) return;
                    if (mainWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        mainWindow.WindowState = WindowState.Normal;
                    }
                    mainWindow.Activate();
                    if (args.Count > 0)
                    {
                        mainWindow.ProcessApplicationArguments(args.ToArray());
                    }
                }));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                try
                {
                    // Every consumed server is replaced, whether or not this connection succeeded.
                    // For example, with three servers listening, one connection leaves two, and
                    // this call brings the count back to three.
                    StartPipeServer();
                }
                catch (Exception) { }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The instance check runs first, so a second launch exits before it logs, creates
            // servers or loads settings.
            if (IsRunning(e))
            {
                Global.StartupAborted = true;
                this.Shutdown();

                return;
            }

            Log.LogMessage("APPLICATION STARTED ON " + Environment.MachineName);
            // Without any pipe server this instance could not receive arguments from later
            // launches, so it exits with code -1.
            if (Start() == false)
            {
                Application.Current.Shutdown(-1);
                return;
            }
            // Never null after this line, so OnLoadCompleted forwards even an empty array.
            this.appStartupArguments = e.Args ?? new string[0];
            I18n.Initialize();
            Global.SetLanguageFromConfig();
            Global.SetFontSizeFromConfig();
            //initialize the Question Library
            QuestionLibrary.Init();
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
            // If the main window is not yet a Window1, the early return keeps the arguments for a
            // later call. Once forwarded they are cleared, so they are processed only once.
            if (appStartupArguments != null)
            {
                Window1 mainWindow = this.MainWindow as Window1;

                if (mainWindow == null) return;
                mainWindow.ProcessApplicationArguments(appStartupArguments);
                appStartupArguments = null;
            }

            if (mSplash != null)
            {
                // The splash fades out over 200 ms.
                mSplash.Close(TimeSpan.FromMilliseconds(200));
                mSplash = null;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }
    }
}
