using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    /// <summary>
    /// Access rights of a folder for one account. Failures are logged, not thrown.
    /// </summary>
    public static class FileAccessRightsUtils
    {
        /// <summary>
        /// True when an allow rule for the account grants all of rights. False when none does,
        /// or when the rules cannot be read.
        /// </summary>
        public static bool CheckAccessRights(string path, SecurityIdentifier sid, FileSystemRights rights)
        {
            try
            {
                var rules = Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (rule.AccessControlType == AccessControlType.Allow
                        && sid.Equals(rule.IdentityReference)
                        && (rule.FileSystemRights & rights) == rights)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WarnFormat(ex, "Could not read the access rights of {0}.", path);
            }
            return false;
        }

        /// <summary>
        /// Grants the account rights on the folder, inherited by its files and subfolders.
        /// </summary>
        public static void AddAccess(string path, SecurityIdentifier sid, FileSystemRights rights)
        {
            try
            {
                var security = Directory.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(sid, rights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
            }
            catch (Exception ex)
            {
                Log.WarnFormat(ex, "Could not give {0} access to {1}.", sid, path);
            }
        }
    }
}
