/*
 * Decides whether the current Windows user may write to a path by reading its access control list.
 * The file's rules are used if the file exists, otherwise those of its parent directory. Each rule
 * is turned into allow, deny or not applicable for this user, and the applicable answers are
 * ordered so that a deny comes first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Claims;
using System.Security.Principal;

namespace Aml.Editor.Updater.ViewModel
{
    internal static class PermissionHelper
    {
        /// <summary>
        /// Returns false if any applicable rule denies write, true if only allow rules apply, and
        /// null if none applies. Example: an allow rule for Users and a deny rule for a group the
        /// user is in give [true, false], which sorts to [false, true], so the result is false.
        /// </summary>
        public static bool? CurrentUserHasWritePermission(string filePath)
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).SelectWritePermissions(filePath).FirstOrDefault();
        }

        private static FileSystemSecurity GetFileSystemSecurity(this string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo is null)
            {
                throw new Exception("Check the file path, " + filePath + ": something's wrong with it.");
            }

            // Falling back to the directory lets the check work for a file that does not exist
            // yet.
            return fileInfo.Exists 
                ? fileInfo.GetAccessControl() 
                : fileInfo.Directory?.GetAccessControl();
        }

        /// <summary>
        /// A rule counts only if it allows or denies at least one Write bit and names the user or a
        /// group the user belongs to. Identities starting with "S-1-" are checked as SIDs and
        /// others as account names; a rule without an identity skips the membership check.
        /// </summary>
        private static bool? HasRight(this WindowsPrincipal user, FileSystemAccessRule? rule)
        {
            if (rule is not null)
            {
                if ((rule.FileSystemRights & FileSystemRights.Write) != 0)
                {
                    var identity = rule.IdentityReference?.Value;
                    switch (identity)
                    {
                        // if identity is a SID and user is not in the group we do not continue
                        case not null when identity.StartsWith("S-1-") && !user.IsInRole(new SecurityIdentifier(rule.IdentityReference.Value)):
                            return null;

                        // if identity is not a SID and user is not in the group we do not continue
                        case not null when !identity.StartsWith("S-1-") && !user.IsInRole(rule.IdentityReference.Value):
                            return null;
                    }

                    switch (rule.AccessControlType)
                    {
                        case AccessControlType.Deny:
                            return false;
                        case AccessControlType.Allow:
                            return true;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any exception from HasRight becomes null, so that rule is ignored instead of ending the
        /// whole check.
        /// </summary>
        private static bool? HasRightSafe(this WindowsPrincipal user, FileSystemAccessRule rule)
        {
            try
            {
                return user.HasRight(rule);
            }
            catch
            {
                return null;
            }
        }

        private static IEnumerable<bool?> SelectWritePermissions(this WindowsPrincipal user, string filePath)
        {
            var security = filePath.GetFileSystemSecurity();
            // Both explicit and inherited rules are read, with identities given as account names.
            var queryInfo = security?.GetAccessRules(true, true, typeof(NTAccount))
                .Cast<FileSystemAccessRule>();
            // Ordering by the negated right puts false before true. OrderByDescending is stable,
            // so rules with the same answer keep their original order.
            return queryInfo?
                .Select(rule => new {rule, right = user.HasRightSafe(rule)})
                .Where(a => a.right.HasValue)
                .OrderByDescending(a => !a.right.Value)
                .Select(a => a.right);           
        }
    }
}
