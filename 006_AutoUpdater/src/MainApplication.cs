/*
 * Runs one pass of a per-user product updater and then exits. It first kills any other running
 * process with the same name. It then applies an enable/disable switch from the command line,
 * reads its intervals from the current user's registry and waits the start delay. Next it starts
 * message checks for installed products and, if the stored check date has been reached, sends
 * installed product IDs and CLSIDs to the update server and stores the reply. Finally it may show
 * one tray form for updates, upgrades or reminders, limited by a notify-after date and a
 * last-shown timestamp. All state is in static fields that Main, ParseIntervals and ExecProgram
 * fill in that order.
 */
using Auto_Updater.AutoUpdateChecker;
using Auto_Updater.Texts.OtherTexts;
using LORVETRO.Messaging;
using Logger;
using MainData;
using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Task = System.Threading.Tasks.Task;



namespace Auto_Updater
{
    public class MainApplication
    {
        /// <summary>
        /// Holds the product list loaded in ExecProgram and the upgrade, update and reminder lists
        /// that ManageNotifications derives from it.
        /// </summary>
        private static Lists              _lists;
        private static FTLogger           _logger;
        /// <summary>
        /// Number of months added to today to get the next check date; read in ParseIntervals,
        /// default 1.
        /// </summary>
        private static int                _checkInterval;
        /// <summary>
        /// Minutes Main sleeps before doing any work in full mode; read in ParseIntervals, default
        /// 1.
        /// </summary>
        private static int                _startDelay;
        /// <summary>
        /// Filled by GetInstalledProducts and later passed by ref into UpdateProductInfo, so both
        /// calls work on the same list.
        /// </summary>
        private static List<string>       _reinstalledProducts;

        /// <summary>
        /// Read in ParseIntervals with a default of 90, then passed to UpdateProductInfo and
        /// GetReminderList.
        /// </summary>
        public static int    ReminderInterval { get; set; }
        /// <summary>
        /// Recomputed on every get; points into the current user's roaming application data folder.
        /// </summary>
        public static string ProductXmlPath   => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", "braveBex-Updater", "Products.xml");

