/*
 * Defines the fixed lowercase words that travel over a pipe: status replies that mark each step of
 * a credential prompt and of starting or loading a session, plus generic ok and ko, and the two
 * commands a client may send. Each set is also collected in a list, so that an incoming word can
 * be checked before it is acted on.
 */
using System.Collections.Generic;

namespace SessionPrelaunch.Common
{
    internal static class PipeStatus
    {
        internal const string WaitingForDomain = "waitingfordomain";
        internal const string WaitingForUsername = "waitingforusername";
        internal const string WaitingForPassword = "waitingforpassword";
        internal const string CredentialSaved = "credentialsaved";

        internal const string SessionStarted = "sessionstarted";
        internal const string SessionAlreadyStarted = "sessionalreadystarted";
        internal const string SessionLoaded = "sessionloaded";

        internal const string OK = "ok";
        internal const string KO = "ko";

        internal static readonly List<string> Status = new List<string>()
        {
            WaitingForDomain,
            WaitingForUsername,
            WaitingForPassword,
            CredentialSaved,
            SessionStarted,
            SessionAlreadyStarted,
            SessionLoaded,
            OK,
            KO
        };

        /// <summary>
        /// List.Contains uses ordinal, case-sensitive equality, so "OK" or "SessionStarted" fail
        /// the check and only the exact lowercase words pass.
        /// </summary>
        internal static bool IsValidStatus(string status)
        {
            return Status.Contains(status);
        }
    }

    internal static class PipeCommand
    {
        internal const string TryPrelaunch = "tryprelaunch";
        internal const string CreateCredential = "createcredential";

        internal static readonly List<string> Commands = new List<string>()
        {
            TryPrelaunch,
            CreateCredential,
        };

        /// <summary>
        /// Same exact, case-sensitive match as IsValidStatus.
        /// </summary>
        internal static bool IsValidCommand(string command)
        {
            return Commands.Contains(command);
        }

    }
}
