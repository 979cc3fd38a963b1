/*
 * Decides whether a Windows user belongs to at least one group in a list. HasOneGroup first asks a
 * native helper DLL for all of the user's groups and matches them by name. Only when that finds
 * nothing, and the user is outside the machine and its trusted domain or an app setting forces it,
 * does it fall back to a System.DirectoryServices.AccountManagement walk, first of local groups
 * and then of domain groups and their members. The static constructor works out the machine's
 * domain name, join state and trust once, and the later checks read them. Both lookups keep their
 * results in static dictionaries for the life of the process.
 */
using System;
using System.DirectoryServices;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using OneLicense;
using System.Text;
using System.Collections.Generic;
using log4net;

using PrincipalContext = System.DirectoryServices.AccountManagement.PrincipalContext;

namespace TwoFactor.Common
{
    public class Groups
    {
        private static readonly ILog log = LogManager.GetLogger("Groups");

        /// <summary>
        /// Follows the Win32 join states that NetGetJoinInformation reports, in the same order
        /// starting at zero; only NetSetupDomainName changes behaviour here.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }
        /// <summary>
        /// The static constructor overwrites these defaults. On a machine that is not in a domain,
        /// DomainName becomes null and IsWorkstationTrustedByDomain keeps its default of true.
        /// </summary>
        private static readonly bool IsDomainJoined = false;
        private static readonly bool IsWorkstationTrustedByDomain = true;
        private static readonly string DomainName = "";

