/*
 * Starts and runs a single-instance WPF tray application. Main lets only the first process run.
 * Application_Startup then loads local storage, may hand off to a Squirrel-installed build, and
 * sets up translations, the VPN controller, the tray icon and every window before choosing the
 * first window from the stored user state. Windows are hidden rather than closed unless
 * _applicationExiting is set, so they live for the whole run, and CurrentWindow records whichever
 * window ShowWindow last showed. Events from the login, onboarding and app windows move the user
 * between them. Application_Exit disconnects the controller and releases it and the tray icon.
 */
using System;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Net;
using System.Deployment.Application;
using NorvoNia.Vpn;
using System.Collections.Generic;
using System.Threading;
using NorvoNia.Localization;
using TranslationByMarkupExtension;
using System.Diagnostics;
using Microsoft.Win32;
using NorvoNia.SystemStatus;
using System.Runtime.InteropServices;
using System.Linq;
using NorvoNia.Logging;
using System.Globalization;
using Microsoft.Shell;
using System.Windows.Markup;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Squirrel;
using System.Xaml;
using NorvoNia.Installer;
using System.Windows.Interop;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        public AppWindow AppWindow;
        public LoginWindow LoginWindow;
        public OnBoardingWindow OnBoardingWindow;

        public Onboarding.OnboardingWindow NativeOnboardingWindow;

        /// <summary>
        /// Set only by ShowWindow and never cleared when a window is hidden. The tray click
        /// handler, the expiry handler and a second launch all read it as "the window the user is
        /// in".
        /// </summary>
        public Window CurrentWindow;

        private System.Windows.Forms.NotifyIcon _systemTrayIcon;
        private TrayIconManager _trayIconManager;
        private NorvoNiaController _norvoNiaController;
        
        /// <summary>
        /// Set by QuitApplication and by LoginWindow.Closed just before Shutdown. Every Closing
        /// handler checks it, so a close is cancelled and the window is hidden until the app is
        /// really ending.
        /// </summary>
        private bool _applicationExiting = false;

        /// <summary>
        /// Its interval is set in Application_Startup to 1200000 ms, which is 20 minutes between
        /// activity pings.
        /// </summary>
        private System.Windows.Forms.Timer _activityPingTimer = new System.Windows.Forms.Timer();
        
        /// <summary>
        /// Passed to SingleInstance in Main. Every copy of the program must use the same string to
        /// detect the others.
        /// </summary>
        private const string Unique = "NorvoNia_Mutex_And_Remoting_Channel_Unique_Name";



        /// <summary>
        /// Every dispatcher exception is written to a fresh file log. It is marked handled only
        /// while the app is already shutting down. At other times Handled stays false, so WPF's
        /// default handling of unhandled UI exceptions still applies.
        /// </summary>
        private void OnAppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            if (args.Exception != null)
            {
                FileLogger exceptionLogger = new FileLogger(null, true);
                exceptionLogger.Log(args.Exception);
                exceptionLogger.Close();
                if (_applicationExiting)
                {
                    args.Handled = true;
                    return;
                }
                return;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Private because only Main creates the app. The Squirrel event registration runs before
        /// InitializeComponent and Run.
        /// </summary>
        private App() 
        {
            SquirrelManager.RegisterEvents();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The update check is started before anything else in startup. The exception hook is
            // attached only after it, so it does not cover this call.
            SquirrelManager.CheckForUpdates();
            this.DispatcherUnhandledException += OnAppDispatcherUnhandledException;
            
            // Storage must be loaded first, because SwitchToSquirrel and every later step read
            // keys from it.
            LocalStorage.Instance.LoadFromDisk();

            #region Try to switch to squirrel app.

            string zemateSquirrelAppURL = NorvoNia.Properties.Settings.Default.SWITCH_TO_SQUIRREL;
            if (!string.IsNullOrEmpty(zemateSquirrelAppURL) && zemateSquirrelAppURL.Trim().StartsWith("https://"))
            {
                try
                {
                    this.SwitchToSquirrel(zemateSquirrelAppURL);
                }
                catch (Exception ex)
                {
                    ZenDebugger.Log("Could not switch to squirrel app.");
                    ZenDebugger.Log(ex);
                }
            }

            #endregion


            //initialize translations
            ResxTranslationProvider mainProvider = new ResxTranslationProvider("NorvoNia.Properties.Resources", Assembly.GetExecutingAssembly());
            // Onboarding screens use their own resource set, kept apart from the main strings.
            ResxTranslationProvider wpfOnboardingProvider = new ResxTranslationProvider("NorvoNia.Onboarding.Resources.Resources", Assembly.GetExecutingAssembly());

            TranslationManager.Instance.TranslationProvider = mainProvider;
            TranslationManager.Instance.OnboardingTranslationProvider = wpfOnboardingProvider;
            // Sets the default Language of every FrameworkElement to the UI culture, which WPF
            // uses for culture-aware formatting in bindings.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag)));

            //initialize current language from local storage
            String localLanguageTag = LocalStorage.Instance["NorvoNia_UICulture"] as String;
            CultureInfo _systemCulture = CultureInfo.CurrentCulture;
            CultureInfo systemCulture = new CultureInfo("en-US");

            // A stored language tag always wins. Otherwise the system culture is used only if its
            // Name exactly matches an entry in Language.Languages. For example, de-AT with no
            // stored tag and no matching entry falls back to en-US.
            if (localLanguageTag != null)
            {
                systemCulture = new CultureInfo(localLanguageTag);
            }
            //check if system culture is actually supported
            else if (Language.Languages.Any(a => a.Name == _systemCulture.Name))
            {
                systemCulture = _systemCulture;
            }

            TranslationManager.Instance.CurrentLanguage = systemCulture;


            ProductsPoller.Instance.Initialize();

            FixControlPanelIcon();

            if (LocalStorage.Instance["did_present_onboarding"] == null) // remove authentication token after reinstallation
            {
                LocalStorage.Instance.RemoveUserData();
            }

            // The controller is created before InitTrayIcon because TrayIconManager receives it.
            // It is also assigned to the shared Instance so other code reaches the same object.
            _norvoNiaController = NorvoNiaController.Instance = new NorvoNiaController(VpnControllerBase.CreateVpnController());

            // The absence of install_id marks a first run. Defaults for secure mode and auto-start
            // are applied and saved before the install ping is sent.
            if (LocalStorage.Instance["install_id"] == null)
            {
                LocalStorage.Instance["install_id"] = Guid.NewGuid().ToString();
                LocalStorage.Instance["everSecure"] = true;
                LocalStorage.Instance["autoStart"] = true;
                Util.ToggleAutoStart(true);
                LocalStorage.Instance.Save();
                Api.Instance.InstallPing();
            }

            InitTrayIcon();

            AppWindow = new AppWindow();
            // Closing the app window only hides it, so the same instance is reused by the tray
            // icon and ActivateAppWindow.
            AppWindow.Closing += new global::System.ComponentModel.CancelEventHandler((s, args) =>
                {
                    if (!_applicationExiting)
                    {
                        args.Cancel = true;
                        AppWindow.Hide();
                    }
                });
            
            // Only one onboarding window is built, chosen by the SHOW_ONBOARDING setting. The
            // other field stays null, and HideOnboardingWindow and ShowOnboardingWindow rely on
            // that.
            if (NorvoNia.Properties.Settings.Default.SHOW_ONBOARDING == "NATIVE")
            {
                NativeOnboardingWindow = new Onboarding.OnboardingWindow();
                // Closing the native onboarding window sends the user to the login window instead
                // of ending the app.
                NativeOnboardingWindow.Closing += new global::System.ComponentModel.CancelEventHandler((s, args) =>
                    {
                        if (!_applicationExiting)
                        {
                            args.Cancel = true;
                            ShowWindow(LoginWindow);
                            NativeOnboardingWindow.Hide();
                        }
                    });
                NativeOnboardingWindow.SignedUpAccount += new EventHandler<EventArgs<IDictionary<string, object>>>(OnBoardingWindow_SignedUpAccount);
            }
            else
            {
                OnBoardingWindow = new OnBoardingWindow();
                this.OnBoardingWindow.GoToWindow += new global::System.EventHandler((s, args) =>
                {
                    this.OnBoardingWindow.Hide();
                    ShowWindow(this.LoginWindow);
                });


                // Leaving onboarding for the popup takes effect only when a user is already
                // stored. Otherwise the request is ignored and onboarding stays open.
                this.OnBoardingWindow.GoToPopup += new global::System.EventHandler((s, args) =>
                    {
                        if (LocalStorage.Instance["user"] != null)
                        {
                            this.OnBoardingWindow.Hide();
                            this.ActivateMainWindow(true);
                        }
                    });

                this.OnBoardingWindow.SignedUpAccount += new EventHandler<EventArgs<IDictionary<string, object>>>(OnBoardingWindow_SignedUpAccount);
                this.OnBoardingWindow.ScriptError += new EventHandler<EventArgs<ScriptErrorDetails>>(OnBoardingWindow_ScriptError);

                this.OnBoardingWindow.Closing += new global::System.ComponentModel.CancelEventHandler((s, args) =>
                    {
                        if (!_applicationExiting)
                        {
                            args.Cancel = true;
                            ShowWindow(this.LoginWindow);
                            this.OnBoardingWindow.Hide();
                        }
                    });
            }

            // The login window is created after the onboarding handlers, which refer to
            // LoginWindow only when they run, so it is set by then.
            LoginWindow = new LoginWindow();

            AppWindow.LogOut += new EventHandler((s, args) =>
            {
                this.Logout();
            });

            LoginWindow.LoginSuccessful += new EventHandler<EventArgs<Api.LoginUserFlags>>((s, args) =>
            {
                LoginWindow.Hide();
                ActivateMainWindow(true);
                Crm.Models.Crm.Instance.Start();
            });

            LoginWindow.SignUpRequested += new global::System.EventHandler((s, args) =>
            {
                LoginWindow.Hide();
                ShowOnboardingWindow();
            });

            // Unlike the other windows, the login window has no cancelling Closing handler.
            // Closing it marks the app as exiting and shuts it down.
            LoginWindow.Closed += new global::System.EventHandler((s, args) =>
            {
                this._applicationExiting = true;
                this.Shutdown();
            });

            // initialize to the current state
            if (LocalStorage.Instance["user"] == null)
            {
                // With no stored user, a first run without the onboarding marker shows onboarding,
                // and any later run shows login. A stored user goes straight to the app window
                // only if the user's flags say premium; otherwise login is shown.
                if (LocalStorage.Instance["did_present_onboarding"] == null)
                {
                    ShowOnboardingWindow();
                }
                else
                {
                    ShowWindow(LoginWindow);
                }
            }
            else
            {
                if (LocalStorage.Instance.UserFlags.IsPremium)
                {
                    ActivateMainWindow(true);
                    Crm.Models.Crm.Instance.Start();
                }
                else
                {
                    this.ShowWindow(LoginWindow);
                }
            }

            // When flags change to expired while the app window is current, the window is brought
            // up and switched to the user page. BeginInvoke queues this on the UI dispatcher
            // whatever thread raised the event.
            LocalStorage.Instance.UserFlagsChanged += new EventHandler((storage, args) =>
            {
                if (LocalStorage.Instance.UserFlags.IsExpired)
                {
                    if (CurrentWindow != null && CurrentWindow == AppWindow)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
                            () =>
                            {
                                if (!AppWindow.IsActive) ActivateAppWindow(true);
                                AppWindow.NavigateToUserPage();
                            }));
                    }
                }
            });

            // Any display change resets the app window's position, so it stays on a visible
            // screen.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            _activityPingTimer.Tick += _activityPingTimer_Tick;
            _activityPingTimer.Interval = 1200000;
            _activityPingTimer.Start();
            // One ping is sent at once, because the timer's first tick only comes after a full
            // interval.
            Api.Instance.ActivityPing(_norvoNiaController.CurrentStatus == ConnectionStatus.Connected);
        }

        /// <summary>
        /// The VPN is deactivated and disconnected before user data is removed. The tray menu is
        /// refreshed afterwards so it shows the disconnected status. The app window is hidden and
        /// reset to its main page, and login is shown.
        /// </summary>
        public void Logout()
        {
            _norvoNiaController.Deactivate();
            _norvoNiaController.Disconnect();
            LocalStorage.Instance.RemoveUserData();
            _trayIconManager.RefreshContextMenuItems(_norvoNiaController.CurrentStatus);
            _trayIconManager.ResetTrayIconSet();
            Crm.Models.Crm.Instance.Stop();
            AppWindow.Hide();
            AppWindow.NavigateToMainPage();
            AppWindow.CloseCrmWindows();
            LoginWindow.GotoLogin();
            ShowWindow(LoginWindow);
        }

        /// <summary>
        /// Hands the app over to the installer downloaded from squirrelAppUrl. Storage is copied to
        /// the user's documents folder, and a batch script runs the uninstaller and the installer
        /// once this process has exited. The TriedToSwitch timestamp limits repeats.
        /// </summary>
        private void SwitchToSquirrel(string squirrelAppUrl)
        {
            if (LocalStorage.Instance["TriedToSwitch"] != null)
            {
                // The value is cast directly, so it must have been stored as a DateTime, as the
                // assignments below do.
                var lastSwitchAttempt = (DateTime)LocalStorage.Instance["TriedToSwitch"];

                // A previous attempt more than 2 minutes old is treated as failed. The user is
                // told to reinstall by hand, and startup continues normally. An attempt within 2
                // minutes is treated as still running, and this instance quits.
                if ((DateTime.Now - lastSwitchAttempt).TotalMilliseconds > TimeSpan.FromMinutes(2).TotalMilliseconds)
                {
                    MessageBox.Show("Norvonia failed to update to a new version. Please uninstall Norvonia from Control Panel, and reinstall it from the following url : " + squirrelAppUrl,
                        "Notification",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    this.QuitApplication();
                    return;
                }
            }

            string currentApplicationLocation = Assembly.GetExecutingAssembly().Location;
            string thisAppDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // If .NET 4.5 is missing, the bundled setup is run and waited for. The second check
            // below abandons the switch if it is still missing afterwards.
            if (!NorvoNia.SystemStatus.Utils.HasNet45Installed())
            {
                MessageBox.Show("NorvoNia requires you to install .NET Framework 4.5.", ".Net Framework 4.5", MessageBoxButton.OK);
                var netFrameworkInstallProcess = Process.Start(Path.Combine(thisAppDir, "dotNetFx45_Full_setup.exe"));
                netFrameworkInstallProcess.WaitForExit();
            }

            if (!NorvoNia.SystemStatus.Utils.HasNet45Installed())
            {
                return;
            }

            WebClient downloader = new WebClient();
            var squirrelPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NorvoNiaSetup.exe");

            // An installer already present from an earlier try is not downloaded again. The
            // attempt is recorded and the app quits.
            if (File.Exists(squirrelPath))
            {
                LocalStorage.Instance["TriedToSwitch"] = DateTime.Now;
                LocalStorage.Instance.Save();
                this.QuitApplication();
                return;
            }

            try
            {
                downloader.DownloadFile(squirrelAppUrl, squirrelPath);
            }
            catch
            {
                // A failed download is recorded as an attempt too. The next start within 2 minutes
                // will quit, and a later one will show the reinstall message.
                LocalStorage.Instance["TriedToSwitch"] = DateTime.Now;
                LocalStorage.Instance.Save();
                this.QuitApplication();
                return;
            }

            string Localfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Norvonia_temp_storage.bin");
            
            // Any old copy is removed before this run's storage is written to that path. Failures
            // in both steps are ignored, so the switch goes ahead even without the copy.
            if (File.Exists(Localfile))
            {
                try
                {
                    File.Delete(Localfile);
                }
                catch { }
            }

            try
            {
                LocalStorage.Instance.SaveToPath(Localfile);
            }
            catch { }

            string uninstallerPath = Path.Combine(thisAppDir, "ClickOnceUninstaller.exe");

            // create batch file that waits for the current process to end, and replaces the current process, runs the squirrel app, then deletes itself.
            string batchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SquirrelSwitch.bat");
            StreamWriter sw = new StreamWriter(batchPath, false);
            // The running exe is renamed to NorvoNia1.exe while the uninstaller runs, and renamed
            // back afterwards. This only works if the current file name contains NorvoNia.exe.
            string Name_Ext = currentApplicationLocation.Replace("NorvoNia.exe", "NorvoNia1.exe");
            
            sw.WriteLine(":loop");
            // The script polls tasklist every 10 seconds until no process with this process's id
            // is listed. It does not rename anything before this app has exited.
            sw.WriteLine("tasklist | find \" " + Process.GetCurrentProcess().Id + " \" >nul");
            sw.WriteLine("if not errorlevel 1 (");
            sw.WriteLine("timeout /t 10 > nul");
            sw.WriteLine("goto :loop");
            sw.WriteLine(")");

            sw.WriteLine(String.Format("ren \"{0}\"  \"{1}\"", currentApplicationLocation, Path.GetFileName(Name_Ext)));
            sw.WriteLine(String.Format("\"{0}\" {1}", uninstallerPath, "\"NorvoNia\""));

            // A non-zero exit code from the uninstaller skips running the installer, but the
            // cleanup below still runs.
            sw.WriteLine("if errorlevel 1 (");
            sw.WriteLine("goto :clearme");
            sw.WriteLine(")");

            sw.WriteLine("\"" + squirrelPath + "\"");
            
            sw.WriteLine(":clearme");
            sw.WriteLine("del \"" + squirrelPath + "\"");
            sw.WriteLine(String.Format("ren \"{0}\"  \"{1}\"", Name_Ext, Path.GetFileName(currentApplicationLocation)));

            // This is a common batch idiom that lets the script delete its own file as its last
            // step.
            sw.WriteLine("(goto) 2>nul & del \"%~f0\"");
            sw.Close();

            ZenDebugger.Log("Starting " + batchPath);
            // The script runs without a console window, and UseShellExecute false starts the .bat
            // directly.
            Process batchProcess = new Process()
            {
                StartInfo = 
                {
                    FileName = batchPath,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            bool result = batchProcess.Start();

            // The attempt time is saved before quitting, so the next start can tell whether the
            // handoff is still in progress.
            LocalStorage.Instance["TriedToSwitch"] = DateTime.Now;
            LocalStorage.Instance.Save();
            if (result == true)
            {
                ZenDebugger.Log("Update to squirrel batch stated...");
            }
            else
            {
                ZenDebugger.Log("Update to squirrel batch could not be started...");
            }

            // The batch script only proceeds once this process is gone, so the app quits straight
            // after a short pause.
            Thread.Sleep(200);
            this.QuitApplication();
        }
        
        private void HideOnboardingWindow()
        {
            if (OnBoardingWindow != null) OnBoardingWindow.Hide();
            if (NativeOnboardingWindow != null) NativeOnboardingWindow.Hide();
        }

        /// <summary>
        /// Only the onboarding window that was built is non-null, so exactly one branch runs. The
        /// native window is reset both before and after it is shown.
        /// </summary>
        private void ShowOnboardingWindow()
        {
            if (OnBoardingWindow != null) 
            {
                OnBoardingWindow.Reset();
                ShowWindow(OnBoardingWindow);
            }
            if (NativeOnboardingWindow != null)
            {
                NativeOnboardingWindow.Reset();
                ShowWindow(NativeOnboardingWindow);
                NativeOnboardingWindow.Reset();
            }
        }

        /// <summary>
        /// Every window change goes through here, so CurrentWindow stays in step with the window
        /// last shown.
        /// </summary>
        private void ShowWindow(Window wnd)
        {
            wnd.Show();
            this.CurrentWindow = wnd;
        }

        /// <summary>
        /// The flag must be set before Shutdown, so the Closing handlers let the windows close
        /// instead of cancelling.
        /// </summary>
        public void QuitApplication()
        {
            this._applicationExiting = true;
            this.Shutdown();
        }

        /// <summary>
        /// Raised by the non-native onboarding window. The user may open the web sign-up page, and
        /// login is shown either way.
        /// </summary>
        private void OnBoardingWindow_ScriptError(object sender, EventArgs<ScriptErrorDetails> e) 
        {
             var result = MessageBox.Show("Something went wrong, please click 'OK' to setup an account on our website, so you can start using NorvoNia",
                "Unexpected error", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK);
            
             if (result == MessageBoxResult.OK)
             {
                 Api.OpenUrl(ExternalLinks.AccountSignUp);
             }
             OnBoardingWindow.Hide();
             ShowWindow(LoginWindow);
        }

        /// <summary>
        /// When success is false, no window is shown. The tray menu is still refreshed from the
        /// controller's status, and the CRM windows are shown.
        /// </summary>
        private void ActivateAppWindow(bool success = true)
        {
            if (success)
            {
                ShowWindow(AppWindow);
                AppWindow.Activate();
            }

            _trayIconManager.RefreshContextMenuItems(_norvoNiaController.CurrentStatus);
            AppWindow.ShowCrmWindows();
        }
        

        /// <summary>
        /// The app window appears only after the controller's asynchronous Activate reports success
        /// through the callback. The parameter is not read.
        /// </summary>
        public void ActivateMainWindow(bool activateNorvoniaController = true)
        {
            _norvoNiaController.Activate((success) =>
            {
                ActivateAppWindow(success);
            });
        }

        /// <summary>
        /// The callback for the partner id update. On success the status changes from
        /// NeedPartnerId, so later sign-ups do not send the partner id again.
        /// </summary>
        private void UpdateAccountWithPromoCampaignInfo(string status, bool success)
        {
            if (success)
            {
                LocalStorage.Instance["CampaignRegistrationStatus"] = "PartnerIdSet";
                LocalStorage.Instance.Save();
            }
        }
        
        /// <summary>
        /// Both the user and device entries must be Dictionary&lt;string, object&gt;. If either is
        /// another type or null, the sign-up is ignored. A missing key makes the indexer throw.
        /// </summary>
        void OnBoardingWindow_SignedUpAccount(object sender, EventArgs<IDictionary<String, Object>> e)
        {
            var user = e.Argument["user"] as Dictionary<string, object>;
            var device = e.Argument["device"] as Dictionary<string, object>;

            if (user != null && device != null)
            {
                Api.PersistUserAndDevice(user, device);
                Api.ResetUserSettings();

                // The partner id is sent only when storage is waiting for one and the external
                // settings provide a non-empty id.
                if (LocalStorage.Instance["CampaignRegistrationStatus"] as String == "NeedPartnerId" &&
                    !String.IsNullOrEmpty(ExternalSettings.Instance.PartnerId))
                {
                    Api.Instance.UpdateAccountWithPromoCampaignInfo(ExternalSettings.Instance.PartnerId, UpdateAccountWithPromoCampaignInfo);
                }

                HideOnboardingWindow();
                ActivateMainWindow(true);
                Crm.Models.Crm.Instance.Start();
            }
        }

        private void FixControlPanelIcon()
        {
            // Scans the current user's uninstall entries. The first entry whose DisplayName equals
            // the app's name gets its DisplayIcon pointed at the .ico next to the entry assembly.
            // The value is written only when it differs.
            using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            foreach (string subKeyName in parent.GetSubKeyNames())
            using (RegistryKey subKey = parent.OpenSubKey(subKeyName, true))
            {
                if ((subKey.GetValue("DisplayName") as string) == "NorvoNia")
                {
                    var currentEntryDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    var currentIcon = Path.Combine(currentEntryDirectory, "NorvoNia.ico");
                    if ((subKey.GetValue("DisplayIcon") as string) == currentIcon) break;
                    subKey.SetValue("DisplayIcon", currentIcon);
                    break;
                }
            }
        }

        private void InitTrayIcon()
        {
            this._systemTrayIcon = new System.Windows.Forms.NotifyIcon()
            {
                Icon = NorvoNia.Properties.IconResources.iconNotConnected,
                Visible = true
            };
            // The manager takes both the tray icon and the controller, which is why this runs
            // after the controller exists.
            this._trayIconManager = new TrayIconManager(_systemTrayIcon, _norvoNiaController, TrayIconSet.Default);
            this._systemTrayIcon.MouseClick += icon_MouseClick;
            this._trayIconManager.AddContextMenuItems();
        }

        private void _activityPingTimer_Tick(object sender, EventArgs e)
        {
            // Reports whether the VPN is connected at the moment of each tick.
            Api.Instance.ActivityPing(_norvoNiaController.CurrentStatus == ConnectionStatus.Connected);
        }

        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            AppWindow.ResetWindowLocation();
        }

        /// <summary>
        /// Only left clicks count, and only while the app window or no window is current. The click
        /// toggles the app window. It is shown only when a user is stored and the app is not
        /// exiting, and any exception while showing it is swallowed.
        /// </summary>
        private void icon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (CurrentWindow != null)
                {
                    if (!(CurrentWindow is AppWindow))
                    {
                        return;
                    }
                }

                if (AppWindow.IsVisible)
                {
                    AppWindow.Hide();
                }
                else
                {
                    if (LocalStorage.Instance["user"] != null)
                    {
                        if (!_applicationExiting)
                        {
                            if ((CurrentWindow == null) || (CurrentWindow != OnBoardingWindow))
                            {
                                try
                                {
                                    ShowWindow(AppWindow);
                                    AppWindow.Activate();
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after Shutdown. Each resource is disconnected or disposed and then nulled, so a
        /// repeated call does nothing. Disposing the NotifyIcon removes it from the tray.
        /// </summary>
        private void Application_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            if (_norvoNiaController != null)
            {
                _norvoNiaController.Disconnect();
                _norvoNiaController.Dispose();
                _norvoNiaController = null;
            }

            if (_trayIconManager != null)
            {
                _trayIconManager.Dispose();
                _trayIconManager = null;
            }

            if (_systemTrayIcon != null)
            {
                _systemTrayIcon.Dispose();
                _systemTrayIcon = null;
            }
        }

        /// <summary>
        /// Handle InstanceAwareApplication requirements.
        /// </summary>
        bool ISingleInstanceApp.SignalExternalCommandLineArgs(IList<string> args)
        {
            // A second launch brings the current window forward and restores it from minimised.
            // The passed arguments are not read, and true is always returned.
            if (CurrentWindow != null)
            {
                CurrentWindow.Show();
                CurrentWindow.Activate();
                CurrentWindow.WindowState = WindowState.Normal;
            }
            
            return true;
        }


        [STAThread]
        public static void Main()
        {
            // Only the process that wins the unique name creates and runs the app. Any other copy
            // returns at once, and Cleanup runs after Run returns.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
                SingleInstance<App>.Cleanup();
            }
        }
    }
}
