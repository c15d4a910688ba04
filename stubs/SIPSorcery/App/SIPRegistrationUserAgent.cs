// Stand-in for SIPSorcery (not available as a package): the agent that keeps one account registered (REGISTER, digest, refresh, unregister).
using System;
using System.Collections.Generic;
using System.Threading;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP.App
{
    public class SIPRegistrationUserAgent
    {
        private const int RETRY_SECONDS = 60;   // after a failure, the next try

        private readonly SIPTransport m_transport;
        private readonly SIPEndPoint m_outboundProxy;
        private readonly SIPEndPoint m_localEndPoint;
        private readonly SIPURI m_aor;
        private readonly string m_authUsername;
        private readonly string m_password;
        private readonly string m_registrarHost;
        private readonly SIPURI m_contactURI;
        private readonly int m_expiry;
        private readonly string[] m_customHeaders;
        private readonly string m_userAgent;
        private readonly SIPMonitorLogDelegate m_log;

        private readonly string m_callId = CallProperties.CreateNewCallId();
        private readonly string m_fromTag = CallProperties.CreateNewTag();
        private int m_cseq = Crypto.GetRandomInt(3);
        private readonly object m_lock = new object();
        private readonly AutoResetEvent m_wake = new AutoResetEvent(false);
        private Thread m_thread;
        private bool m_unregister;
        private volatile bool m_closed;

        /// <summary>True from a 2xx to REGISTER until the binding is removed or a registration fails.</summary>
        public bool m_isRegistered;

        public event Action<SIPURI> RegistrationSuccessful;
        public event Action<SIPURI, string> RegistrationFailed;
        public event Action<SIPURI> RegistrationRemoved;
        public event Action<SIPURI, string> RegistrationTemporaryFailure;

        /// <summary>realm may be null (the challenge names it). customHeaders are added to each REGISTER, userAgent goes in
        /// User-Agent; both may be null.</summary>
        public SIPRegistrationUserAgent(SIPTransport sipTransport, SIPEndPoint outboundProxy, SIPEndPoint localEndPoint, SIPURI sipAccountAOR,
            string authUsername, string password, string realm, string registrarHost, SIPURI contactURI, int expiry,
            string[] customHeaders, string userAgent, SIPMonitorLogDelegate logDelegate)
        {
            m_transport = sipTransport;
            m_outboundProxy = outboundProxy;
            m_localEndPoint = localEndPoint;
            m_aor = sipAccountAOR;
            m_authUsername = authUsername;
            m_password = password;
            m_registrarHost = registrarHost;
            m_contactURI = contactURI;
            m_expiry = expiry;
            m_customHeaders = customHeaders;
            m_userAgent = userAgent;
            m_log = logDelegate;
        }

        /// <summary>Registers now and keeps the binding refreshed; on a running agent it re-registers at once.</summary>
        public void Start()
        {
            lock (m_lock)
            {
                m_closed = false;
                m_unregister = false;
                EnsureRunning();
            }
        }

        /// <summary>Removes the binding (REGISTER with expires 0) and ends the refreshing.</summary>
        public void Stop()
        {
            lock (m_lock)
            {
                m_unregister = true;
                EnsureRunning();
            }
        }

        /// <summary>Ends the agent without another REGISTER.</summary>
        public void Close()
        {
            m_closed = true;
            m_wake.Set();
        }

        private void EnsureRunning()
        {
            if (m_thread != null && m_thread.IsAlive) m_wake.Set();
            else
            {
                m_thread = new Thread(Run) { IsBackground = true, Name = "sipregistration" };
                m_thread.Start();
            }
        }

        private void Run()
        {
            while (!m_closed)
            {
                bool unregister;
                lock (m_lock) unregister = m_unregister;
                if (unregister)
                {
                    Register(0);
                    lock (m_lock)
                    {
                        if (m_unregister) { m_thread = null; return; }
                    }
                    continue;   // Start came in meanwhile
                }
                int waitSeconds = Register(m_expiry);
                m_wake.WaitOne(TimeSpan.FromSeconds(waitSeconds));
            }
        }

        /// <summary>One REGISTER exchange with its events; gives the seconds until the next one.</summary>
        private int Register(int expiry)
        {
            SIPResponse response;
            try
            {
                response = Exchange(expiry);
            }
            catch (Exception excp)
            {
                return Failed(false, excp.Message);
            }
            if (m_closed) return RETRY_SECONDS;
            if (response == null) return Failed(true, "Registration to " + m_registrarHost + " timed out");
            // Every final response outside 2xx counts as a failure here, 423 Interval Too Brief
            // included; the library instead retries that case with the registrar's Min-Expires.
            if (response.StatusCode < 200 || response.StatusCode >= 300) return Failed(false, response.StatusCode + " " + response.ReasonPhrase);

            if (expiry == 0)
            {
                m_isRegistered = false;
                Log("Registration removed for " + m_aor + ".");
                m_transport.Raise(() => RegistrationRemoved?.Invoke(m_aor));
                return RETRY_SECONDS;
            }

            int granted = GrantedExpiry(response, expiry);
            m_isRegistered = true;
            Log("Registration successful for " + m_aor + ", expires in " + granted + " s.");
            m_transport.Raise(() => RegistrationSuccessful?.Invoke(m_aor));
            return Math.Max(1, granted * 4 / 5);
        }

        private int Failed(bool temporary, string message)
        {
            m_isRegistered = false;
            Log("Registration failed for " + m_aor + ": " + message + ".");
            if (temporary) m_transport.Raise(() => RegistrationTemporaryFailure?.Invoke(m_aor, message));
            else m_transport.Raise(() => RegistrationFailed?.Invoke(m_aor, message));
            return RETRY_SECONDS;
        }

        private int GrantedExpiry(SIPResponse response, int requested)
        {
            foreach (SIPContactHeader contact in response.Header.Contact)
            {
                if (contact.Expires >= 0 && string.Equals(contact.ContactURI.CanonicalAddress, m_contactURI.CanonicalAddress, StringComparison.OrdinalIgnoreCase)) return contact.Expires;
            }
            if (response.Header.Expires > 0) return response.Header.Expires;
            return requested;
        }

        /// <summary>Sends REGISTER, answers one digest challenge, and gives the final response (null on timeout).</summary>
        private SIPResponse Exchange(int expiry)
        {
            SIPEndPoint local = m_localEndPoint ?? m_transport.GetDefaultSIPEndPoint();
            var register = new SIPRequest(SIPMethodsEnum.REGISTER, SIPURI.ParseSIPURIRelaxed(m_registrarHost));
            var from = new SIPFromHeader(null, m_aor, m_fromTag);
            register.Header = new SIPHeader(from, SIPToHeader.ParseToHeader("<" + m_aor + ">"), Interlocked.Increment(ref m_cseq), m_callId);
            register.Header.CSeqMethod = SIPMethodsEnum.REGISTER;
            register.Header.Vias.PushViaHeader(new SIPViaHeader(local, CallProperties.CreateBranchId()));
            var contact = new SIPContactHeader(m_contactURI) { Expires = expiry };
            register.Header.Contact = new List<SIPContactHeader> { contact };
            register.Header.Expires = expiry;
            register.Header.UserAgent = m_userAgent;
            if (m_customHeaders != null) register.Header.UnknownHeaders.AddRange(m_customHeaders);

            SIPDNSLookupResult lookup = m_transport.GetRequestEndPoint(register, m_outboundProxy, false);
            if (lookup.LookupError != null) throw new ApplicationException("could not resolve " + m_registrarHost + ": " + lookup.LookupError);
            SIPEndPoint destination = lookup.GetSIPEndPoint();

            Log("Sending REGISTER (expires " + expiry + ") for " + m_aor + " to " + destination + ".");
            SIPResponse response = SendAndWait(register, destination, local);
            if (response != null && (response.StatusCode == 401 || response.StatusCode == 407))
            {
                string user = m_authUsername.IsNullOrBlank() ? m_aor.User : m_authUsername;
                SIPRequest authRegister = SIPAuthorisationDigest.Authenticate(register, response, user, m_password, local);
                if (authRegister == null) return response;
                Interlocked.Increment(ref m_cseq);
                response = SendAndWait(authRegister, destination, local);
            }
            return response;
        }

        private SIPResponse SendAndWait(SIPRequest request, SIPEndPoint destination, SIPEndPoint local)
        {
            SIPResponse final = null;
            var done = new ManualResetEvent(false);
            SIPNonInviteTransaction transaction = m_transport.CreateNonInviteTransaction(request, destination, local, m_outboundProxy);
            transaction.NonInviteTransactionFinalResponseReceived += (t, r) => { final = r; done.Set(); };
            transaction.NonInviteTransactionTimedOut += t => done.Set();
            transaction.SendReliableRequest();
            done.WaitOne(SIPConstants.TIMEOUT + 2000);
            return final;
        }

        private void Log(string message)
        {
            if (m_log != null) m_transport.Raise(() => m_log(new SIPMonitorEvent(message)));
        }
    }
}
