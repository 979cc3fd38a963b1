/*
 * Sets up a throwaway CertificateManager install for tests and runs programs against it. The
 * constructor runs install.sh through bash to lay out the folder, copies the top-level files of
 * the program's net48 build folder into Files, and creates the cert folder. An Install must
 * therefore be constructed before Run or HostCalls read anything from it. Run starts the copied
 * exe under mono with the caller's environment, Mono's path mapping, a registry inside the
 * install, and a PATH led by the install's Windows/System32. Both Run and the static Tool end in
 * the private Tool overload, which returns the exit code and the combined output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace CertificateManager.Tests
{
    /// <summary>
    /// An install folder laid out by stubs/install/install.sh, with the built CertificateManager in
    /// UserDesktop\files as the product ships it, and runs of the program on it.
    /// </summary>
    internal class Install
    {
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        internal readonly string Folder;

        internal Install(string folder, string webRoot)
        {
            Folder = folder;
            // Runs the install script with the install folder and web root as its two arguments,
            // each wrapped in double quotes by Tool.
            Tool("bash", Root + "/stubs/install/install.sh", folder, webRoot);
            // The tests' own bin/<configuration>/net48 names the program's build folder.
            string build = Path.Combine(Root, "002_CertificateManager", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");
            foreach (string file in Directory.GetFiles(build))
            {
                // File.Copy without overwrite throws if Files already holds a file of that name,
                // so the folder is expected to be new. Files in subfolders of the build are not
                // copied.
                File.Copy(file, Path.Combine(Files, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(CertFolder);
        }

        internal string Files => Path.Combine(Folder, "UserDesktop", "files");

        internal string CertFolder => Path.Combine(Files, "cert");

        internal string Webserver => Path.Combine(Folder, "Clients", "webserver");

        /// <summary>Writes [settings] as the product does: UTF-16.</summary>
        internal static void WriteSettings(string path, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "[settings]\r\n" + string.Join("\r\n", lines) + "\r\n", Encoding.Unicode);
        }

        /// <summary>
        /// Runs CertificateManager.exe with the option; environment holds the ACME server's settings.
        /// Gives the exit code and what the program logged.
        /// </summary>
        internal (int ExitCode, string Output) Run(string option, IDictionary<string, string> environment)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Files, "CertificateManager.exe") + "\" " + option);
            foreach (var variable in environment)
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            // MONO_IOMAP=all lets Mono map the program's Windows-style paths and letter case onto
            // the Unix file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            // The install's Windows/System32 goes first, so programs the exe starts by name are
            // found there before the system ones. ':' is the Unix PATH separator.
            start.EnvironmentVariables["PATH"] = Path.Combine(Folder, "Windows", "System32") + ":" + Environment.GetEnvironmentVariable("PATH");
            return Tool(start);
        }

        /// <summary>The lines the certutil.exe and wmic.exe stand-ins recorded.</summary>
        internal string[] HostCalls()
        {
            string log = Path.Combine(Folder, "Windows", "System32", "calls.log");
            // No log means nothing was recorded, which gives an empty array rather than an
            // exception.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        internal static string Tool(string file, params string[] arguments)
        {
            // Only the output text is kept; the exit code is dropped.
            return Tool(new ProcessStartInfo(file, string.Join(" ", arguments.Select(a => "\"" + a + "\"")))).Output;
        }

        private static (int ExitCode, string Output) Tool(ProcessStartInfo start)
        {
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither pipe can fill and stall the child while the other is being read.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The output is standard output followed by standard error, not interleaved.
                return (process.ExitCode, output + error.Result);
            }
        }

        private static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "Security.sln")))
            {
                // TrimEnd('/') lets GetDirectoryName step up from a folder ending in a slash;
                // otherwise it would return that same folder.
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
