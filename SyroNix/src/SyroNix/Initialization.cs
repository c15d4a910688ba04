/*
 * Sets up static, process-wide state at startup. One constructor stores the Starter in a static
 * field, resets the exit code, points the working directory at the executable's folder, builds a
 * Settings object and installs a fresh command set in Commander. The other, used for the OCM
 * service, sets the same working directory, installs the OCM user list and the command set.
 * Because both write only to statics, the constructor that runs last decides the shared state.
 */
#region Using Directives

using SyroNix.CLI;
using GlobalTypes;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using Newtonsoft.Json;
using System;
using IoPath = System.IO.Path;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.ServiceProcess;
using LaNet.TCP.TcpConsole;
using log4net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static GlobalTypes.AppData.RegistrationData;
using static System.Environment;
using Microsoft.Win32;
using GlobalTypes.Log;


#endregion

namespace SyroNix
{
    /// <summary>
    /// Klasa za inizijalizaciju konfiguracionih fajlova prilikom prvog pokretanja aplikacije ili izmene konfiguracionog fajla
    /// </summary>
    public class Initialization
    {
        public static Starter starter;

        // Represents the current exitcode
        public static int ExitCode { get; set; }

        public static string Restarter { get; set; }


        /// <summary>
        /// Konstruktor klase
        /// </summary>
        /// <param name="_starter"></param>

        public Initialization(Starter _starter)
        {
            starter = _starter;
            ExitCode = 0;
            // Relative paths used later resolve against the executable's folder, whatever
            // directory the process was started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            
            // The Settings instance is not kept; only the effects of its constructor matter here.
            var st = new Settings();

            /// Init commands
            Commander.commands = new Commands();

        }

        /// <summary>
        /// Konstruktor klase za startovanje OCM servisa
        /// </summary>

        public Initialization(List<SipAccount> ocmSipAccounts = null, List<User> users = null)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // A null list is replaced by an empty one, so OcmUsers is never null after this
            // constructor.
            if(users == null)
                OCM_Users.OcmUsers = new List<User>();
            else
                OCM_Users.OcmUsers = users;
            /// Init commands
            Commander.commands = new Commands();
        }

    }
}
