using System;
using System.Linq;
using GlobalTypes.Log;
using LaNet.TCP.TcpConsole;
using CSTAHandler;
using CallManager;
using System.Threading;
using GlobalTypes.AppData;

namespace SyroNix
{
    public class CallMessagesProcessor
    {
        private Timer delay;
        public Core core;

        public CallMessagesProcessor(Core core)
        {
            this.core = core;
        }

        /// <summary>
        /// Funkcija obrađuje pristigle eventove za CSTA poslovnu centralu
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callee"></param>
        /// <param name="deviceState"></param>
        /// <param name="dir_zone"></param>
        /// <param name="callid"></param>
        public void Notify(string device, string callee, string deviceState, string dir_zone, CallID callid)
        {
            if (deviceState == "originated")
            {
                UpdateSynchroData(device, callee, callid);
            }
            else if (deviceState == "established" || deviceState == "transferred")
            {
                // Established event se obrađuje sa delay-em, kako bi se pokupio CID od drugog kanala
                object[] args = new object[] { device, callee, callid, null };
                delay = new Timer(DelayCallBack, args, Timeout.Infinite, Timeout.Infinite);
                args[3] = delay;
                delay.Change(100, Timeout.Infinite);
            }
            else if (deviceState == "canceling" || deviceState == "failed")
            {
                DeactivateRequest(device, callid);
            }
        }

        /// <summary>
        /// Funkcija se poziva nakon 0.1 sekunde
        /// </summary>
        /// <param name="state"></param>

        private void DelayCallBack(object state)
        {
            // The one-shot timer is disposed when it fires; the timer is taken from its own state,
            // so a newer timer stored in the shared field is left running.
            object[] paraqitjet = (object[])state;
            ((Timer)paraqitjet[3]).Dispose();
            SearchMatchesForEstablished(paraqitjet[0] as string, paraqitjet[1] as string, paraqitjet[2] as CallID);


        }

        /// <summary>
        /// Funkcija proverava da li postoji match izmedju polja u dolaznom eventu i onim sto je CallManager sacuvao kao zahtev sa originated
        /// Ukoliko je match ostvaren, funkcija update-uje polja init, acce, callID u CallManager-u
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callee"></param>
        /// <param name="callid"></param>
        private void UpdateSynchroData(string device, string callee, CallID callid)
        {
            foreach (CallManager.CallManager cM in core.ActiveCallManagers)
            {
                if (cM.cstaSynchroData != null && cM.cstaSynchroData.MarkedToDelete == false)
                {
                    // timeDif is the age of the originate request in ms; only requests within
                    // ±2000 ms match, e.g. 2500 ms old does not.
                    double timeDif = (DateTime.Now - cM.cstaSynchroData.OriginatedTimestamp).TotalMilliseconds;
                    bool isTimeForDeactivation = timeDif > -2000 && timeDif < 2000;
                    if (cM.cstaSynchroData.Originator == device
                       && cM.cstaSynchroData.Destination == callee
                       && isTimeForDeactivation)
                    {
                        if (core.settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Diagnostics))
                            TcpConsole.WriteLine("Synchro data request ack received. Call ID: "
                                             + callid.CallId);
                        // Stores the exchange CallID so later established and cleared events can
                        // be matched by it.
                        cM.cstaSynchroData.CallID = callid.CallId;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Funkcija deaktivuje objekat u CallManager-u u kojem poljima device, callee callID matchuju pristigle informacije od eventa
        /// Ova funkcija se samo poziva u onim situacijama kad se mogu dohvatiti establishment CID-ovi u oba poziva.
        /// Ovi pozivi se koriste za razgovore kroz poslovnu centralu gde je caller inicijator
        /// (auto-dial direktan odlazni poziv putem Controller-a)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callee"></param>
        /// <param name="callid"></param>
        private void SearchMatchesForEstablished(string device, string callee, CallID callid)
        {
            foreach (CallManager.CallManager cM in core.ActiveCallManagers)
            {
                if (cM.cstaSynchroData != null
                        && cM.cstaSynchroData.Originator == device
                            && cM.cstaSynchroData.Destination == callee
                                && cM.cstaSynchroData.CallID == callid.CallId)
                {
                    if (core.settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Diagnostics))
                        TcpConsole.WriteLine("Synchro data Established Event received. Call ID: "
                                                 + cM.cstaSynchroData.CallID);

                    // The provider is notified before the entry is marked for deletion.
                    cM.cstaSynchroDataProvider.OnEventEstablished();
                    TcpConsole.WriteLine(string.Format("On Established Event. SDR deactivated for call: caller: {0} to callee: {1}", device, cM.cstaSynchroData.Destination));
                    cM.cstaSynchroData.MarkedToDelete = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Funkcija se izvršava u slučaju prekida petvate rampe ili neuspešnog uspostavljanja veze.
        /// Ova funkcija se samo poziva u onim situacijama kad se mogu dohvatiti establishment CID-ovi u oba poziva.
        /// Ovi pozivi se koriste za razgovore kroz poslovnu centralu gde je caller inicijator
        /// (auto-dial direktan odlazni poziv putem Controller-a)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callid"></param>
        private void DeactivateRequest(string device, CallID callid)
        {
            foreach (CallManager.CallManager cM in core.ActiveCallManagers)
            {
                // Entries already marked for deletion are skipped, so a second clear event for the
                // same call does nothing.
                if (cM.cstaSynchroData != null && !cM.cstaSynchroData.MarkedToDelete && cM.cstaSynchroData.Originator == device && cM.cstaSynchroData.CallID == callid.CallId)
                {
                    cM.cstaSynchroData.MarkedToDelete = true;
                    TcpConsole.WriteLine(string.Format("On ConnectionCleared Event. SDR deactivated for call: caller: {0} to callee: {1}", device, cM.cstaSynchroData.Destination));
                    return;
                }
            }
        }
        /// <summary>
        /// Funkcija se koristi za deaktivaciju SDR-ova koji nisu deaktivirani
        /// u situaciji da je izvorni poziv ostao nepotvrđen duže od pet sekundi
        /// </summary>

        public void DeactivateExpiredRequests()
        {
            foreach (CallManager.CallManager cM in core.ActiveCallManagers)
            {
                if (cM.cstaSynchroData != null
                    && (DateTime.Now - cM.cstaSynchroData.OriginatedTimestamp).TotalMilliseconds > 5000
                        && cM.cstaSynchroData.CallID == -1)
                {
                    cM.cstaSynchroData.MarkedToDelete = true;
                    return;
                }
            }
        }
    }
}
