using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The screens share one install folder and one display: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwoFactor.Admin.Tests
{
    /// <summary>
    /// Base of the tests: lays out a fresh install with the installer stand-in and points the
    /// registry at it before any class with a static path is touched.
    /// </summary>
    public abstract class AdminTest
    {
        internal static readonly string InstallPath;

        static AdminTest()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "install", "install.sh")))
            {
                root = Path.GetDirectoryName(root);
            }
            InstallPath = Path.Combine(Path.GetTempPath(), "TwoFactor.Admin.Tests-" + Guid.NewGuid().ToString("N"), "MelvoVo");
            Run("bash", Path.Combine(root, "stubs", "install", "install.sh"), InstallPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(InstallPath, "registry"));
        }

        internal static string SettingsFolder => Path.Combine(InstallPath, "Clients", "webserver", "twofa");

        /// <summary>
        /// Starts a test from no 2FA settings, secrets nor controller.
        /// </summary>
        internal static void ClearSettings()
        {
            foreach (string file in new[] { Path.Combine(SettingsFolder, "twofactorauth.ini"), Path.Combine(SettingsFolder, "secrets.ini"), Path.Combine(InstallPath, "controllers.ini") })
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Runs a program to its end and returns its exit code.
        /// </summary>
        internal static int Run(string program, params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            using (Process process = Process.Start(startInfo))
            {
                Assert.True(process.WaitForExit(60000), program + " did not end");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Creates the window of a control as showing it would; a list view selects only then.
        /// </summary>
        internal static T Created<T>(T control) where T : Control
        {
            control.CreateControl();
            return control;
        }

        internal static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Calls a private event handler of a control as its control would.
        /// </summary>
        internal static void Click(object target, string handler)
        {
            MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                method.Invoke(target, new object[] { null, null });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Runs an action that may open modal dialogs: each dialog is handed to answer, and the message
        /// boxes it leaves are closed. Returns the texts of the message boxes shown.
        /// </summary>
        internal static List<string> WithDialogs(Action action, Action<Form> answer = null)
        {
            List<string> messages = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null)
                        {
                            messages.Add((string)text.GetValue(form));
                            form.Close();
                        }
                        else if (answered.Add(form))
                        {
                            answer(form);
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }
    }
}
