namespace GlobalTypes.Configurations.Users
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The ocm_ users.
    /// </summary>
    public class OCM_Users
    {
        /// <summary>
        /// Gets or sets the ocm user.
        /// </summary>
        public static List<User> OcmUsers { get; set; }

        /// <summary>
        /// The check user existis.
        /// </summary>
        /// <param name="userGuid">
        /// The user guid.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool CheckUserExisits(Guid userGuid)
        {
            // OcmUsers must be set before any of these lookups run, or the foreach throws.
            foreach (User u in OcmUsers)
            {
                if (u.UserGuid == userGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The get user by id.
        /// </summary>
        /// <param name="userGuid">
        /// The user guid.
        /// </param>
        /// <returns>
        /// The <see cref="User"/>.
        /// </returns>
        public static User GetUserByID(Guid userGuid)
        {
            // The first user with this guid is returned. Duplicate guids after it are never seen.
            foreach (User u in OcmUsers)
            {
                if (u.UserGuid == userGuid)
                {
                    return u;
                }
            }
            return null;
        }

        /// <summary>
        /// The get user by login.
        /// </summary>
        /// <param name="userLogin">
        /// The user login.
        /// </param>
        /// <returns>
        /// The <see cref="User"/>.
        /// </returns>
        public static User GetUserByLogin(string userLogin)
        {
            foreach (User u in OcmUsers)
            {
                // The login match is exact and case-sensitive. If logins are duplicated, the first
                // one in the list wins.
                if (u.Login == userLogin)
                {
                    return u;
                }
            }
            return null;
        }
    }
}
