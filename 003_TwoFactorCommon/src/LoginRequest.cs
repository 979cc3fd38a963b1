/*
 * Declares string constants, one section name and three key names, so every lookup by these names
 * uses a single spelling instead of repeated literals.
 */
using System.DirectoryServices.AccountManagement;
using Newtonsoft.Json;
using System.Web;
using MimeKit;
using System.Security;
using System.Security.Cryptography;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using System.Security.Principal;
using System.Runtime;
using IniParser;
using IniParser.Model;
using Twilio.TwiML.Voice;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace TwoFactor.Common
{
    internal class LoginRequestSection
    {
        internal const string Status = "Status";
    }

    /// <summary>
    /// The constant values are the literal key text, so changing one changes which stored entry a
    /// lookup finds.
    /// </summary>
    internal class LoginRequestKey 
    {
        internal const string LastLoginRequest = "LastLoginRequest";
        internal const string AuthenticationCode = "AuthenticationCode";
        internal const string Signature = "Signature";
    }
}
