/*
 * Gives the whole app shared access to its local database files, its platform-specific helper and
 * its server-backed service interfaces, and logs unhandled crashes. Each database is created the
 * first time its property is read and is then reused for the life of the process. Services are
 * fetched from FactoryServices in stages: InitializeFactoryServicesAsync must run first, because
 * the two connected initializers call IsServerOnlineAsync on the connection status it sets. The
 * constructor resolves the platform helper and subscribes to the process-wide exception events, so
 * that CrashLog can write a log file and pass the same text to that helper.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Peldaria.Data;
using Peldaria.Interfaces;
using Peldaria.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Peldaria
{
    public partial class App : Application
    {
        /// <summary>
        /// Like every database field below, this stays null until its property getter first runs;
        /// the check is not locked.
        /// </summary>
        private static TokenDatabase _dbToken;
        public static TokenDatabase TokenDatabase
        {
            get
            {
                if (_dbToken == null)
                {
                    // The file sits in the app's local data folder, for example
                    // LocalApplicationData/Token.db3, and is opened at that path whether or not it
                    // already exists.
                    _dbToken = new TokenDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Token.db3"));
                }
                return _dbToken;
            }
        }

        private static UserDatabase _dbUser;
        public static UserDatabase UserDatabase
        {
            get
            {
                if (_dbUser == null)
                {
                    // The file name does not match the property: user records are kept in
                    // DisplayAuth.db3.
                    _dbUser = new UserDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DisplayAuth.db3"));
                }
                return _dbUser;
            }
        }

        private static NotificationDatabase _dbNotification;
        public static NotificationDatabase NotificationDatabase
        {
            get
            {
                if (_dbNotification == null)
                {
                    _dbNotification = new NotificationDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Notifications.db3"));
                }
                return _dbNotification;
            }
        }

        private static VehicleDatabase _dbVehicle;
        public static VehicleDatabase VehicleDatabase
        {
            get
            {
                if (_dbVehicle == null)
                {
                    _dbVehicle = new VehicleDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Vehicles.db3"));
                }
                return _dbVehicle;
            }
        }

        private static ImageTempDatabase _dbImageTemp;
        public static ImageTempDatabase ImageTempDatabase
        {
            get
            {
                if (_dbImageTemp == null)
                {
                    _dbImageTemp = new ImageTempDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ImageTemp.db3"));
                }
                return _dbImageTemp;
            }
        }

        private static ContactInformationsDatabase _dbContactInformations;
        public static ContactInformationsDatabase ContactInfoDatabase
        {
            get
            {
                if (_dbContactInformations == null)
                {
                    _dbContactInformations = new ContactInformationsDatabase(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ContactInfo.db3"));
                }

                return _dbContactInformations;
            }
        }

        /// <summary>
        /// These service fields are null until the Initialize methods fill them, and the getters
        /// return whatever the field currently holds.
        /// </summary>
        private static IConnectionStatus _connectionStatus;
        public static IConnectionStatus ConnectionStatus => _connectionStatus;

        private static IAuthUser _authUser;
        public static IAuthUser AuthUser => _authUser;

        private static IAuthToken _authToken;
        public static IAuthToken AuthToken => _authToken;

        private static IVehicle _vehicle;
        public static IVehicle Vehicle => _vehicle;

        private static IDocumentHelper _documentHelper;
        public static IDocumentHelper AttachmentHelper => _documentHelper;

        private static IContactInfo _contactInfo;
        public static IContactInfo ContactInfo => _contactInfo;

        private static IWfOsFactory _osFactory;
        public static IWfOsFactory OsFactory => _osFactory;

        /// <summary>
        /// Each service is requested only while its field is null, so calling this again after it
        /// succeeds requests nothing.
        /// </summary>
        public static async Task InitializeFactoryServicesAsync()
        {
            if (_connectionStatus == null)
            {
                _connectionStatus = await FactoryServices.GetServiceConnectionStatusAsync();
            }

            if (_authToken == null)
            {
                _authToken = await FactoryServices.GetServiceAuthTokenAsync();
            }
        }

        public static async Task InitializeConnectedAuthFactoryServicesAsync()
        {
            // If the server is offline, _authUser stays null and a later call tries again; the
            // online check runs first, even when _authUser is already set.
            if (await _connectionStatus.IsServerOnlineAsync() && _authUser == null)
            {
                _authUser = await FactoryServices.GetServiceAuthUserAsync();
            }
        }

        public static async Task InitializeConnectedFactoryServicesAsync()
        {
            // The online check happens once per call, so all three services are fetched under one
            // result; any service already set is kept even if the server is now offline.
            if (await _connectionStatus.IsServerOnlineAsync())
            {
                if (_vehicle == null)
                {
                    _vehicle = await FactoryServices.GetServiceVehicle();
                }

                if (_documentHelper == null)
                {
                    _documentHelper = await FactoryServices.GetServiceAttachment();
                }

                if (_contactInfo == null)
                {
                    _contactInfo = await FactoryServices.GetServiceContactInfo();
                }
            }
        }

        /// <summary>
        /// Path to the crash log on local device for <see cref="CrashLog(string)"/>.
        /// </summary>
        /// <returns>Crash Log Path</returns>
        public static string CrashFilePath()
        {
            // The crash log goes to the documents folder, not to the local data folder that holds
            // the databases.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PeldariaCrash.log");
        }

        /// <summary>
        /// Dump exception information into a text log
        /// and into the debugging console.
        /// </summary>
        /// <param name="exstr">Exception information</param>
        void CrashLog(string exstr)
        {
            try
            {
                // WriteAllText replaces any existing file, so only the most recent crash is kept,
                // stamped with local time and build number.
                File.WriteAllText(CrashFilePath(), $"{DateTime.Now} Build {VersionTracking.CurrentBuild}\n{exstr}");
            }
            catch { }

            // OsFactory is null when DependencyService found no implementation; in that case the
            // null-conditional call skips platform logging.
            OsFactory?.WfOsLogError(exstr);
        }

        void UnhandledExceptionHandler(object sender, System.UnhandledExceptionEventArgs args)
        {
            CrashLog($"UnhandledException: {args.ExceptionObject}");
        }

        void UnobservedExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            CrashLog($"UnobservedTaskException: {args.Exception}");
        }

        public App()
        {
            // This is resolved before the handlers are attached, so a crash during
            // InitializeComponent can still reach the platform log.
            _osFactory = DependencyService.Get<IWfOsFactory>();

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            // This fires only when a faulted task whose exception was never observed is finalized,
            // so it may be logged long after the fault.
            TaskScheduler.UnobservedTaskException += UnobservedExceptionHandler;

            InitializeComponent();

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
