/*
 * Reports whether the current Windows identity belongs to the built-in Administrators role by
 * building a WindowsPrincipal from it; any exception raised during the lookup is caught and
 * treated as not being an administrator.
 */
using System;
using System.Security.Principal;

namespace lcra
{
    class SecurityPrincipalCheck
    {
        /// <summary>
        /// Checks if the current user is in the Administrators role
        /// </summary>
        public static bool IsUserAdministrator()
        {
            bool isAdmin;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

    }
}
