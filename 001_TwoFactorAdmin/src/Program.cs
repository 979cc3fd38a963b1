/*
 * Starts the admin tool as a Windows Forms window when it has no arguments, or as a one-shot
 * command runner when it has some. Command mode dispatches on the first argument to license setup,
 * activation, registration, volume licensing, proxy settings or per-user 2FA resets. The licensing
 * calls pass the product key "TwoFA", and setup and registration also pass the admin executable
 * path under the user desktop files folder. Errors in setup and activation are logged and
 * swallowed.
 */
using OneLicense;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    static class Program
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger("Program");

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs first so that any relative path used later resolves against the executable's
            // folder, not the folder the tool was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // ConfigureAndWatch reloads the logging settings whenever the application's .config
            // file changes.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));

            // Any argument at all selects command mode, so no window is shown even for an unknown
            // command.
            if (args.Length > 0)
            {
                ExecuteCommand(args);
                // The exit code is 0 after every command, so it does not report whether the
                // command succeeded.
                Environment.Exit(0);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }

        private static void ExecuteCommand(String[] args)
        {
            log.Debug("Received command: " + string.Join(" ", args));
            // Only the first argument selects the command, and matching is exact and
            // case-sensitive, so "/Install" falls to the default branch and is only logged.
            switch (args[0])
            {
                case "/install":
                    SetupLicense();
                    break;
                case "/activate":
                    // /activate without a file path does nothing.
                    if (args.Length > 1)
                        ActivateLicense(args[1]);
                    break;
                case "/license":
                    string cmdPath = Path.Combine(Product.UserDesktopFilesPath, "TwoFactor.Admin.exe");
                    // A registration failure is only logged; the license command still runs and
                    // receives the full argument list, including "/license" itself.
                    if (!UnifiedLicense.Register("TwoFA", cmdPath))
                    {
                        log.Error("Failed to register software: TwoFA with command path: " + cmdPath);
                    }
                    LicenseCommand.Execute("TwoFA", args);
                    break;
                case "/vl":
                    // Silent mode is found by searching the joined argument text, so "/silent" may
                    // appear in any position.
                    bool isSilent = string.Join(" ", args).Contains("/silent");
                    // The user-level variable is cleared first, so a credit count from an earlier
                    // run does not survive a failed call or a call that does not report credits.
                    Environment.SetEnvironmentVariable("VOLUME_LICENSE_CREDITS", null, EnvironmentVariableTarget.User);
                    if (VLCommand.Execute("TwoFA", Product.Version, args, out string message, out int credits))
                    {
                        if (args != null && args.Length >= 5 && "/credits-license".Equals(args[1]) || "/credits-support".Equals(args[1]))
                        {
                            if (!isSilent)
                            {
                                MessageBox.Show(string.Format("{0} {1} credits remaining for product {2} and Volume License key {3}",
                                    credits, "/credits-support".Equals(args[1]) ? "Update & Support Services" : "License", Product.Name, args[2]), "Volume Licensing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            // Stored at user scope so that a later process for the same user can
                            // read the remaining credits.
                            Environment.SetEnvironmentVariable("VOLUME_LICENSE_CREDITS", credits.ToString(), EnvironmentVariableTarget.User);
                        }
                        else
                        {
                            // Other successful volume-license operations refresh the TwoFA license
                            // state.
                            UnifiedLicense.Refresh("TwoFA", true);
                        }
                    }
                    else if(!isSilent)
                    {
                        // The translated retry text has %PRODUCT% replaced with the brand name
                        // before it is shown below the failure message.
                        MessageBox.Show(message + "\r\n\r\n" + Lang.Translate("V15", "PleaseRetryOrContactSupport").Replace("%PRODUCT%", Product.BrandName), "Volume Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                case "/proxy":
                    ProxyCommand.Execute(args);
                    break;
                case "/resetuser":
                    if (args.Length >= 2)
                    {
                        // ToDictionary throws on a duplicate domain name, so every user member
                        // must have a distinct DomainName; a name is then looked up ignoring case,
                        // as Windows compares account names.
                        Dictionary<string, TwoFactorMember> members = TwoFactorMember.GetAll().Where(member => { return member.IsUser; }).ToDictionary(member => { return member.DomainName; });

                        for (int i = 1; i < args.Length; i++)
                        {
                            // A name that matches no user member is skipped without a log entry.
                            TwoFactorMember member = members.Values.FirstOrDefault(m => m.DomainName.Equals(args[i], StringComparison.InvariantCultureIgnoreCase));
                            if (member != null)
                            {
                                log.Info("Resetting 2FA for user [" + args[i] + "]");
                                member.ResetSecret();
                                member.SetChannel("LetTheUserChoose", "", "");
                            }
                        }
                    }
                    break;
                default:
                    log.Debug("Unknown command: " + args[0]);
                    break;
            }
        }

        private static void SetupLicense()
        {
            try
            {
                // Finding the "APSC" service marks an upgrade, and the version stored in the
                // registry then decides whether license setup still runs.
                foreach (ServiceController sc in ServiceController.GetServices(Environment.MachineName))
                {
                    if (sc.ServiceName.Equals("APSC"))
                    {
                        log.Debug("Product has already been installed");
                        string versionStr = (string)Helpers.Utils.RegRead(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\JWTS", "Version", "");
                        if (string.IsNullOrEmpty(versionStr))
                        {
                            log.Debug("Unable to find product version");
                            return;
                        }

                        // new Version throws on a malformed string; the catch below logs it, and
                        // setup is skipped.
                        Version ver = new Version(versionStr);
                        log.Debug("Updating from version: " + versionStr);
                        // For example, a stored version of "11.2" goes on to setup, while "12.0"
                        // returns here.
                        if (ver.Major > 11)
                        {
                            log.Debug("Product license has already been migrated");
                            return;
                        }
                        // Leaves the service scan and falls through to license setup.
                        break;
                    }
                }

                log.Info("Initializing license...");
                // A false result from Setup is not logged.
                if (UnifiedLicense.Setup("TwoFA", Path.Combine(Product.UserDesktopFilesPath, "TwoFactor.Admin.exe")))
                {
                    log.Debug("License initialized");
                }
            }
            catch (Exception e)
            {
                log.Error("An error occured while installing software");
                log.Error(e);
            }
        }

        /// <summary>
        /// Activates the license from the given file; the ActivationResult is only logged and is
        /// never shown or returned.
        /// </summary>
        private static void ActivateLicense(string licenseFilePath)
        {
            try
            {
                ActivationResult result = UnifiedLicense.Activate("TwoFA", licenseFilePath);
                log.Debug("Activation result: " + result);
            }
            catch (Exception e)
            {
                log.Error("An error occured while activating license");
                log.Error(e);
            }
        }
    }
}
