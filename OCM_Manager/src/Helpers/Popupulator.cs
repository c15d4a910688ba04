/*
 * Binds the accounts list and the users list on the manager window to the shared static account
 * and user collections.
 */
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;

namespace OCM_Manager.Helpers
{
    public class Popupulator
    {
        public static void PopulateAccounts(ManagerUI managerUI)
        {
            // Clearing first makes the list rebind even when the collection reference is
            // unchanged.
            managerUI.lvAccounts.ItemsSource = null;
            managerUI.lvAccounts.ItemsSource = OCM_SIP_Accounts.OcmSipAccounts;
        }

        public static void PopulateUsers(ManagerUI managerUI)
        {
            managerUI.lvUsers.ItemsSource = null;
            managerUI.lvUsers.ItemsSource = OCM_Users.OcmUsers;
        }
    }
}
