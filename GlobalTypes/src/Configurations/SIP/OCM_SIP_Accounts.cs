namespace GlobalTypes.Configurations.SIP
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The SIP accounts loaded from ocmsipaccounts.xml, as OCM_Users holds the users.
    /// </summary>
    public class OCM_SIP_Accounts
    {
        public static List<SipAccount> OcmSipAccounts { get; set; }

        public static bool CheckAccountExisits(Guid accountGuid)
        {
            return GetAccountByID(accountGuid) != null;
        }

        /// <summary>
        /// The first account with this guid, or null.
        /// </summary>
        public static SipAccount GetAccountByID(Guid accountGuid)
        {
            foreach (SipAccount a in OcmSipAccounts)
            {
                if (a.accountID == accountGuid)
                {
                    return a;
                }
            }
            return null;
        }
    }
}