        /// <summary>
        /// Per-user cache of every group name the native lookup returned. It is keyed by the user
        /// name exactly as passed, using the default case-sensitive comparer, and this class never
        /// removes entries, so group changes are not picked up within the process.
        /// </summary>
        private static readonly Dictionary<string, List<string>> FastAssignedGroups = new Dictionary<string, List<string>>();
        /// <summary>
        /// Cache of matched groups from the directory-services lookup, keyed by the user together
        /// with the searched list. Empty results are stored too, so a user with no match is not
        /// looked up again for the same list.
        /// </summary>
        private static readonly Dictionary<string, List<string>> FallbackAssignedGroups = new Dictionary<string, List<string>>();

        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool IsWow64Process([In] IntPtr hProcess, [Out][MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        /// <summary>
        /// Two builds of the same native export; GetGroupsOf picks one by process bitness. The
        /// export fills the buffer with group names, which GetAllUnmanaged splits on '\n', and
        /// returns whether it succeeded.
        /// </summary>
        [DllImport("groups.dll", EntryPoint = "GetGroupsOf", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool GetGroupsOf_x86(StringBuilder groups, string fullyQualifiedName);
        [DllImport("groups_x64.dll", EntryPoint = "GetGroupsOf", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool GetGroupsOf_x64(StringBuilder groups, string fullyQualifiedName);

        /// <summary>
        /// NetGetJoinInformation allocates the returned domain string, and it must be released with
        /// NetApiBufferFree; TryGetComputerDomain does this in its finally block.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetJoinInformation(
                string server,
                out IntPtr domain,
                out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Static class constructor
        /// </summary>
        static Groups()
        {
            // Runs once, before Groups is first used. The trust probe runs only on a domain-joined
            // machine, so a workgroup machine keeps the default of trusted.
            IsDomainJoined = TryGetComputerDomain(out DomainName);
            if (IsDomainJoined) IsWorkstationTrustedByDomain = GetIsWorkstationTrustedByDomain();
        }

        /// <summary>
        /// Checks if the specified user is member of any of the specified groups
        /// </summary>
        /// <param name="userName">The user name in the format DOMAIN\username</param>
        /// <param name="searchedGroups">The groups name in the format DOMAIN\GroupName</param>
        /// <returns>True if the user is memeber of at least one group, false otherwise</returns>
        public static bool HasOneGroup(string userName, List<string> searchedGroups)
        {
            // A null or empty user or group list gives false without calling either lookup or
            // filling a cache.
            if (string.IsNullOrEmpty(userName) || searchedGroups == null || searchedGroups.Count == 0) return false;

            bool isMember = false;

            try
            {
                // The directory-services pass runs only after the native lookup found no match,
                // and only for an external user or when ForceFallbackGetGroups is true. A local or
                // trusted-domain user who is missing from the native result is therefore reported
                // as not a member.
                if (IsMemberOfUnmanaged(userName, searchedGroups)) isMember = true;
                else if (IsExternalUser(userName) || GetIsForceFallback())
                {
                    if (IsMemberOfDirectoryServices(userName, searchedGroups)) isMember = true;
                }
                if(!isMember)
                {
                    log.Info("User " + userName + " does not belong to any groups: " + string.Join(";", searchedGroups.ToArray()));
                }
            }
            catch (Exception ex)
            {
                // Any exception from either lookup is logged and leaves isMember false, so callers
                // get the same result for an error as for a non-member.
                log.Error("An error occured while checking group membership for user: " + userName);
                log.Error(ex);
            }

            return isMember;
        }

        /// <summary>
        /// Retrieves the current machine domain name
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool TryGetComputerDomain(out string domain)
        {
            domain = null;
            IntPtr pDomain = IntPtr.Zero;
            try
            {
                NetJoinStatus status;
                // A return value of zero means success. The name is read only when the status is
                // NetSetupDomainName, so a workgroup name is ignored and the method returns false.
                int dwRes = NetGetJoinInformation(null, out pDomain, out status);
                if (dwRes == 0 && status == NetJoinStatus.NetSetupDomainName)
                {
                    domain = Marshal.PtrToStringAuto(pDomain);
                }
                log.Debug("Machine name: " + System.Environment.MachineName);
                if (!string.IsNullOrEmpty(domain)) log.Debug("Machine belongs to domain: " + domain);
            }
            finally
            {
                // The native buffer is freed even when marshalling or logging throws.
                if (pDomain != IntPtr.Zero)
                    NetApiBufferFree(pDomain);
            }
            return !string.IsNullOrEmpty(domain);
        }

        /// <summary>
        /// Call C code to retrieve userName groups
        /// </summary>
        /// <param name="userName">The user name in the format DOMAIN\USERNAME</param>
        /// <param name="searchedGroups">One or more groups in the format DOMAIN\GROUPNAME</param>
        /// <returns></returns>
        private static bool IsMemberOfUnmanaged(string userName, List<string> searchedGroups)
        {
            log.Debug("Checking group membership using unmanaged API...");

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Fetch groups assigned to user, first attempt
            if (!FastAssignedGroups.ContainsKey(userName))
            {
                // Only the first call for a user reaches the native DLL. A failed lookup stores an
                // empty list, so later calls for that user also see no groups.
                FastAssignedGroups[userName] = GetAllUnmanaged(userName);
                foreach (var group in FastAssignedGroups[userName])
                {
                    log.Debug("Group Name: " + group);
                }
            }

            // Try to find match
            for (int i = 0; i < searchedGroups.Count; i++)
            {
                // Entries that start with BUILTIN\ in any case are rewritten in place through
                // ReplaceFirst with the machine name. The caller's list stays changed after the
                // call returns, and HasOneGroup passes the rewritten entries on to the
                // directory-services pass.
                if (searchedGroups[i].StartsWith(@"BUILTIN\", StringComparison.CurrentCultureIgnoreCase))
                {
                   searchedGroups[i] = searchedGroups[i].ReplaceFirst("BUILTIN", Environment.MachineName);
                }
            }

            bool isMemberOfUnmanaged = false;
            foreach (var assignedGroup in FastAssignedGroups[userName])
            {
                // The first assigned group found in the searched list ends the loop, comparing in
                // the current culture and ignoring case; for example, assigned "CORP\Admins"
                // matches searched "corp\ADMINS".
                if (searchedGroups.FindIndex(g => g.Equals(assignedGroup, StringComparison.CurrentCultureIgnoreCase)) != -1)
                {
                    log.Info("User belongs to groups: " + assignedGroup);
                    isMemberOfUnmanaged = true;
                    break;
                }
            }

            sw.Stop();
            // The time logged covers cache hits as well as real lookups, so a near-zero time means
            // the cached list was used.
            log.Debug(FastAssignedGroups[userName].Count.ToString() + " groups assigned found in " + sw.Elapsed.TotalSeconds.ToString() + " seconds.");

            return isMemberOfUnmanaged;
        }

        /// <summary>
        /// Call using Directory Services to retrieve userName groups
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="searchedGroups"></param>
        /// <returns></returns>
        private static bool IsMemberOfDirectoryServices(string userName, List<string> searchedGroups)
        {
            log.Debug("Retrieving groups using directory services...");
            // An empty list returns false before a cache key is built or any directory query runs.
            if (searchedGroups == null || searchedGroups.Count == 0) return false;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Fetch groups assigned to user, first attempt; only the searched groups are looked up,
            // so the answer is kept for this user and these groups together
            string cacheKey = userName + "\n" + string.Join("\n", searchedGroups);
            // Example key: user "CORP\bob" with groups "PC1\Users" and "CORP\VPN" gives
            // "CORP\bob\nPC1\Users\nCORP\VPN". The same groups in another order make a separate
            // cache entry.
            if (!FallbackAssignedGroups.ContainsKey(cacheKey))
            {
                FallbackAssignedGroups[cacheKey] = GetAllDirectoryServices(userName, searchedGroups);
                foreach (var group in FallbackAssignedGroups[cacheKey])
                {
                    log.Info("User belongs to group: " + group);
                }
            }

            sw.Stop();
            log.Debug(FallbackAssignedGroups[cacheKey].Count.ToString() + " groups assigned found " + sw.Elapsed.TotalSeconds.ToString() + " seconds.");

            // GetAllDirectoryServices is called with limitOne left at true, so the cached list
            // holds at most one group, and this only says whether any searched group contains the
            // user.
            return FallbackAssignedGroups[cacheKey].Count > 0;
        }

        /// <summary>
        /// Uses API to call to groups.dll to retrieve all groups of users
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private static List<string> GetAllUnmanaged(string userName)
        {
            // An empty user name gives an empty list without calling the DLL.
            if (string.IsNullOrEmpty(userName)) return new List<string>();

            List<string> groupsList = new List<string>();

            string stringOfGroups = GetGroupsOf(userName);
            if (!string.IsNullOrWhiteSpace(stringOfGroups))
            {
                // Blank and whitespace-only pieces are dropped, so output "A\nB\n\n" gives the two
                // entries A and B.
                foreach (string group in stringOfGroups.Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(group))
                        groupsList.Add(group);
                }
            }
            return groupsList;
        }

        /// <summary>
        /// Uses C# Directory Services API to retrieve the list of groups of users
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="searchedGroups"></param>
        /// <returns></returns>
        private static List<string> GetAllDirectoryServices(string userName, List<string> searchedGroups, bool limitOne = true)
        {
            // Scans local machine groups first. On a domain-joined machine, and for a user whose
            // name starts with the machine's domain, it then scans domain groups. Members are read
            // only for groups whose built name is in searchedGroups, and a group is added when a
            // member's built name equals the user. With limitOne true the method returns on the
            // first hit; with false it stops reading that group's members and moves on to the next
            // group.
            if (string.IsNullOrEmpty(userName)) return new List<string>();
            List<string> groupsList = new List<string>();
            PrincipalContext domainPrincipalContext = null;
            try
            {
                // Every local-pass context, searcher and result set is disposed by these using
                // blocks before the domain pass begins.
                using (PrincipalContext machinePrincipalContext = GetMachinePrincipalContext())
                {
                    using (System.DirectoryServices.AccountManagement.GroupPrincipal queryGroupPrincipal = new System.DirectoryServices.AccountManagement.GroupPrincipal(machinePrincipalContext))
                    {
                        using (System.DirectoryServices.AccountManagement.PrincipalSearcher searcher = new System.DirectoryServices.AccountManagement.PrincipalSearcher(queryGroupPrincipal))
                        {
                            using (var groupsPrincipal = searcher.FindAll())
                            {
                                foreach (var principal in groupsPrincipal)
                                {
                                    System.DirectoryServices.AccountManagement.GroupPrincipal groupPrincipal = principal as System.DirectoryServices.AccountManagement.GroupPrincipal;
                                    if (groupPrincipal != null)
                                    {
                                        try
                                        {
                                            // Local group names are the context name, a backslash,
                                            // then the SamAccountName, or the Name when that is
                                            // empty; for example, context "PC1" and account
                                            // "Users" give "PC1\Users".
                                            string groupName = groupPrincipal.Context.Name + "\\" + (string.IsNullOrEmpty(groupPrincipal.SamAccountName) ? groupPrincipal.Name : groupPrincipal.SamAccountName);
                                            // A name starting with BUILTIN is rebuilt from the
                                            // machine name and the group's Name rather than its
                                            // SamAccountName, which lines up with the rewrite
                                            // IsMemberOfUnmanaged applies to the searched list.
                                            if(groupName.StartsWith("BUILTIN"))
                                            {
                                              	// Force builtin types to real machine name
                                              	groupName = Environment.MachineName + "\\" + groupPrincipal.Name;
                                            }

                                            log.Debug("Processing local group: " + groupName + " (" + groupPrincipal.Sid?.ToString() + ") ");
                                            log.Debug("Group name: " + groupPrincipal.Name);
                                            log.Debug("Group SAM Account Name: " + groupPrincipal.SamAccountName);
                                            // Groups not in searchedGroups (ordinal comparison,
                                            // ignoring case) are skipped before any member lookup,
                                            // so members are read only for searched groups.
                                            if (searchedGroups.FindIndex(g => g.Equals(groupName, StringComparison.OrdinalIgnoreCase)) == -1) continue;

                                            // GetMembers(false) returns only direct members; users
                                            // who belong through a nested group are not expanded
                                            // here.
                                            using (var members = groupPrincipal.GetMembers(false))
                                            {
                                                log.Debug("Group has: " + members.Count().ToString() + " members");

                                                foreach (var member in members)
                                                {
                                                    // Members without a SamAccountName are skipped
                                                    // entirely.
                                                    if (!string.IsNullOrEmpty(member.SamAccountName))
                                                    {
                                                        string memberSamAccountName = (string.IsNullOrEmpty(member.SamAccountName) ? member.Name : member.SamAccountName);
                                                        string userSamAccountName = userName;

                                                        // The name to compare depends on the member type.
                                                        // User principals get their domain context name or
                                                        // the machine name as a prefix. Group principals
                                                        // keep the bare account name, and for an external
                                                        // user the user name loses its prefix to match. Any
                                                        // other principal keeps its bare name and is
                                                        // compared with the full user name.
                                                        System.DirectoryServices.AccountManagement.UserPrincipal userPrincipal = member as System.DirectoryServices.AccountManagement.UserPrincipal;
                                                        if (userPrincipal != null)
                                                        {
                                                            // For example, domain user "bob" in context "CORP"
                                                            // becomes "CORP\bob", and local user "bob" on
                                                            // machine PC1 becomes "PC1\bob".
                                                            if (userPrincipal.ContextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
                                                            {
                                                                memberSamAccountName = userPrincipal.Context.Name + "\\" + memberSamAccountName;
                                                                log.Debug("Processing domain user: " + memberSamAccountName + " (" + userPrincipal.Sid?.ToString() + ") ");

                                                            }
                                                            else
                                                            {
                                                                memberSamAccountName = Environment.MachineName + "\\" + memberSamAccountName;
                                                                log.Debug("Processing local user: " + memberSamAccountName + " (" + userPrincipal.Sid?.ToString() + ") ");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            System.DirectoryServices.AccountManagement.GroupPrincipal nestedGroupPrincipal = member as System.DirectoryServices.AccountManagement.GroupPrincipal;
                                                            // For example, external user "EXT\bob" is compared
                                                            // as "bob" with the nested group's SamAccountName.
                                                            if (nestedGroupPrincipal != null && IsExternalUser(userName))
                                                            {
                                                                userSamAccountName = GetNameWithoutPrefix(userName);
                                                                log.Debug("Processing external user: " + nestedGroupPrincipal.SamAccountName + " (" + nestedGroupPrincipal.Sid?.ToString() + ") ");
                                                            }
                                                        }

                                                        // The comparison uses the invariant culture and
                                                        // ignores case, so "PC1\Bob" matches "pc1\bob".
                                                        if (memberSamAccountName.Equals(userSamAccountName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            log.Debug("User is a member of: " + groupName + " (" + groupPrincipal.Sid?.ToString() + ")");
                                                            groupsList.Add(groupName);
                                                            if (!limitOne) break; else return groupsList;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("Failed to retrieve available members for local group principal");
                                            log.Error(ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Perform domain search if the machine is part of the user domain
                if (TryGetDomainPrincipalContext(out domainPrincipalContext) && userName.StartsWith(DomainName + "\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The condition above creates the domain context before the user prefix is
                    // tested, so the context can exist even when this block is skipped; the
                    // finally below disposes it either way.
                    try
                    {
                        using (System.DirectoryServices.AccountManagement.GroupPrincipal queryGroupPrincipal = new System.DirectoryServices.AccountManagement.GroupPrincipal(domainPrincipalContext))
                        {
                            using (System.DirectoryServices.AccountManagement.PrincipalSearcher searcher = new System.DirectoryServices.AccountManagement.PrincipalSearcher(queryGroupPrincipal))
                            {
                                using (var groupPrincipals = searcher.FindAll())
                                {
                                    foreach (var principal in groupPrincipals)
                                    {
                                        System.DirectoryServices.AccountManagement.GroupPrincipal groupPrincipal = principal as System.DirectoryServices.AccountManagement.GroupPrincipal;
                                        if (groupPrincipal != null)
                                        {
                                            try
                                            {
                                                // Domain group names use Name, not SamAccountName,
                                                // so a searched entry must be the domain context
                                                // name plus the group's Name.
                                                string groupName = groupPrincipal.Context.Name + "\\" + groupPrincipal.Name;
                                                log.Debug("Processing domain group: " + groupName + " (" + groupPrincipal.Sid?.ToString() + ") ");
                                                log.Debug("Group name: " + groupPrincipal.Name);
                                                log.Debug("Group SAM Account Name: " + groupPrincipal.SamAccountName);
                                                if (searchedGroups.FindIndex(g => g.Equals(groupName, StringComparison.OrdinalIgnoreCase)) == -1) continue;

                                                // The using declaration disposes the member
                                                // collection when this try block ends.
                                                using var members = groupPrincipal.GetMembers(false);
                                                log.Debug("Group has: " + members.Count().ToString() + " members");

                                                foreach (var member in members)
                                                {
                                                    if (!string.IsNullOrEmpty(member.SamAccountName))
                                                    {
                                                        // Only user principals are compared in the domain
                                                        // pass; nested groups and other principal types are
                                                        // ignored.
                                                        System.DirectoryServices.AccountManagement.UserPrincipal userPrincipal = member as System.DirectoryServices.AccountManagement.UserPrincipal;
                                                        if (userPrincipal != null)
                                                        {
                                                            string memberSamAccountName = userPrincipal.Context.Name + "\\" + userPrincipal.SamAccountName;
                                                            log.Debug("Processing domain user: " + memberSamAccountName + " (" + userPrincipal.Sid?.ToString() + ") ");
                                                            // The full "CONTEXT\sam" form is compared with the
                                                            // whole user name, ignoring case, so "CORP\bob"
                                                            // matches "corp\BOB".
                                                            if (memberSamAccountName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                log.Debug("User is a member of: " + groupName + " (" + groupPrincipal.Sid?.ToString() + ")");
                                                                groupsList.Add(groupName);
                                                                if (!limitOne) break; else return groupsList;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Error("Failed to retrieve available members for domain group principal");
                                                log.Error(ex.Message);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (DirectoryServicesCOMException ex)
                    {
                        // A failure in the domain pass is logged and keeps any local match already
                        // found; failures in the local pass reach the outer catch, which returns
                        // whatever was collected so far.
                        log.Error("Failed to process domain groups.", ex);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to process domain groups.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to retrieve available groups.");
                log.Error(ex);
            }
            finally
            {
                // The domain context is created in the condition above, not in a using block, so
                // it is released here.
                if (domainPrincipalContext != null)
                    domainPrincipalContext.Dispose();
            }
            return groupsList;
        }

        /// <summary>
        /// Retrieves the machine principal context for local groups queries
        /// </summary>
        /// <returns></returns>
        private static System.DirectoryServices.AccountManagement.PrincipalContext GetMachinePrincipalContext()
        {
            // Each call returns a new context for the local machine; the caller owns it and
            // disposes it.
            return new PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine, Environment.MachineName);
        }

        /// <summary>
        /// Retrieves the user domain principal context to query its groups
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private static bool TryGetDomainPrincipalContext(out System.DirectoryServices.AccountManagement.PrincipalContext context)
        {
            // Each call creates a new context for DomainName, and the caller must dispose it; on a
            // machine outside a domain, context is null and the result is false.
            if (IsDomainJoined)
            {
                context = new PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, DomainName);
                return true;
            }

            context = null;
            return false;
        }

        /// <summary>
        /// Checks if the specified user has been found in the same domain as the current machine or locally.
        /// 
        /// For machine joined on a domain : users must be in the same domain as the machine, or in the machine local
        /// users/group
        /// For machine joined on a workgroup : users must be in the machine local users/group
        /// </summary>
        /// <returns></returns>
        private static bool IsExternalUser(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return false;

            // Examples on machine PC1 joined to a trusted domain CORP: "PC1\bob", "BUILTIN\x" and
            // "CORP\bob" are not external, while "OTHER\bob" is. On a workgroup machine, or when
            // the trust probe failed, "CORP\bob" counts as external too.
            return (!userName.StartsWith(Environment.MachineName + "\\", StringComparison.InvariantCultureIgnoreCase) &&
                    !userName.StartsWith("BUILTIN\\", StringComparison.InvariantCultureIgnoreCase)) &&
                    (!IsDomainJoined || !userName.StartsWith(DomainName + "\\", StringComparison.InvariantCultureIgnoreCase) || !IsWorkstationTrustedByDomain);
        }

        /// <summary>
        /// Checks if the machine is trusted by the domain in which it was joined
        /// </summary>
        /// <returns></returns>
        private static bool GetIsWorkstationTrustedByDomain()
        {
            try
            {
                // Only the first group of the current process identity is translated to an
                // NTAccount name, and a successful translation is taken as proof of trust.
                using (var currentUser = WindowsIdentity.GetCurrent())
                {
                    // Groups from indentity are network assigned groups, if the current machine couldn't talk to the domain,
                    // the prior call to WindowsIdentity would've failed
                    foreach (IdentityReference group in currentUser.Groups)
                    {
                        group.Translate(typeof(NTAccount));
                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                // A SystemException from getting the identity or translating the group counts as
                // untrusted; other exceptions are only logged, and trust is assumed.
                return false;
            }
            catch (Exception ex)
            {
                log.Debug("An exception has occured when checking if current workstation is trusted by the domain", ex);
            }

            // Also reached when the identity has no groups, which also counts as trusted.
            return true;
        }

        /// <summary>
        /// Retrieves the name of the user without its domain prefix
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string GetNameWithoutPrefix(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";

            // Only the first backslash splits the name: "CORP\bob" gives "bob", "a\b\c" gives
            // "b\c", and a name without a backslash comes back unchanged.
            int index = name.IndexOf(@"\");
            if (index <= -1) return name;
            return name.Substring(index + 1, name.Length - index - 1);
        }

        // Forces the fallback method, used with external groups like Azure AD
        private static bool GetIsForceFallback()
        {
            // The setting is read from app configuration on every call. "true" or "True" turns the
            // fallback on; a missing, empty or unparsable value gives false.
            string forceFallback = ConfigurationManager.AppSettings["ForceFallbackGetGroups"];
            bool isForceFallback;
            if (!string.IsNullOrEmpty(forceFallback) && bool.TryParse(forceFallback, out isForceFallback))
               return isForceFallback;
            return false;
        }

        private static string GetGroupsOf(string userName)
        {
            // The native function writes into this buffer, which has a fixed capacity of 1,048,576
            // characters.
            StringBuilder sb = new StringBuilder(1048576); //buffer for 1 MB, make it bigger if needed
            bool taskSucceeded = false;
            try
            {
                // IntPtr.Size is 8 in a 64-bit process, which loads groups_x64.dll; a 32-bit
                // process loads groups.dll.
                if (IntPtr.Size == 8)
                {
                    taskSucceeded = GetGroupsOf_x64(sb, userName);
                }
                else
                {
                    taskSucceeded = GetGroupsOf_x86(sb, userName);
                }
            }
            catch (Exception ex)
            {
                // Load or call failures, such as a DllNotFoundException, are logged and leave
                // taskSucceeded false.
                log.Error("An error occured while synchronizing mutex");
                log.Error(ex.ToString());
            }

            if (taskSucceeded)
            {
                log.Debug("Retrieval of groups succeded for user: " + userName);
                return sb.ToString();
            }
            else
            {
                log.Debug("Retrieval of groups failed for user: " + userName);
            }

            // A failure returns an empty string, which GetAllUnmanaged turns into an empty list
            // that is then cached for the user.
            return "";
        }

        private static bool IsWow64()
        {
            // A 64-bit process gives true at once. A 32-bit process on Windows 5.1 or later asks
            // the OS whether it runs under WOW64, and older versions give false.
            if (IntPtr.Size == 8)
            {
                // 64 bit
                return true;
            }
            else if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1 || Environment.OSVersion.Version.Major >= 6)
            {
                using (Process p = Process.GetCurrentProcess())
                {
                    bool retVal;

                    // When the IsWow64Process call itself fails, the result is false whatever the
                    // out value holds.
                    if (!IsWow64Process(p.Handle, out retVal))
                    {
                        return false;
                    }

                    return retVal;
                }
            }
            else
            {
                return false; // not in case of 32 bit
            }
        }
    }
}