        [STAThread, SuppressMessage("ReSharper", "LocalizableElement")]
        public static void Main()
        {
            // The entry executable's file name is the mutex name, so every copy of the same
            // executable asks for the same mutex.
            string file = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            
            // The mutex is requested as initially owned; createdNew is false when another process
            // already made it, and then this process does not own it.
            using (new Mutex(true, file, out bool createdNew))
            {
                if(!createdNew)
                {
                    var currentProcess = Process.GetCurrentProcess();
                    var runningProcesses = Process.GetProcessesByName(currentProcess.ProcessName);

                    // Only the first other process with the same process name is killed; the loop
                    // stops after that one.
                    foreach (var process in runningProcesses)
                    {
                        if(process.Id != currentProcess.Id)
                        {
                            process.Kill();
                            break;
                        }
                    }
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                _logger = LogManager.Instance.GetLogger();
                _logger.Log("Application started.");

                string[] args = Environment.GetCommandLineArgs();

                // args[0] is the executable path, so args[1] is the first user argument, compared
                // case-sensitively with the enum names.
                if(args.Length > 1)
                {
                    if(TaskEnablerValues.Enable.ToString() == args[1])
                    {
                        // The registry is written before IsEnabled reads it below, so the switch
                        // already applies to this run.
                        EnableDisableUpdater(true);
                    }
                    else if(TaskEnablerValues.Disable.ToString() == args[1])
                    {
                        EnableDisableUpdater(false);
                    }
                }

                bool runOnlyMessageCheck = !IsEnabled();

                if (args.Length > 0)
                {
                    // Every argument, args[0] included, is checked, and a match forces
                    // message-only mode even when the updater is enabled.
                    foreach (var arg in args)
                    {
                        if(arg == Consts.CheckOnlyMessages)
                        {
                            runOnlyMessageCheck = true;
                            break;
                        }
                    }
                }

                // Intervals are read only in full mode; message-only mode returns from ExecProgram
                // before any interval is used.
                if(!runOnlyMessageCheck)
                {
                    ParseIntervals();
                    // TimeSpan(hours, minutes, seconds), so a StartDelay of 1 blocks this thread
                    // for one minute.
                    Thread.Sleep(new TimeSpan(0, _startDelay, 0)); // start delay
                }
                
                // Initialized before ExecProgram can call StartProcessingForProducts.
                MessageObserver.Instance.Initialize();

                // Runs in both modes and before ExecProgram, so the scheduler entry is created or
                // edited even if the main work throws.
                ScheduleTask();

                try
                {
                    // Any exception is logged as critical and the run still goes on to Wait and
                    // the closing log line.
                    ExecProgram(runOnlyMessageCheck);
                }
                catch(Exception ex)
                {
                    _logger.Log(ex, LogErrorTypes.Critical);
                }

                // Reached only after ExecProgram returns, which includes after any tray form's
                // Application.Run has ended.
                MessageObserver.Instance.Wait();

                _logger.Log("Application closed.");
            }
        }

        /// <summary>
        /// Stores only the date part, formatted with the current culture's short date pattern.
        /// ExecProgram parses it back with the same pattern, so the value written here must match
        /// that pattern. Failures are logged and never thrown.
        /// </summary>
        public static void ScheduleCheck(DateTime date)
        {
            try
            {
                _logger.Log("Writing new date to registry - " + date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));

                if(!RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.CheckDate.ToString(), date.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern), RegistryValueKind.String))
                {
                    _logger.Log("Could not write new checkDate to registry.", LogErrorTypes.Warning);
                }
            }
            catch(Exception ex)
            {
                _logger.Log(new Exception("Could not write new checkDate to registry.", ex), LogErrorTypes.Error);
            }
        }

        [SuppressMessage("ReSharper", "LocalizableElement")]
        public static void ScheduleTask()
        {
            try
            {
                // A task with this name is edited if it exists and created otherwise.
                if(TaskHelper.TaskExists("braveBex updater"))
                {
                    TaskHelper.EditTask("braveBex updater");
                }
                else
                {
                    TaskHelper.AddTask("braveBex updater", OtherTexts.TaskDescription);
                }
            }
            catch(Exception ex)
            {
                _logger.Log("Failed to schedule next application start in Task Scheduler.", LogErrorTypes.Error);
                _logger.Log(ex, LogErrorTypes.Error);
            }
        }

        private static void ExecProgram(bool runOnlyMessageCheck)
        {
            // A new Lists is built on each call, so nothing carries over from earlier state.
            _lists = new Lists
                     {
                         ProductList = new Products()
                     };

            ProductManagement.GetInstalledProducts(ref _lists.ProductList, ProductXmlPath, _logger, out _reinstalledProducts);

            // With no installed products the run ends here, before message checks, server contact
            // and notifications.
            if(_lists.ProductList.InstalledProductsCount == 0)
            {
                _logger.Log("Did not find any installed products. Quiting...");
                return;
            }

            List<ProductInfo> infoForMessageChecks = new List<ProductInfo>();

            foreach(var product in _lists.ProductList.GetInstalledProducts())
            {
                // Only products with a non-empty GUID are given to the message observer.
                if(product.GUID != Guid.Empty)
                {
                    infoForMessageChecks.Add(product);
                }
            }

            if(infoForMessageChecks.Count > 0)
            {
                MessageObserver.Instance.StartProcessingForProducts(infoForMessageChecks);
            }

            // Message-only mode stops after starting message checks and never touches the check
            // date or server.
            if(runOnlyMessageCheck)
            {
                return;
            }

            DateTime checkDate;
            // read next check date
            try
            {
                // A missing value or one in another format, for example after a culture change,
                // throws here and falls into the catch, which treats the check as due today.
                checkDate = DateTime.ParseExact(RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.CheckDate.ToString()),
                                                CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                                CultureInfo.CurrentCulture);

                _logger.Log("Parsed checkDate from registry, next check should occur on " + checkDate.Date.ToString(CultureInfo.InvariantCulture));
            }
            catch(Exception)
            {
                _logger.Log("Could not parse the checkDate from the registry.. Assuming it is today.", LogErrorTypes.Warning);

                checkDate = DateTime.Now.Date;

                // Today is written at once, though a due check below overwrites it with a later
                // date.
                ScheduleCheck(DateTime.Now.Date);
            }

            // Check if next check should occur today
            if(checkDate <= DateTime.Now.Date)
            {
                // schedule next check forward by the check interval in months
                ScheduleCheck(DateTime.Now.Date.AddMonths(_checkInterval));

                // serverProducts stays null if the request below throws, which skips the product
                // info update.
                Checker checker = new Checker();
                ServerProducts serverProducts = null;

                // Send and receive information from auto update server
                try
                {
                    _logger.Log("Getting installed product IDs and CLSIDs");

                    List<AutoUpdateChecker.ServerProductSend> sendList = new List<AutoUpdateChecker.ServerProductSend>();
                    // Each installed product adds one ID/CLSID pair to the array sent to the
                    // server.
                    foreach(var product in _lists.ProductList.GetInstalledProductsIds())
                    {
                        _logger.Log("Added product ID: " + product.Id + " and CLSID: " + product.CLSID + " for sending to service.");

                        sendList.Add(new AutoUpdateChecker.ServerProductSend
                                     {
                                         Id = product.Id,
                                         CLSID = product.CLSID
                                     });
                    }

                    _logger.Log("Sending installed products ids to the server...");

                    serverProducts = checker.GetServerProducts(sendList.ToArray());
                }
                catch(Exception e)
                {
                    _logger.Log(new Exception("Could not receive information from server.. Breaking check.", e), LogErrorTypes.Error);
                    // something went wrong, schedule next check for tomorrow if app gets restared continuosly
                    ScheduleCheck(DateTime.Now.Date.AddDays(1));
                }

                // write down server response
                if(serverProducts != null)
                {
                    // Only a successful reply updates the product list and XML; on failure
                    // notifications below still use the stored data.
                    ProductManagement.UpdateProductInfo(ref _lists.ProductList, serverProducts, ProductXmlPath, _logger, ReminderInterval, ref _reinstalledProducts);
                }
            }

            // Strictly earlier than today: a NotifyAfter equal to today gives false.
            bool notify = _lists.ProductList.NotifyAfter.Date < DateTime.Now.Date;

            ManageNotifications(notify);
        }

        /// <summary>
        /// Shows at most one tray form, in the order updates, then upgrades, then reminders.
        /// Application.Run blocks until that form closes.
        /// </summary>
        private static void ManageNotifications(bool showNotifications)
        {
            // Create upgrade list
            _lists.UpgradeList = ListCollecting.GetUpgradeList(_lists.ProductList);
            // When notifications are off, pending upgrades alone can turn them on once at least
            // 23h40m have passed since the last showing.
            if (!showNotifications)
                if (_lists.UpgradeList.Count > 0) //upgrades can only be shown once a day
                    if (IsTimeToShowNotifications())
                    {
                        showNotifications = true;
                        // Resetting NotifyAfter to MinValue and saving it makes the check in
                        // ExecProgram give true on later runs too.
                        _lists.ProductList.NotifyAfter = DateTime.MinValue.Date;
                        _lists.ProductList.SaveToXml(ProductXmlPath);
                    }

            if(showNotifications)
            {
                // The timestamp is written on every notification pass, even when no form ends up
                // being shown.
                UpdateLastNotificationsShown(); 
                
                _lists.UpdateList = ListCollecting.GetUpdateList(_lists.ProductList);

                if(_lists.UpdateList.Count > 0)
                {
                    _logger.Log(_lists.UpdateList.Count.ToString(CultureInfo.InvariantCulture) + " products has available update..");
                    _logger.Log(_lists.UpgradeList.Count.ToString(CultureInfo.InvariantCulture) + " products has upgrades..");
                    // The update form also receives the upgrade list, so pending upgrades are
                    // passed along with updates.
                    Application.Run(new FormTray(ref _lists.ProductList, ref _lists.UpgradeList, ref _lists.UpdateList, ref _logger));
                    return;
                }

                if(_lists.UpgradeList.Count > 0)
                {
                    _logger.Log(_lists.UpgradeList.Count.ToString(CultureInfo.InvariantCulture) + " products has upgrades..");
                    // The same constructor overload serves upgrades with true here and reminders
                    // with false below.
                    Application.Run(new FormTray(ref _lists.ProductList, ref _lists.UpgradeList, true, ref _logger));
                    return;
                }

                // The reminder list is built only when there are no updates and no upgrades.
                _lists.ReminderList = ListCollecting.GetReminderList(ref _lists.ProductList, ProductXmlPath, ReminderInterval);

                if(_lists.ReminderList.Count > 0)
                {
                    _logger.Log(_lists.ReminderList.Count.ToString(CultureInfo.InvariantCulture) + " products has reminders..");
                    Application.Run(new FormTray(ref _lists.ProductList, ref _lists.ReminderList, false, ref _logger));
                    return;
                }

                _logger.Log("No notifications needs to be shown");
            }
            else
            {
                _logger.Log("Notifications are currently disabled.");
            }
        }

        /// <summary>
        /// Returns true when the timestamp is missing or unparseable. Example: last shown at 08:00
        /// yesterday and now 07:30 gives 23h30m, which is below 23h40m, so false; at 07:41 it is
        /// true. A timestamp in the future gives negative ticks and so false.
        /// </summary>
        private static bool IsTimeToShowNotifications()
        {
            if(DateTime.TryParse(RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"),
                                                                RegistryKeys.LastNotificationsShown.ToString()), out var lastNotificationsShown))
            {
                long ticks = DateTime.Now.Subtract(lastNotificationsShown).Ticks;
                // a little less than a day to make sure notifications are shown at least every day
                if (ticks < new TimeSpan(23, 40, 0).Ticks)
                {
                    return false;
                }
            }

            return true;
        }

        private static void UpdateLastNotificationsShown()
        {
            // The "s" sortable format (yyyy-MM-ddTHH:mm:ss) is culture-independent, so
            // DateTime.TryParse above can read it back.
            RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"),
                                            RegistryKeys.LastNotificationsShown.ToString(), DateTime.Now.ToString("s"), RegistryValueKind.String);
        }

        /// <summary>
        /// Each of the three values is read with int.TryParse. On a missing or non-numeric value a
        /// default is used (1, 1 and 90) and written back as a DWord for later runs. Write failures
        /// are only logged, and the default stays in use.
        /// </summary>
        private static void ParseIntervals()
        {
            if(int.TryParse(RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"),  RegistryKeys.StartDelay.ToString()), out _startDelay))
            {
                _logger.Log("Parsed StartDelay from the registry - " + _startDelay.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Default of one minute.
                _startDelay = 1;
                _logger.Log("Failed to parse StartDelay from the registry, assuming default value - " + 1, LogErrorTypes.Warning);

                try
                {
                    _logger.Log("Writing defaul StartDelay value to registry.");
                    if(!RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.StartDelay.ToString(), _startDelay.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default StartDelay value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch(Exception ex)
                {
                    _logger.Log(new Exception("Could not write default StartDelay value to registry.", ex), LogErrorTypes.Error);
                }
            }

            if(int.TryParse(RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.CheckInterval.ToString()), out _checkInterval))
            {
                _logger.Log("Parsed CheckInterval from the registry - " + _checkInterval.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Default of one month between server checks.
                _checkInterval = 1;
                _logger.Log("Failed to parse CheckInterval from the registry, assuming default value - " + 1, LogErrorTypes.Warning);

                try
                {
                    _logger.Log("Writing defaul CheckInterval value to registry.");
                    if(!RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.CheckInterval.ToString(), _checkInterval.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default CheckInterval value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch(Exception)
                {
                    _logger.Log("Could not write default CheckInterval value to registry.", LogErrorTypes.Error);
                }
            }

            if(int.TryParse(RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.ReminderInterval.ToString()), out var reminderInt))
            {
                ReminderInterval = reminderInt;

                _logger.Log("Parsed ReminderInterval from the registry - " + ReminderInterval.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Default of 90, passed on to UpdateProductInfo and GetReminderList.
                ReminderInterval = 90;
                _logger.Log("Failed to parse ReminderInterval from the registry, assuming default value - " + 90, LogErrorTypes.Warning);

                try
                {
                    _logger.Log("Writing defaul ReminderInterval value to registry.");
                    if(!RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.ReminderInterval.ToString(), ReminderInterval.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default ReminderInterval value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch(Exception ex)
                {
                    _logger.Log(new Exception("Could not write default ReminderInterval value to registry.", ex), LogErrorTypes.Error);
                }
            }
        }

        /// <summary>
        /// Only a parseable value other than 1 disables the updater: "0" or "2" give false. A
        /// missing or non-numeric value, or an exception while reading, counts as enabled.
        /// </summary>
        private static bool IsEnabled()
        {
            try
            {
                string readValue = RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.Enabled.ToString()); 
                if(int.TryParse(readValue, out int isEnabled))
                {
                    return (isEnabled == 1);
                }

                return true;
            }
            catch
            {
                return true;
            }
        }

        private static void EnableDisableUpdater(bool enable)
        {
            // Stores 1 or 0 as a DWord, which IsEnabled reads back; the write result is ignored.
            RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine($@"SOFTWARE\braveBex", @"braveBex-Updater"), RegistryKeys.Enabled.ToString(), enable ? 1.ToString(CultureInfo.InvariantCulture) : 0.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
        }
    }
}
