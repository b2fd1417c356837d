using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace vCardWizard
{
    public class CurrentUserSecurity
    {
        private WindowsIdentity _currentUser;
        private WindowsPrincipal _currentPrincipal;
        
        public CurrentUserSecurity()
        {
            _currentUser = WindowsIdentity.GetCurrent();
            _currentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        }
        
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            //Get a DirectorySecurity object that represents the current security settings.
            DirectorySecurity dirAccessRules = directory.GetAccessControl();

            //Get a collection of the access rules currently applied to the directory, or filter by any of the FileSecurity.GetAccessRules parameters. 
            //As a minimum, specify the type of the System.Security.Principal.IdentityReference returned.
            AuthorizationRuleCollection acl = dirAccessRules.GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }
        
        public bool HasAccess(FileInfo file, FileSystemRights right)
        {
            //Get a FileSecurity object that represents the current security settings.
            FileSecurity fileAccessRules = file.GetAccessControl();

            //Get a collection of the access rules currently applied to the file, or filter by any of the FileSecurity.GetAccessRules parameters. 
            //As a minimum, specify the type of the System.Security.Principal.IdentityReference returned.
            AuthorizationRuleCollection acl = fileAccessRules.GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }

        private bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            bool allow = false;
            bool inheritedAllow = false;
            bool inheritedDeny = false;

            for (int i = 0; i < acl.Count; i++)
            {
                FileSystemAccessRule currentRule = (FileSystemAccessRule)acl[i];

                // If the current rule applies to the current user.
                if (_currentUser.User.Equals(currentRule.IdentityReference) || _currentPrincipal.IsInRole((SecurityIdentifier)currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedDeny = true;
                            }
                            else
                            {
                                // Non inherited "Deny" takes overall precedence.
                                return false;
                            }
                        }
                    }
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedAllow = true;
                            }
                            else
                            {
                                allow = true;
                            }
                        }
                    }
                }
            }

            if (allow)
            {
                // Non inherited "Allow" takes precedence over inherited rules.
                return true;
            }
            return inheritedAllow && !inheritedDeny;
        }
    }
}
