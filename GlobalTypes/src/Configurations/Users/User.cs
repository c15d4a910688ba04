namespace GlobalTypes.Configurations.Users
{
    using System;
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    /// <summary>
    /// All rights default to false, so a new User has none until they are set.
    /// </summary>
    public class Rights
    {
        /// <summary>
        /// Gets or sets a value indicating whether is start stop available.
        /// </summary>
        public bool IsStartStopAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is item change available.
        /// </summary>
        public bool IsItemChangeAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is report available.
        /// </summary>
        public bool IsReportAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is service restart enabled.
        /// </summary>
        public bool IsServiceRestartEnabled { get; set; }
    }

    /// <summary>
    ///     The user.
    /// </summary>
    public class User
    {
        /// <summary>
        ///     The password.
        /// </summary>
        private string password;

        /// <summary>
        /// Gets or sets the user guid.
        /// </summary>
        public Guid UserGuid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Gets or sets the user rights.
        /// </summary>
        public Rights UserRights { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get
            {
                // The value is stored and returned exactly as set, and it is serialized with the
                // user.
                return this.password;
            }

            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            // UserRights is never null for a newly constructed user, so rights checks do not need
            // a null guard.
            this.UserRights = new Rights();
        }
    }
}
