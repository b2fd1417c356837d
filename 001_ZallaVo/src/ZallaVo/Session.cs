/*
 * Connects to an Exchange server through the managed EWS API and moves contacts between a server
 * folder and in-memory vCard buffers, besides logging in, picking folders and creating folders.
 * Each public operation packs its arguments into a params object and runs the private worker
 * either on the calling thread or on a new thread. In the threaded case the caller loops on
 * Join(1) with Application.DoEvents, polls the progress sink for cancel and forwards changed
 * counters. Workers get a per-thread ExchangeService from GetServiceWrp, keyed by managed thread
 * ID and rebuilt when the credentials hash changes, and the thread procedures release it with
 * FreeService. Progress objects are shared and locked by both sides: cancel first sets a flag that
 * workers check between steps, and count, export and import threads are aborted only if they are
 * still running CANCEL_TRANSFER_TIMEOUT ms later, while login threads are aborted at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Forms;
using JaldaRel.IO;

namespace ZallaVo
{
	using System.Collections.ObjectModel;
	using CardConverter4Team;
	using Microsoft.Exchange.WebServices.Autodiscover;
	using FolderId = Microsoft.Exchange.WebServices.Data.FolderId;


	/// <summary>
	/// One instance per set of credentials, owned by Lib, which RemoveSession detaches in Done;
	/// holds the per-thread services, the login cache and the cached folder tree.
	/// </summary>
	public class Session
	{
		/// <summary>
		/// Outcome of a login attempt: OK is set only after the whole check sequence passes, while
		/// the nullable fields stay null unless a ServiceRequestException supplied them or
		/// autodiscover tracing reported an Unauthorized response.
		/// </summary>
		public class LoginResult
		{
			/// <summary>
			/// False by default, so an aborted or failed attempt reports failure without any extra
			/// assignment.
			/// </summary>
			public bool OK;
			public System.Net.WebExceptionStatus? peStatus;
			public System.Net.HttpStatusCode? peResponseCode;
		}

		/// <summary>
		/// Batch size for CreateItems when contacts without photos are created in packets; for
		/// example 120 such cards go out as packets of 50, 50 and 20.
		/// </summary>
		private const int IMPORT_MAX_CONTACTS_PER_PACKET = 50;
		/// <summary>
		/// Upper bound on threads that create contacts with photos, counting the worker that
		/// already runs ImportFolder.
		/// </summary>
		private const int IMPORT_MAX_THREADS_COUNT = 2;
		/// <summary>
		/// Divisor for the photo-import thread count: 12 remaining cards give 12 / 5 = 2 threads, 7
		/// cards give 1, and fewer than 5 are raised to the minimum of 1.
		/// </summary>
		private const int IMPORT_MIN_CONTACTS_PER_THREAD = 5;
		/// <summary>
		/// Milliseconds between the first cancel request and Thread.Abort, measured as a difference
		/// of Environment.TickCount values in the count, export and import launchers.
		/// </summary>
		private const int CANCEL_TRANSFER_TIMEOUT = 20000;
		/// <summary>
		/// Contacts per LoadPropertiesForItems call for ordinary folders; together with the request
		/// count below it sets the threshold for large folders.
		/// </summary>
		private const int _MAX_CONTACTS_PER_LOADPROPS_REQUEST_A = 250;
		/// <summary>
		/// Multiplied by the small batch size to get the large-folder threshold: 250 * 10 = 2500
		/// contacts.
		/// </summary>
		private const int _MAX_REQUESTS_A				= 10;
		/// <summary>
		/// Batch size used once a folder holds at least 2500 contacts, so a 3000-contact folder
		/// takes 3 property loads instead of 12.
		/// </summary>
		private const int _MAX_CONTACTS_PER_LOADPROPS_REQUEST_B = 1000;
		/// <summary>
		/// Page size of each FindItems call when enumerating a folder; FindContacts shrinks its
		/// offset step if the server returns fewer.
		/// </summary>
		private const int MAX_CONTACTS_PER_FIND_REQUEST = 1000;

        /// <summary>
        /// Module name constant; the log calls in this class pass literal "Session." prefixes.
        /// </summary>
        private const string MODULENAME = "Session";

		/// <summary>
		/// Owning library object; supplies the log, product settings for the card converter and the
		/// email-domain to server cache.
		/// </summary>
		private Lib m_lib;

		// No more than one Service instance per thread.
		class ServiceWrp : ITraceListener
		{
			/// <summary>
			/// Created lazily by GetServiceWrp and reused by every call that runs on the same
			/// thread.
			/// </summary>
			public ExchangeService Service;
			/// <summary>
			/// Hash of the credentials last applied to Service; a mismatch with the session's
			/// current hash makes GetServiceWrp reapply credentials and URL.
			/// </summary>
			public string CredentialsHash;
			/// <summary>
			/// Set by Trace when an autodiscover response header trace mentions "Unauthorized";
			/// cleared at the start of each AutodiscoverUrl run and read when autodiscover fails.
			/// </summary>
			public bool AutodiscoverResponseHttpHeaders_bUnauthorized;
			/// <summary>
			/// Receives the trace output of its own service, since GetServiceWrp registers the
			/// wrapper as the TraceListener; only header traces from autodiscover are inspected,
			/// with a case-insensitive search.
			/// </summary>
			void ITraceListener.Trace(string sType, string sMessage)
			{
				if (sType == TraceFlags.AutodiscoverResponseHttpHeaders.ToString()
					&& !string.IsNullOrEmpty(sMessage)
					&& sMessage.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					AutodiscoverResponseHttpHeaders_bUnauthorized = true;
				}
			}//end of Trace
		}//end of class ServiceWrp

		/// <summary>
		/// Thread ID to service wrapper; every access locks the dictionary itself because login,
		/// export and import workers run on separate threads. Done sets it to null, after which
		/// GetServiceWrp and FreeService can no longer run on this instance.
		/// </summary>
		private Dictionary<int, ServiceWrp> m_mapTID2Service;

		// Data used to speedup "successful-login" sequenced requests.
		class CLoggedCache
		{
			/// <summary>
			/// Hash stored at login; Logged compares it with the current credentials hash, so
			/// editing the credentials makes every cached value below read as absent.
			/// </summary>
			public string CredentialsHash;
			/// <summary>
			/// Records whether the login state came from stored values (OnRegLoaded) or from a
			/// server round trip (OnLogged).
			/// </summary>
			public ELoggedMode Mode;
			/// <summary>
			/// Unique ID of the Contacts folder bound at login, or null when it could not be bound,
			/// as for impersonation credentials.
			/// </summary>
			public string ContactsFolderInnerID;
			/// <summary>
			/// Display name read from the bound Contacts folder; ContactsFolderDisplayName falls
			/// back to "Contacts" when it is null.
			/// </summary>
			public string ContactsFolderDisplayName;
		}//end of class CLoggedCache
		/// <summary>
		/// Created with the session and overwritten field by field, never replaced, by OnRegLoaded
		/// and OnLogged.
		/// </summary>
		private CLoggedCache m_loggedCache = new CLoggedCache();

		/// <summary>
		/// Replaced with a fresh object in Done; GetHash on it drives both service reuse and the
		/// Logged check.
		/// </summary>
		private SessionCredentials m_oCredentials;
		/// <summary>
		/// Built on first use of CachedFolders and reset there whenever it reports invalid folders.
		/// </summary>
		private SessionFolders m_oCachedFolders;

		// ==============================================================================================

		internal Session(Lib lib)
		{
			// The session cannot work without its library, because Log, the converter settings and
			// the domain cache all come from it.
			m_lib = lib;
			if (m_lib == null)
				throw new Exception("Session.m_lib == null");

			// Starts empty; entries are added per thread by GetServiceWrp and removed by
			// FreeService.
			m_mapTID2Service = new Dictionary<int, ServiceWrp>();
			// The credentials object receives this session so it can refer back to it.
			m_oCredentials = new SessionCredentials(this);
		}//end of constructor

		/// <summary>
		/// Tears the session down: credentials are replaced with an empty set, the service map is
		/// dropped and the library forgets this session.
		/// </summary>
		public void Done()
		{
			m_oCredentials = new SessionCredentials(this);
			m_mapTID2Service = null;
			Lib.RemoveSession(this);
		}//end of function Done

		public Lib Lib
		{
			get { return m_lib; }
		}
		/// <summary>
		/// Every log call in this class goes to the owning library's log.
		/// </summary>
		private Log Log
		{
			get { return m_lib.Log; }
		}

		public SessionCredentials Credentials
		{
			get { return m_oCredentials; }
		}

		/// <summary>
		/// Returns the calling thread's service, already carrying the current credentials and URL.
		/// </summary>
		internal ExchangeService GetService()
		{
			return (GetServiceWrp().Service);
		}
		/// <summary>
		/// Finds or creates the wrapper for the calling thread under the map lock, then outside the
		/// lock creates the service if needed and reapplies credentials whenever their hash
		/// changed. Only the calling thread touches its own wrapper, so the later steps need no
		/// lock.
		/// </summary>
		private ServiceWrp GetServiceWrp()
		{
			ServiceWrp serviceWrp = null;
			// The managed thread ID is the key, so a worker thread never shares a service with the
			// UI thread or with another worker.
			int nThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
			lock (m_mapTID2Service)
			{
				// An entry that exists but holds null is removed so the branch below can store a
				// fresh wrapper under the same key.
				if (m_mapTID2Service.TryGetValue(nThreadID, out serviceWrp) && null == serviceWrp)
					m_mapTID2Service.Remove(nThreadID);				
				// Keep a service for every distinct-credentials-pair for every application thread
				if (null == serviceWrp)
				{
					serviceWrp = new ServiceWrp();
					m_mapTID2Service[nThreadID] = serviceWrp; ;
				}
			}

			// Tracing is wired up with all flags but left disabled; AutodiscoverUrl switches it on
			// only for the duration of discovery.
			if (null == serviceWrp.Service)
			{
				serviceWrp.Service = new ExchangeService();
				serviceWrp.Service.TraceListener = serviceWrp;
				serviceWrp.Service.TraceFlags = TraceFlags.All;
				serviceWrp.Service.TraceEnabled = false;
			}

			string CredentialsHash = m_oCredentials.GetHash();
			// For example, after the user edits the password the hash differs, so the next call on
			// any thread rebuilds that thread's credentials before the request goes out.
			if (serviceWrp.CredentialsHash != m_oCredentials.GetHash())
			{
				// Username and password credentials are used unless the session is OAuth2 and a
				// token is present; an OAuth2 session without a token therefore still tries
				// WebCredentials.
				serviceWrp.Service.Credentials = (m_oCredentials.eType != SessionCredentials.EType.OAuth2 || string.IsNullOrEmpty(m_oCredentials.OAuth2Token))
					? (ExchangeCredentials)new WebCredentials(m_oCredentials.Username, m_oCredentials.Password, m_oCredentials.Domain)
					: (ExchangeCredentials)new OAuthCredentials(m_oCredentials.OAuth2Token);
				// Default Windows credentials are switched off so that only the credentials set
				// above are sent.
				serviceWrp.Service.UseDefaultCredentials = false;
				// An empty URL leaves the service without an endpoint; LoginWithAutodiscover then
				// sets Url itself, on a wrapper whose hash now matches, so later GetServiceWrp
				// calls do not overwrite it.
				serviceWrp.Service.Url = (string.IsNullOrEmpty(m_oCredentials.Url))
					? null
					: new Uri(m_oCredentials.Url);
				// The hash is stored only after credentials and URL are applied, so a throw above
				// makes the next call try again.
				serviceWrp.CredentialsHash = CredentialsHash;
			}

			return serviceWrp;
		}//end of function GetServiceWrp
		/// <summary>
		/// Removes the wrapper for the given thread; launchers pass the worker's ID after Join and
		/// thread procedures pass their own ID, so removing an entry that is already gone is
		/// harmless.
		/// </summary>
		internal void FreeService(int nThreadID)
		{
			ServiceWrp oServiceWrp = null;
			lock (m_mapTID2Service)
			{
				if (m_mapTID2Service.TryGetValue(nThreadID, out oServiceWrp))
					m_mapTID2Service.Remove(nThreadID);
			}
		}//end of function FreeService

		/// <summary>
		/// Returns the shared folder cache, creating it on first access and resetting it in place
		/// when it reports invalid folders.
		/// </summary>
		internal SessionFolders CachedFolders
		{
			get
			{
				if (null == m_oCachedFolders)
					m_oCachedFolders = new SessionFolders(this);
				else if (!m_oCachedFolders.IsValidFolders)
					m_oCachedFolders.ResetFolders();

				return (m_oCachedFolders);
			}//end of get
		}//end of CachedFolders

		/// <summary>
		/// Returns null unless Logged, so a credentials change hides the cached folder ID at once.
		/// </summary>
		public string ContactsFolderInnerID
		{
			get
			{
				return (Logged) ? m_loggedCache.ContactsFolderInnerID : null;
			}
		}//end of ContactsFolderInnerID
		/// <summary>
		/// Builds the serialized folder ID of the logged-in Contacts folder from its inner ID, the
		/// Contacts well-known name and MsgFolderRoot as parent; null when there is no cached ID.
		/// </summary>
		public string ContactsFolderID
		{
			get
			{
				if (!string.IsNullOrEmpty(ContactsFolderInnerID))
					return (new SessionFolderID(
							ContactsFolderInnerID,
							WellKnownFolderName.Contacts,
							WellKnownFolderName.MsgFolderRoot
							).ToString());
				return (null);
			}
		}//end of ContactsFolderID
		/// <summary>
		/// Null when no Contacts folder is known; otherwise the cached display name, or "Contacts"
		/// when none was read.
		/// </summary>
		public string ContactsFolderDisplayName
		{
			get
			{
				string sResult = null;
				if (!string.IsNullOrEmpty(ContactsFolderInnerID))
					sResult = m_loggedCache.ContactsFolderDisplayName ?? "Contacts";
				return sResult;
			}
		}//end of ContactsFolderDisplayName

		/// <summary>
		/// True only when a hash was cached and it equals the current credentials' GetHash result;
		/// an empty cached hash always means not logged.
		/// </summary>
		public bool Logged
		{
			get { return (!string.IsNullOrEmpty(m_loggedCache.CredentialsHash) && m_loggedCache.CredentialsHash == m_oCredentials.GetHash()); }
		}
		/// <summary>
		/// None is reported whenever Logged is false, whatever Mode holds in the cache.
		/// </summary>
		public enum ELoggedMode
		{
			None = 0,
			RegLoaded = 1,
			Logged = 2,
		}//end of enum ELoggedMode
		/// <summary>
		/// Combines the hash check with the stored mode, so a stale RegLoaded or Logged mode reads
		/// as None.
		/// </summary>
		public ELoggedMode LoggedMode
		{
			get { return (!Logged) ? ELoggedMode.None : m_loggedCache.Mode; }
		}//end of LoggedMode
		/// <summary>
		/// Marks the session as logged from stored values without contacting the server, binding
		/// the cache to the current credentials hash.
		/// </summary>
		internal void OnRegLoaded(string sContactsFolderInnerID, string sContactsFolderDisplayName)
		{
			m_loggedCache.CredentialsHash = m_oCredentials.GetHash();
			m_loggedCache.Mode = ELoggedMode.RegLoaded;
			m_loggedCache.ContactsFolderInnerID = sContactsFolderInnerID;
			m_loggedCache.ContactsFolderDisplayName = sContactsFolderDisplayName;
		}
		/// <summary>
		/// Caches the login for credentials hashed together with the server URL and records the
		/// Contacts folder; both folder fields are cleared first so a read failure leaves them null
		/// instead of stale.
		/// </summary>
		private void OnLogged(string sServerUrl, Folder oContactsFolder)
		{
			m_loggedCache.CredentialsHash = m_oCredentials.GetHashEx(sServerUrl);
			m_loggedCache.Mode = ELoggedMode.Logged;
			m_loggedCache.ContactsFolderInnerID = null;
			m_loggedCache.ContactsFolderDisplayName = null;
			if (null != oContactsFolder)
			{
				try
				{
					m_loggedCache.ContactsFolderInnerID = oContactsFolder.Id.UniqueId;
					m_loggedCache.ContactsFolderDisplayName = oContactsFolder.DisplayName;
				}
				catch (Exception ex)
				{
					Log.Error("Session.OnLogged", ex, "Read ContactsFolder Props");
				}
			}
		}//end of function OnLogged

		/// <summary>
		/// With a progress sink the login runs on a worker thread and can be cancelled; without one
		/// it runs synchronously on the calling thread.
		/// </summary>
		public LoginResult Login(ICardEwsProgressBase pProgress = null)
		{
			if (null == pProgress)
				return (Login());
			else
				return (LoginMT(pProgress));
		}//end of public function Login
		/// <summary>
		/// Runs Login on a new thread while pumping Windows Forms messages in 1 ms Join steps. The
		/// thread ID is read before Start so FreeService can remove the worker's service after the
		/// join, since a normal finish leaves it in the map. Returns null if the worker was aborted
		/// before storing a result.
		/// </summary>
		private LoginResult LoginMT(ICardEwsProgressBase pProgress)
		{
			LoginResult oResult = new LoginResult();

			System.Threading.Thread threadMain = new System.Threading.Thread(LoginMT_Proc);
			int nMainThreadID = threadMain.ManagedThreadId;
			TParams oParams = new TParams();
			bool bCancelling = false;
			threadMain.Start(oParams);
			while (!threadMain.Join(1))
			{
				Application.DoEvents();
				// Cancellation is checked only until the first abort; bCancelling stops repeated
				// Abort calls while the thread unwinds.
				if (!bCancelling && null != pProgress && pProgress.IsCardEwsCancelled())
				{
					Log.Info("Session.LoginMT", "Aborting");
					// Login has no cancel flag to poll, so the thread is aborted immediately,
					// without the grace period used by the transfer operations.
					threadMain.Abort();
					bCancelling = true;
				}
			}//end of while
			FreeService(nMainThreadID);
			return (null == oParams) ? null : oParams.oResult as LoginResult;
		}//end of function LoginMT
		/// <summary>
		/// Worker body for LoginMT. Login catches ThreadAbortException itself, but the runtime
		/// re-raises it at the end of that catch, so it reaches this handler, which frees the
		/// thread's service before the abort ends the thread.
		/// </summary>
		private void LoginMT_Proc(object p)
		{
			try
			{
				TParams oParams = (TParams)p;
				oParams.oResult = Login();
			}
			catch (Exception)
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function LoginMT_Proc
		/// <summary>
		/// Checks credentials on the current thread's service by binding a folder, reads the OAuth2
		/// account identity when needed, and caches the login. Exceptions are turned into a
		/// LoginResult with OK false and, for request failures, the web status and HTTP code.
		/// </summary>
		private LoginResult Login()
		{
			LoginResult oResult = new LoginResult();
			try
			{
				ExchangeService service = GetService();

				Folder ewsContacts = null;
				// Only ServiceResponseException is absorbed here; request-level failures such as
				// an HTTP 401 escape to the outer handlers and fail the login.
				try { ewsContacts = Folder.Bind(service, WellKnownFolderName.Contacts); }
				catch (ServiceResponseException)
				{ }
				if (null == ewsContacts)	// if impersonationUser credentials, then Contacts can't be bound, but MsgFolderRoot can
					Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);

				// OAuth2 credentials carry no username, so the account name and address are
				// learned by saving a post item, rebinding it to read its Sender and hard-deleting
				// it.
				if (m_oCredentials.eType == SessionCredentials.EType.OAuth2)
				{
					Log.TimingStart();
					try
					{
						PostItem postItem = new PostItem(service);
						postItem.Subject = "Contoso vCardWizard - test item";
						postItem.Save();
						postItem = PostItem.Bind(service, postItem.Id);
						m_oCredentials.OAuth2AccountName = postItem.Sender.Name;
						m_oCredentials.OAuth2AccountAddress = postItem.Sender.Address;
						postItem.Delete(DeleteMode.HardDelete);
					}
					catch (Exception exLoadProps)
					{
						Log.Error("Session.Login", exLoadProps, "ReadAccountInfo(OAuth2 only)");
						m_oCredentials.OAuth2AccountName = null;
						m_oCredentials.OAuth2AccountAddress = null;
					}
					Log.TimingEnd("Session.Login", "ReadAccountInfo(OAuth2 only)");
				}//end of if (OAuth2)

				// Full credentials pass test - call it successful logged session
				OnLogged(service.Url.ToString(), ewsContacts);
				// Only reached when binding and caching succeeded; every catch below leaves OK
				// false.
				oResult.OK = true;
			}
			catch (System.Threading.ThreadAbortException)
			{
				// The attempt was cancelled through LoginMT; the result keeps OK false and no
				// status fields.
				Log.Warning("Session.Login", "ThreadAbortException");
			}
			catch (ServiceRequestException exWebSvc)
			{
				// The web status and HTTP code are passed back to the caller; a 401 is not logged
				// as an error, because wrong credentials are an expected outcome.
				oResult.peStatus = Tools.ServiceRequestException_Status(exWebSvc);
				oResult.peResponseCode = Tools.ServiceRequestException_ResponseCode(exWebSvc);
				if (!oResult.peResponseCode.HasValue || oResult.peResponseCode.Value != System.Net.HttpStatusCode.Unauthorized)
					Log.Error("Session.Login", exWebSvc);
			}
			catch (ServiceResponseException exResponses)
			{
				Log.Error("Session.Login", exResponses);
			}
			catch (Exception exAny)
			{
				Log.Error("Session.Login", exAny);
			}

			return oResult;
		} // end of function Login

		/// <summary>
		/// With a progress sink autodiscover login runs on a worker thread and can be cancelled;
		/// without one it runs synchronously.
		/// </summary>
		public LoginResult LoginWithAutodiscover(string sEmailAddress, ICardEwsProgressBase pProgress)
		{
			if (null == pProgress)
				return LoginWithAutodiscover(sEmailAddress);
			else
				return (LoginWithAutodiscoverMT(sEmailAddress, pProgress));
		}//end of public function LoginWithAutodiscover

		/// <summary>
		/// Tries three endpoints in turn: the URL autodiscovered earlier for these credentials, the
		/// server cached in Lib for the email domain, then a full autodiscover run. The first
		/// successful Login wins and a conflicting ManualUrl is cleared. Only an exception reaches
		/// the end, where the saved AutodiscoveredUrl is cleared; a failed Login after discovery
		/// returns with the new URL still saved.
		/// </summary>
		private LoginResult LoginWithAutodiscover(string sEmailAddress)
		{
			ExchangeService service = null;
			ServiceWrp oServiceWrp = null;
			LoginResult oResult = new LoginResult();
			string sEmailDomain = null;
			string sAutodiscoverUrl = null;

			try
			{
				// The wrapper is fetched once, so the URL set below is seen by the GetService call
				// inside Login on this same thread; the hash already matches, so GetServiceWrp
				// does not reset the URL.
				oServiceWrp = GetServiceWrp();
				service = oServiceWrp.Service;

				// Proceeding with AutoDiscovered Url, optimized for repeated Credentials
				if (!string.IsNullOrEmpty(m_oCredentials.AutodiscoveredUrl))
				{
					service.Url = new Uri(m_oCredentials.AutodiscoveredUrl);
					oResult = Login();
					// If this attempt fails, oResult keeps the failed result and the next stage
					// may overwrite it.
					if (null != oResult && oResult.OK)
					{
						// Clear ManualUrl if it is not the same as AutodiscoveredUrl
						if (!string.IsNullOrEmpty(m_oCredentials.ManualUrl) && m_oCredentials.ManualUrl != m_oCredentials.AutodiscoveredUrl)
							m_oCredentials.ManualUrl = null;

						return oResult;	// (!!!)
					}
				}

				// Proceeding with Autodiscover Url cache, if domain is known (this case should solve unnecessary autodiscovery call in most cases, when different users are logging to the same server)
				sEmailDomain = Tools.GetEmailDomain(sEmailAddress);
				// For example an address in domain d makes Lib.EDomain2Server(d) supply the server
				// another user of d reached earlier, which avoids a new discovery.
				if (!string.IsNullOrEmpty(sEmailDomain))
					sAutodiscoverUrl = Lib.EDomain2Server(sEmailDomain);
				if (!string.IsNullOrEmpty(sAutodiscoverUrl))
				{
					service.Url = new Uri(sAutodiscoverUrl);
					oResult = Login();
					if (null != oResult && oResult.OK)
					{
						// A server found through the domain cache becomes this session's
						// AutodiscoveredUrl for the next repeat login.
						m_oCredentials.AutodiscoveredUrl = service.Url.ToString();
						// Clear ManualUrl if it is not the same as AutodiscoveredUrl
						if (!string.IsNullOrEmpty(m_oCredentials.ManualUrl) && m_oCredentials.ManualUrl != m_oCredentials.AutodiscoveredUrl)
							m_oCredentials.ManualUrl = null;

						return oResult;	// (!!!)
					}

					// Clears OK and the status fields from the failed cached-domain attempt before
					// full discovery runs.
					oResult = new LoginResult();	// reset result
				}

				// If AutoDiscover procedure is not succeeded with credentials, OR
				// if LOGIN is not succeeded after AutoDiscover procedure, this session has invalid Credentials...
				AutodiscoverUrl(oServiceWrp, sEmailAddress);	// ...so ServiceResponseException is expected to be caused by this AutoDiscover procedure
				// AutodiscoverUrl leaves the discovered endpoint in service.Url, which is stored
				// for later logins.
				m_oCredentials.AutodiscoveredUrl = service.Url.ToString();	// if everything's ok this time, save found Url for later usage

				// Clear ManualUrl if it is not the same as AutodiscoveredUrl
				if (!string.IsNullOrEmpty(m_oCredentials.ManualUrl) && m_oCredentials.ManualUrl != m_oCredentials.AutodiscoveredUrl)
					m_oCredentials.ManualUrl = null;

				// Cache EmailDomain->EwsServer map (if domain is known). Now keep in mind that if user changes protected Url manually, session fails, but autodiscovered url is still in cache...
				if (!string.IsNullOrEmpty(sEmailDomain))
					Lib.EDomain2Server_Set(sEmailDomain, m_oCredentials.AutodiscoveredUrl);

				oResult = Login();	// check new Url - currently, the only way to detect AutoDiscover-URL-based logged session

				return oResult;		// (!!!)
			}
            catch (System.Threading.ThreadAbortException)
            {
                // Cancellation from LoginWithAutodiscoverMT; the result reports failure.
                Log.Warning("Session.LoginWithAutodiscover", "ThreadAbortException");
            }
			catch (Microsoft.Exchange.WebServices.Data.AutodiscoverLocalException eAutodiscover)
			{
				// When the header trace saw "Unauthorized", the discovery failure is reported as
				// HTTP 401 so the caller can ask for new credentials instead of logging an error.
				if (oServiceWrp.AutodiscoverResponseHttpHeaders_bUnauthorized)
					oResult.peResponseCode = System.Net.HttpStatusCode.Unauthorized;
				else
					Log.Error("Session.LoginWithAutodiscover", eAutodiscover);
			}
			catch (Exception eAny)
			{
				Log.Error("Session.LoginWithAutodiscover", eAny);
			}

			// Only exception paths reach this line; any saved AutodiscoveredUrl is dropped so the
			// next attempt starts again from the domain cache or full discovery.
			m_oCredentials.AutodiscoveredUrl = null;
			return oResult;
		}//end of function LoginWithAutodiscover
		/// <summary>
		/// Runs EWS autodiscovery for the address with header tracing temporarily enabled, so the
		/// wrapper's Trace can detect an Unauthorized response. Previous trace settings are
		/// restored in finally, even if discovery throws.
		/// </summary>
		private void AutodiscoverUrl(ServiceWrp oServiceWrp, string sEmailAddress)
		{
			ExchangeService service = oServiceWrp.Service;
			TraceFlags? eTraceFlags = null;
			bool? bTraceEnabled = null;
			// Cleared first so only a response from this run can set it.
			oServiceWrp.AutodiscoverResponseHttpHeaders_bUnauthorized = false;

			service.Url = null;	// otherwise, weird exceptions arise from AutodiscoverUrl
			try
			{
				eTraceFlags = service.TraceFlags;
				bTraceEnabled = service.TraceEnabled;
				// Previous flags are kept only if tracing was already on; with the default
				// disabled state the mask becomes just AutodiscoverResponseHttpHeaders, so Trace
				// sees nothing else.
				service.TraceFlags = TraceFlags.AutodiscoverResponseHttpHeaders | (bTraceEnabled.Value ? eTraceFlags.Value : 0);
				service.TraceEnabled = true;
				// Redirections are accepted or refused by the static callback below; on success
				// the service's Url holds the discovered endpoint.
				service.AutodiscoverUrl(sEmailAddress, AutodiscoverUrl_Callback);
			}
			finally
			{
				// Values are restored only if they were read, so a failure before the reads leaves
				// the settings untouched.
				if (eTraceFlags.HasValue)
					service.TraceFlags = eTraceFlags.Value;
				if (bTraceEnabled.HasValue)
					service.TraceEnabled = bTraceEnabled.Value;
			}//end of try-finally
		}//end of function AutodiscoverUrl
		/// <summary>
		/// Autodiscover redirection validator: accepts a URL only when its scheme is https.
		/// Uri.Scheme is returned in lower case, so an upper-case "HTTPS" also matches, while a
		/// malformed string throws from the Uri constructor.
		/// </summary>
		private static bool AutodiscoverUrl_Callback(string redirectionUrl)
		{
			// The default for the validation callback is to reject the URL.
			bool result = false;

			Uri redirectionUri = new Uri(redirectionUrl);

			// Validate the contents of the redirection URL. In this simple validation
			// callback, the redirection URL is considered valid if it is using HTTPS
			// to encrypt the authentication credentials. 
			if (redirectionUri.Scheme == "https")
			{
				result = true;
			}
			return result;
		}//end of function AutodiscoverUrl_Callback

		/// <summary>
		/// Same threading pattern as LoginMT, with the email address carried in the params object;
		/// aborts at once on cancel and frees the worker's service after the join.
		/// </summary>
		private LoginResult LoginWithAutodiscoverMT(string sEmailAddress, ICardEwsProgressBase pProgress)
		{
			LoginResult oResult = new LoginResult();

			System.Threading.Thread threadMain = new System.Threading.Thread(LoginWithAutodiscoverMT_Proc);
			int nMainThreadID = threadMain.ManagedThreadId;
			TAutodiscoverUrlParams oParams = new TAutodiscoverUrlParams(sEmailAddress);
			bool bCancelling = false;
			threadMain.Start(oParams);
			while (!threadMain.Join(1))
			{
				Application.DoEvents();
				if (!bCancelling && null != pProgress && pProgress.IsCardEwsCancelled())
				{
					Log.Info("Session.LoginWithAutodiscoverMT", "Aborting");
					threadMain.Abort();
					bCancelling = true;
				}
			}//end of while
			FreeService(nMainThreadID);
			// Null when the worker was aborted before LoginWithAutodiscover returned.
			return oParams.oResult as LoginResult;
		}//end of function LoginWithAutodiscoverMT
		/// <summary>
		/// Worker body for LoginWithAutodiscoverMT; frees this thread's service when an exception,
		/// including a re-raised abort, escapes the login.
		/// </summary>
		private void LoginWithAutodiscoverMT_Proc(object p)
		{
			try
			{
				TAutodiscoverUrlParams oParams = (TAutodiscoverUrlParams)p;
				oParams.oResult = LoginWithAutodiscover(oParams.EmailAddress);
			}
			catch (Exception)
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function LoginWithAutodiscoverMT_Proc

		/// <summary>
		/// Result box shared between a launcher and its worker thread; the launcher reads it only
		/// after Join has returned.
		/// </summary>
		class TParams
		{
			public object oResult;
		}//end of class TParams
		/// <summary>
		/// Adds the email address the autodiscover worker needs.
		/// </summary>
		class TAutodiscoverUrlParams : TParams
		{
			public string EmailAddress;
			public TAutodiscoverUrlParams(string sEmailAddress) { EmailAddress = sEmailAddress; }
		}//end of class TAutodiscoverUrlParams


		/// <summary>
		/// Shows the modal folder picker seeded with the given folder IDs and returns its
		/// selection. The output lists are set only when the dialog returns OK; any exception is
		/// logged and reported as errUnknown with null outputs.
		/// </summary>
		public HResult PickFolders(List<string> lstInFolderID, EPickFolderFlags eFlags, IntPtr hwndParent, out List<string> lstOutFolderID, out List<string> lstOutFolderPath)
		{
			FormPickFolder oForm = null;
			HResult hrResult = HResult.errUnknown;

			lstOutFolderID = null;
			lstOutFolderPath = null;
			try
			{
				oForm = new FormPickFolder(this, eFlags, lstInFolderID);
				hrResult = oForm.ShowDialog(hwndParent);
				if (hrResult == HResult.OK)
				{
					lstOutFolderID = oForm.SelFolderIDs;
					lstOutFolderPath = oForm.SelFolderPaths;
				}
			}
			catch(Exception ex)
			{
				hrResult = HResult.errUnknown;
				Log.Error("Session.PickFolders", ex);
			}

			return hrResult;
		}//end of function PickFolders
		/// <summary>
		/// Single-folder variant of PickFolders: clears the MultiSelect flag, wraps the input ID in
		/// a one-item list and expects exactly one ID back. A missing or extra ID turns OK into
		/// errUnknown, while a path-count mismatch only asserts and leaves the path null.
		/// </summary>
		public HResult PickFolder(string sInFolderID, EPickFolderFlags eFlags, IntPtr hwndParent, out string sOutFolderID, out string sOutFolderPath)
		{
			HResult hrResult = HResult.errUnknown;
			List<string> lstInFolderID = null;
			List<string> lstOutFolderID = null;
			List<string> lstOutFolderPath = null;

			sOutFolderID = null;
			sOutFolderPath = null;

			if ((eFlags & EPickFolderFlags.MultiSelect) == EPickFolderFlags.MultiSelect)
				eFlags -= EPickFolderFlags.MultiSelect;

			if (!string.IsNullOrEmpty(sInFolderID))
			{
				lstInFolderID = new List<string>();
				lstInFolderID.Add(sInFolderID);
			}

			hrResult = PickFolders(lstInFolderID, eFlags, hwndParent, out lstOutFolderID, out lstOutFolderPath);
			if (hrResult == HResult.OK)
			{
				if (null == lstOutFolderID || lstOutFolderID.Count != 1)
				{
					Log.Assert(false, "Session.PickFolder", "404");
					return HResult.errUnknown;
				}
				sOutFolderID = lstOutFolderID[0];

				if (null == lstOutFolderPath || lstOutFolderPath.Count != 1)
					Log.Assert(false, "Session.PickFolder", "413");
				else
					sOutFolderPath = lstOutFolderPath[0];
			}

			return hrResult;
		}//end of function PickFolder

		/// <summary>
		/// Creates a subfolder under the parent whose folder class matches the item type and
		/// returns its new ID, or null on any failure. An empty folder class only asserts; the save
		/// is still attempted.
		/// </summary>
		internal FolderId CreateFolder(SessionFolderID oParentFolderID, string sFolderName, EItemType eItemType)
		{
			Log.TimingStart();

			try
			{
				Folder folder = new Folder(GetService());
				string sFolderClass = Tools.ItemType2FolderClass(eItemType);
				if (string.IsNullOrEmpty(sFolderClass))
					Log.Assert(false, "Session.CreateFolder", "ItemType");

				folder.DisplayName = sFolderName;
				folder.FolderClass = sFolderClass;
				folder.Save(oParentFolderID.ewsId);
				return folder.Id;
			}
			catch (Exception e)
			{
				Log.Error("Session.CreateFolder", e);
				return null;
			}
			finally
			{
				Log.TimingEnd1("Session.CreateFolder", "");
			}
		}//end of function CreateFolder

		/// <summary>
		/// Picks the property-load batch size from the folder size: 1000 contacts from 2500 upward,
		/// otherwise 250. For 2499 contacts batches hold 250 (10 requests); for 2500 they hold 1000
		/// (3 requests).
		/// </summary>
		private int MAX_CONTACTS_PER_LOADPROPS_REQUEST(int cMaxContacts)
		{
			int cLargeFolder = _MAX_CONTACTS_PER_LOADPROPS_REQUEST_A * _MAX_REQUESTS_A;
			if (cMaxContacts >= cLargeFolder && cLargeFolder > 0)
				return _MAX_CONTACTS_PER_LOADPROPS_REQUEST_B;
			return _MAX_CONTACTS_PER_LOADPROPS_REQUEST_A;
		}//end of function MAX_CONTACTS_PER_LOADPROPS_REQUEST

		/// <summary>
		/// Lists every contact in a folder by paging FindItems with the contact search filter,
		/// returning items with the requested properties (ID only by default). The loop always runs
		/// at least once, so the result is never null unless FindItems throws. A cancel flag seen
		/// after a page stops paging and returns the contacts found so far.
		/// </summary>
		private Collection<Contact> FindContacts(Folder oFolder, TProgressParams oProgress = null, PropertySet oPropertySet = null, int nFindPageSize = MAX_CONTACTS_PER_FIND_REQUEST)
		{
			Collection<Contact> colResult = null;
			ItemView oView = null;
			SearchFilter oFilter = null;
			FindItemsResults<Item> colResultTmp = null;
			bool bPageSizeWarned = false;

			oView = new ItemView(nFindPageSize);
			oView.PropertySet = oPropertySet ?? new PropertySet(BasePropertySet.IdOnly);
			oFilter = Tools.GetContactSearchFilter();

			int iRequest = 1;
			while (null == colResultTmp || colResultTmp.MoreAvailable)
			{
				Log.TimingStart();
				colResultTmp = oFolder.FindItems(oFilter, oView);
				// The timing label gets a request number from the second page on, e.g.
				// "Folder.FindItems2".
				Log.TimingEnd1("Session.FindContacts", "Folder.FindItems" + ((iRequest == 1) ? "" : iRequest.ToString()));

				if (null == colResult)
					colResult = new Collection<Contact>();
				foreach (Item oItem in colResultTmp)
				{
					Contact oContact = oItem as Contact;
					// Items that are not Contact objects are only asserted and left out of the
					// result.
					if (null == oContact)
						Log.Assert(false, "Session.FindContacts", "oContact != null");
					else
						colResult.Add(oContact);
				}

				if (null != oProgress)
				{
					lock (oProgress)
					{
						// Progress is updated under the shared lock so the launcher thread sees a
						// consistent count while polling.
						if (null != colResult)
							oProgress.cContacts = colResult.Count;
						if (oProgress.IsCancelled)
							break;
					}
				}

				if (colResultTmp.MoreAvailable)
				{
					// The offset normally advances by a full page; if the server returned fewer
					// items but still reports more, the step shrinks to what was returned. With
					// page 1000 and 100 returned the next offset is 100, not 1000, so no items are
					// skipped.
					int cOffsetStep = oView.PageSize;
					int cReturned = Enumerable.Count(colResultTmp);
					// Zero items with MoreAvailable keeps the full page step, so paging still
					// moves forward.
					if (cReturned == 0)
						Log.Error("Session.FindContacts", "colResultTmp.Count == 0 && colResultTmp.MoreAvailable");
					else if (cReturned < oView.PageSize)
					{
						if (!bPageSizeWarned)
						{
							Log.Warning("Session.FindContacts", string.Format("PageSize({0}) is ignored by server({2}), coz \"MoreAvailable\" & returned only {1} items.", oView.PageSize, cReturned, oFolder.Service.Url));
							bPageSizeWarned = true;
						}
						cOffsetStep = cReturned;
					}
					oView.Offset += cOffsetStep;
				}
				iRequest++;
			}//end of while

			return colResult;
		}//end of function FindContacts

		/// <summary>
		/// Loads the given property set (the standard contact set if none) for a batch of contacts
		/// in one LoadPropertiesForItems call, then fetches all contact photos in one
		/// GetAttachments call. Returns the input collection on full success, only the successful
		/// contacts otherwise, or null when cancelled. ExportFolder counts the size difference as
		/// errors.
		/// </summary>
		private Collection<Contact> LoadContactsProps(ExchangeService oService, Collection<Contact> colContacts2Load, TProgressParams oProgress = null, PropertySet oPropertySet = null, bool bLoadPhotos = true)
		{
			Collection<Contact> colResult = null;
			ServiceResponseCollection<ServiceResponse> colResponses = null;
			ServiceResponseCollection<GetAttachmentResponse> colAttachmentResponses = null;

			if (null == oPropertySet)
				oPropertySet = Tools.GetContactPropertySet();
			// HasPicture is added when photos are wanted, unless the set's base is
			// FirstClassProperties.
			if (bLoadPhotos && oPropertySet.BasePropertySet != BasePropertySet.FirstClassProperties)
			{
				// ReferenceEquals against the schema definition avoids adding HasPicture twice.
				if (oPropertySet.FirstOrDefault(pr => object.ReferenceEquals(pr, ContactSchema.HasPicture)) == null)
					oPropertySet.Add(ContactSchema.HasPicture);
			}

			Log.TimingStart();
			colResponses = oService.LoadPropertiesForItems(colContacts2Load, oPropertySet);
			Log.TimingEnd1("Session.LoadContactsProps", "LoadPropertiesForItems");

			if (null != oProgress)
			{
				lock (oProgress)
				{
					if (oProgress.IsCancelled)
						return null;
				}
			}

			if (colResponses.OverallResult == ServiceResult.Success)
				colResult = colContacts2Load;
			else
			{
				colResult = new Collection<Contact>();
				// Responses are matched to contacts by position, so counts must agree for index ii
				// to point at the right contact.
				Log.Assert(colResponses.Count == colContacts2Load.Count, "Session.LoadContactsProps", "LoadPropertiesForItems.Responses.Count");
				for (int ii = 0; ii < colResponses.Count; ii++)
				{
					ServiceResponse oResponse = colResponses[ii];
					if (oResponse.Result != ServiceResult.Success)
						Log.Error("Session.LoadContactsProps" + string.Format(".LoadPropertiesForItems[{0}]", ii), (int)oResponse.ErrorCode, oResponse.ErrorCode.ToString() + "\n" + oResponse.ErrorMessage);
					else
						colResult.Add(colContacts2Load[ii]);
				}
			}

			if (bLoadPhotos && null != colResult && colResult.Count > 0)
			{
				Collection<Attachment> colAttachments = null;
				// Contacts whose picture lookup throws are treated as having no photo; only
				// attachments actually found go into the batch.
				foreach (Contact oContact in colResult)
				{
					FileAttachment oPhoto = null;
					try
					{
						oPhoto = oContact.GetContactPictureAttachment();
					}
					catch
					{
					}
					if (null != oPhoto)
					{
						if (null == colAttachments)
							colAttachments = new Collection<Attachment>();
						colAttachments.Add(oPhoto);
					}
				}

				if (null != colAttachments && colAttachments.Count > 0)
				{
					Log.TimingStart();
					// Loads content for all collected photo attachments in one request;
					// ExportContact later reads it from each attachment.
					colAttachmentResponses = oService.GetAttachments(colAttachments.ToArray(), null, null);
					Log.TimingEnd1("Session.LoadContactsProps", string.Format("GetAttachments({0})", colAttachments.Count));

					if (null != oProgress)
					{
						lock (oProgress)
						{
							if (oProgress.IsCancelled)
								return null;
						}
					}

					// Failed photo loads are only warnings; the contact stays in the result and is
					// exported without a photo.
					if (colAttachmentResponses.OverallResult != ServiceResult.Success)
					{
						Log.Assert(colAttachmentResponses.Count == colAttachments.Count, "Session.LoadContactsProps", "GetAttachments.Responses.Count");
						for (int ii = 0; ii < colAttachmentResponses.Count; ii++)
						{
							GetAttachmentResponse oResponse = colAttachmentResponses[ii];
							if (oResponse.Result != ServiceResult.Success)
								Log.Warning("Session.LoadContactsProps" + string.Format(".GetAttachments[{0}]", ii), oResponse.ErrorCode.ToString() + "\n" + oResponse.ErrorMessage);
						}
					}
				}
			}

			return colResult;
		}//end of function LoadContactsProps

		/// <summary>
		/// Deletes one item through the batch API and returns true only when its response reports
		/// NoError; an exception leaves the error unset, so the result is false.
		/// </summary>
		private bool DeleteItem(ExchangeService oService, ItemId id, DeleteMode mode)
		{
			ServiceError? eError = null;
			List<ItemId> lstItemId = new List<ItemId>();
			ServiceResponseCollection<ServiceResponse> eResults = null;
			try
			{
				lstItemId.Add(id);
				eResults = oService.DeleteItems(lstItemId, mode, null, null);
				eError = eResults[0].ErrorCode;
				if (eError.Value != ServiceError.NoError)
					Log.Error("Session.DeleteItem", (int)eResults[0].ErrorCode, eResults[0].ErrorMessage);
			}
			catch (Exception ex)
			{
				Log.Error("Session.DeleteItem.DeleteServerContact", ex);
			}
			return eError.HasValue && eError.Value == ServiceError.NoError;
		}//end of function DeleteItem

		/// <summary>
		/// Releases a card converter wrapper via Marshal.ReleaseComObject; null is skipped and any
		/// exception is logged and swallowed.
		/// </summary>
		private void ReleaseComObject(object obj)
		{
			try
			{
				if (null != obj)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
			}
			catch (Exception e)
			{
				Log.Error("Session.ReleaseComObject", e);
			}
		}//end of function ReleaseComObject

		/// <summary>
		/// Counts the contacts in a serialized folder ID, on the calling thread or, with a progress
		/// sink, on a cancellable worker. The count is 0 and the result errUnknown unless the
		/// worker gets far enough to set them.
		/// </summary>
		public HResult CountFolderContacts(string sFolderID, out int cFoundContacts, ICardEwsProgressBase oProgress = null)
		{
			bool bMultiThreaded = (oProgress != null);
			TCountContactsParams p = new TCountContactsParams();
			p.sFolderID = sFolderID;
			p.cFoundContacts = 0;
			p.progress = new TProgressParams();

			if (!bMultiThreaded)
				CountFolderContacts(p);
			else
				CountFolderContactsMT(p, oProgress);

			cFoundContacts = p.cFoundContacts;
			return p.hrResult;
		}//end of function CountFolderContacts
		/// <summary>
		/// Runs the count on a worker while pumping messages. The first cancel from the sink sets
		/// the shared flag for FindContacts to notice; if the worker still runs
		/// CANCEL_TRANSFER_TIMEOUT ms later it is aborted once. For example, cancel at tick 1000
		/// leads to an abort on the first poll after tick 21000.
		/// </summary>
		private void CountFolderContactsMT(TCountContactsParams p, ICardEwsProgressBase oProgress)
		{
			System.Threading.Thread threadMain = new System.Threading.Thread(CountFolderContactsMT_ThreadProc);
			int? nCancellationTimeoutStarted = null;
			int? nCancellationTimeoutExceeded = null;
			Log.TimingStart();
			threadMain.Start(p);
			while (!threadMain.Join(1))
			{
				Application.DoEvents();
				if (null != oProgress && !nCancellationTimeoutExceeded.HasValue)
				{
					if (nCancellationTimeoutStarted.HasValue)
					{
						if (Environment.TickCount - nCancellationTimeoutStarted.Value > CANCEL_TRANSFER_TIMEOUT)
						{
							Log.Info("Session.CountFolderContactsMT", "Aborting");
							threadMain.Abort();
							nCancellationTimeoutExceeded = Environment.TickCount;
						}
					}
					else if (oProgress.IsCardEwsCancelled())
					{
						Log.Info("Session.CountFolderContactsMT", "Cancelling");
						nCancellationTimeoutStarted = Environment.TickCount;
						lock (p.progress)
						{
							p.progress.IsCancelled = true;
						}
					}
				}
			}//end of while
			Log.TimingEnd1("Session.CountFolderContactsMT", "");
		}//end of function CountFolderContactsMT
		/// <summary>
		/// Worker body for the threaded count; aborts are expected, other escaped exceptions are
		/// logged, and the thread's service is always freed.
		/// </summary>
		private void CountFolderContactsMT_ThreadProc(object p)
		{
			try
			{
				CountFolderContacts((TCountContactsParams)p);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
			}
			catch (Exception e)
			{
				Log.Error("Session.CountFolderContactsMT_ThreadProc", e);
			}
			finally
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function CountFolderContactsMT_ThreadProc
		/// <summary>
		/// Parses the serialized folder ID, preferring the explicit ID and otherwise the well-known
		/// name, binds the folder and counts its contacts via FindContacts. Cancel between steps
		/// gives Cancel, an abort gives Abort, HTTP 401 gives errUnauthorized and any other error
		/// errUnknown.
		/// </summary>
		private void CountFolderContacts(TCountContactsParams p)
		{
			SessionFolderID oFolderID = null;
			FolderId ewsFolderID = null;
			Folder ewsFolder = null;
			Collection<Contact> colContacts = null;
			try
			{
				int cContacts = 0;
				oFolderID = SessionFolderID.FromString(p.sFolderID);
				if (null == oFolderID)
					throw new Exception("Invalid argument (sFolderID)!");

				ExchangeService exchangeService = GetService();
				if (!string.IsNullOrEmpty(oFolderID.id))
					ewsFolderID = new FolderId(oFolderID.id);
				else if (oFolderID.KnownName.HasValue)
					ewsFolderID = new FolderId(oFolderID.KnownName.Value);
				else
					throw new Exception("Invalid argument (sFolderID)!");

				Log.TimingStart();
				ewsFolder = Folder.Bind(exchangeService, ewsFolderID);
				Log.TimingEnd1("Session.CountFolderContacts", "Folder.Bind");

				lock (p.progress)
				{
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}

				// Reuses the full contact listing, so counting costs one FindItems request per
				// page of 1000.
				colContacts = FindContacts(ewsFolder, p.progress, null, MAX_CONTACTS_PER_FIND_REQUEST);
				cContacts = (null == colContacts) ? 0 : colContacts.Count;
				Log.InfoFormat1("Session.CountFolderContacts", "Found {0} contacts", cContacts);

				// Publishes the count before checking cancel, so a cancelled run still reports
				// what was found.
				lock (p.progress)
				{
					p.cFoundContacts = cContacts;
					p.progress.cContacts = cContacts;
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}

				p.hrResult = HResult.OK;
			}
			catch (System.Threading.ThreadAbortException)
			{
				p.hrResult = HResult.Abort;
			}
			catch (Exception eCount)
			{
				// A 401 from the server is mapped to errUnauthorized without logging; other
				// failures are logged as unknown errors.
				ServiceRequestException exWebSvc = eCount as ServiceRequestException;
				System.Net.HttpStatusCode? eResponseCode = (null != exWebSvc) ? Tools.ServiceRequestException_ResponseCode(exWebSvc) : (System.Net.HttpStatusCode?)null;
				if (eResponseCode.HasValue && eResponseCode.Value == System.Net.HttpStatusCode.Unauthorized)
					p.hrResult = HResult.errUnauthorized;
				else
				{
					p.hrResult = HResult.errUnknown;
					Log.Error("Session.CountFolderContacts", eCount);
				}
			}
		}//end of function CountFolderContacts

		/// <summary>
		/// Exports a folder's contacts as one concatenated vCard buffer, with card version and
		/// encoding passed through to ExportContact. Runs synchronously or, with a progress sink,
		/// on a cancellable worker. Cards are null when nothing was exported, and the counts come
		/// from the shared progress object.
		/// </summary>
		public HResult ExportFolder(string sFolderID, out byte[] arExportedCards, out int cStatsExported, out int cStatsSkipped, out int cStatsErrors, string[] arItemID2Export = null, int cMaxContacts = 0, double fCardVersion = 3.0, int nEncodingCP = 65001, string sEncodingIsoName = "utf-8", ICardEwsProgress oProgress = null)
		{
			bool bMultiThreaded = (oProgress != null);
			TExportFolderParams p = new TExportFolderParams();
			p.sFolderID = sFolderID;
			p.arItemID2Export = arItemID2Export;
			p.cMaxContacts = cMaxContacts;
			p.fCardVersion = fCardVersion;
			p.nEncodingCP = nEncodingCP;
			p.sEncodingIsoName = sEncodingIsoName;
			p.progress = new TProgressParams();

			if (!bMultiThreaded)
				ExportFolder(p, false, null);
			else
				ExportFolderMT(p, oProgress);

			// mapResultCards stays null unless the export ran to completion, so a cancelled or
			// failed export yields no cards.
			arExportedCards = (null == p.mapResultCards || p.mapResultCards.Count == 0) ? null : Tools.ConcatCards(Log, p.mapResultCards.Values);
			cStatsExported = p.progress.cStatsSuccess;
			cStatsSkipped = p.progress.cStatsSkippedAll;
			cStatsErrors = p.progress.cStatsErrors;
			return p.hrResult;
		}//end of function ExportFolder
		/// <summary>
		/// Runs the export on a worker and, besides the two-phase cancel used by the count,
		/// forwards progress. Six counters are compared with a snapshot under the lock and the sink
		/// is called only on change, outside the lock. A final report after the join delivers the
		/// end state even if the last change fell between polls.
		/// </summary>
		private void ExportFolderMT(TExportFolderParams p, ICardEwsProgress oProgress)
		{
			System.Threading.Thread threadMain = new System.Threading.Thread(ExportFolderMT_ThreadProc);
			int? nCancellationTimeoutStarted = null;
			int? nCancellationTimeoutExceeded = null;
			TProgressParams old_progress_data = new TProgressParams();
			Log.TimingStart();
			threadMain.Start(p);
			while (!threadMain.Join(1))
			{
				bool bChanged = false;
				Application.DoEvents();

				if (null != oProgress)
				{
					if (!nCancellationTimeoutExceeded.HasValue)
					{
						if (nCancellationTimeoutStarted.HasValue)
						{
							if (Environment.TickCount - nCancellationTimeoutStarted.Value > CANCEL_TRANSFER_TIMEOUT)
							{
								Log.Info("Session.ExportFolderMT", "Aborting");
								threadMain.Abort();
								nCancellationTimeoutExceeded = Environment.TickCount;
							}
						}
						else if (oProgress.IsCardEwsCancelled())
						{
							Log.Info("Session.ExportFolderMT", "Cancelling");
							nCancellationTimeoutStarted = Environment.TickCount;
							lock (p.progress)
							{
								p.progress.IsCancelled = true;
							}
						}
					}//end of (NOT cancellation TIMEOUT EXCEEDED)

					lock (p.progress)
					{
						if (old_progress_data.iContact != p.progress.iContact
								|| old_progress_data.cContacts != p.progress.cContacts
								|| old_progress_data.cStatsSuccess != p.progress.cStatsSuccess
								|| old_progress_data.cStatsSkippedAll != p.progress.cStatsSkippedAll
								|| old_progress_data.cStatsSkippedDups != p.progress.cStatsSkippedDups
								|| old_progress_data.cStatsErrors != p.progress.cStatsErrors
								)
						{
							old_progress_data.iContact = p.progress.iContact;
							old_progress_data.cContacts = p.progress.cContacts;
							old_progress_data.cStatsSuccess = p.progress.cStatsSuccess;
							old_progress_data.cStatsSkippedAll = p.progress.cStatsSkippedAll;
							old_progress_data.cStatsSkippedDups = p.progress.cStatsSkippedDups;
							old_progress_data.cStatsErrors = p.progress.cStatsErrors;
							bChanged = true;
						}
					}
					// The callback runs outside the lock so a slow sink never blocks the worker
					// waiting to update counters.
					if (bChanged)
						oProgress.OnCardEwsProgress(old_progress_data.iContact, old_progress_data.cContacts, old_progress_data.cStatsSuccess, old_progress_data.cStatsSkippedAll, old_progress_data.cStatsErrors);
				}//end of (progress available)
			}//end of while

			// The sink receives five counters; the duplicate-skip count is compared but not passed
			// on.
			if (null != oProgress)
			{
				oProgress.OnCardEwsProgress(p.progress.iContact, p.progress.cContacts, p.progress.cStatsSuccess, p.progress.cStatsSkippedAll, p.progress.cStatsErrors);
				Application.DoEvents();
			}

			Log.TimingEnd1("Session.ExportFolderMT", "");
		}//end of function ExportFolderMT
		/// <summary>
		/// Worker body for the threaded export; aborts are expected, other escaped exceptions are
		/// logged, and the thread's service is always freed.
		/// </summary>
		private void ExportFolderMT_ThreadProc(object p)
		{
			try
			{
				ExportFolder((TExportFolderParams)p, false, null);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
			}
			catch (Exception e)
			{
				Log.Error("Session.ExportFolderMT_ThreadProc", e);
			}
			finally
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function ExportFolderMT_ThreadProc
		/// <summary>
		/// Core export: resets progress, binds the folder, lists contacts, loads properties in
		/// batches and turns each contact into a card keyed by item ID. With bExport4DR it loads
		/// only the short property set without photos and builds minimal cards, which ImportFolder
		/// uses for server-side comparison. A supplied converter is used but not released here.
		/// </summary>
		private void ExportFolder(TExportFolderParams p, bool bExport4DR = false, CardConverter4Team.CardConverter oConverter_ = null)
		{
			int cItemID2Export = (null == p.arItemID2Export) ? 0 : p.arItemID2Export.Length;
			CardConverter4Team.CardConverter oCardConverter = null;
			CardConverter4Team.CardContact oCardContact = null;
			SessionFolderID oFolderID = null;
			FolderId ewsFolderID = null;
			ExchangeService exchangeService = null;
			Folder ewsFolder = null;
			Collection<Contact> colContacts = null;

			// 1) reset progress data
			lock (p.progress)
			{
				p.progress.iContact = 0;
				p.progress.cContacts = 0;
				p.progress.cStatsSuccess = 0;
				p.progress.cStatsSkippedAll = 0;
				p.progress.cStatsSkippedDups = 0;
				p.progress.cStatsErrors = 0;
			}
			// Cleared before work starts so callers see null unless this run completes.
			p.mapResultCards = null;
			try
			{
				Dictionary<string, byte[]> mapResultCards = new Dictionary<string, byte[]>();
				int cContacts = 0;
				int cContactsPerRequest = 0;
				int cRequests = 0;
				int cRequestsDone = 0;
				bool bMaxReached = false;

				oFolderID = SessionFolderID.FromString(p.sFolderID);
				if (null == oFolderID)
					throw new Exception("Invalid argument (sFolderID)!");
				// Export by item IDs is refused; only whole-folder export is accepted.
				if (cItemID2Export != 0)
					throw new Exception("Export contacts from folder by IDs is not implemented!");

				if (null != oConverter_)
					oCardConverter = oConverter_;
				else
				{
					oCardConverter = new CardConverter4Team.CardConverter();
					// Type.Missing stands in for the supplementary encoding file when Lib names
					// none.
					oCardConverter.InitEx(m_lib.PRODUCT_SHORT_NAME, (string.IsNullOrEmpty(m_lib.SupEncFilename)) ? Type.Missing : (object)m_lib.SupEncFilename, m_lib.VCARD_PROGID, true, "ZallaVo.CardConverter4Team.Export");
				}
				// One card object is reused for every contact; each export call clears it before
				// filling.
				oCardContact = oCardConverter.CreateCardContact();

				lock (p.progress)
				{
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}

				// 2) get Ews folder
				exchangeService = GetService();
				if (!string.IsNullOrEmpty(oFolderID.id))
					ewsFolderID = new FolderId(oFolderID.id);
				else if (oFolderID.KnownName.HasValue)
					ewsFolderID = new FolderId(oFolderID.KnownName.Value);
				else
					throw new Exception("Invalid argument (sFolderID)!");

				Log.TimingStart();
				ewsFolder = Folder.Bind(exchangeService, ewsFolderID);
				Log.TimingEnd1("Session.ExportFolder", "Folder.Bind");

				lock (p.progress)
				{
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}

				// 3) find contacts
				colContacts = FindContacts(ewsFolder, p.progress, null, MAX_CONTACTS_PER_FIND_REQUEST);
				cContacts = (null == colContacts) ? 0 : colContacts.Count;
				Log.InfoFormat1("Session.ExportFolder", "Found {0} contacts", cContacts);

				// The total is published before the cancel check so progress shows the folder size
				// even when cancelled.
				lock (p.progress)
				{
					p.progress.cContacts = cContacts;
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}

				// 4) split contacts into load requests
				int cMaxPerRequest = MAX_CONTACTS_PER_LOADPROPS_REQUEST(cContacts);
				// Without a limit the batch is the smaller of the batch size and the folder size:
				// 3000 contacts give batches of 1000, and 40 contacts one batch of 40.
				cContactsPerRequest = (cMaxPerRequest <= 0) ? cContacts : ((cContacts > cMaxPerRequest) ? cMaxPerRequest : cContacts);
				// With a limit, twice the limit is loaded per request, capped by the batch size
				// and the folder size, so some failed exports in a batch still leave enough to
				// reach the limit. Limit 10 in a 3000-contact folder gives batches of 20.
				if (p.cMaxContacts > 0)
				{
					cContactsPerRequest = p.cMaxContacts * 2;
					if (cMaxPerRequest > 0 && cContactsPerRequest > cMaxPerRequest)
						cContactsPerRequest = cMaxPerRequest;
					if (cContactsPerRequest > cContacts)
						cContactsPerRequest = cContacts;
				}
				// Ceiling division: 3000 contacts in batches of 1000 give 3 requests, 2501 give 3.
				// An empty folder gives 0 requests and avoids dividing by a zero batch size.
				cRequests = (cContacts == 0) ? 0 : (cContacts + cContactsPerRequest - 1) / cContactsPerRequest;

				// 5) load props & export contacts
				Log.TimingStart();
				for (int iRequest = 0; iRequest < cRequests && !bMaxReached; iRequest++)
				{
					Collection<Contact> colRequestContacts = null;
					int cRequested = 0;
					int cLoaded = 0;

					// A single request reuses the found collection instead of copying it.
					if (cRequests == 1)
						colRequestContacts = colContacts;
					else
					{
						// Slices the found list by position, e.g. request 2 of batches of 1000
						// covers items 2000 to 2999, with the last slice cut at the folder size.
						int iFrom = iRequest * cContactsPerRequest;
						int iTo = (iFrom + cContactsPerRequest < cContacts) ? iFrom + cContactsPerRequest : cContacts;
						colRequestContacts = new Collection<Contact>();
						for (int ii = iFrom; ii < iTo; ii++)
							colRequestContacts.Add(colContacts[ii]);
					}

					cRequested = colRequestContacts.Count;
					colRequestContacts = LoadContactsProps(exchangeService, colRequestContacts, p.progress, (!bExport4DR) ? Tools.GetContactPropertySet() : GetContactPropertySet4DR(), !bExport4DR);

					lock (p.progress)
					{
						if (p.progress.IsCancelled)
						{
							p.hrResult = HResult.Cancel;
							return;	// BREAK
						}
					}

					cRequestsDone++;
					cLoaded = (null == colRequestContacts) ? 0 : colRequestContacts.Count;
					// Contacts whose properties failed to load count as errors and are moved past
					// in the progress index.
					if (cRequested != cLoaded)
					{
						lock (p.progress)
						{
							p.progress.cStatsErrors += cRequested - cLoaded;
							p.progress.iContact += cRequested - cLoaded;
							if (p.progress.IsCancelled)
							{
								p.hrResult = HResult.Cancel;
								return;	// BREAK
							}
						}
					}

					for (int iLoaded = 0; iLoaded < cLoaded; iLoaded++)
					{
						byte[] arCard = (!bExport4DR)
							? ExportContact(colRequestContacts[iLoaded], oCardContact, p.fCardVersion, p.nEncodingCP, p.sEncodingIsoName)
							: ExportContact4DR(colRequestContacts[iLoaded], oCardContact);
						bool bExported = (null != arCard);
						// Keyed by the item's unique ID; a repeated ID would make Dictionary.Add
						// throw and end the export in the catch below.
						if (null != arCard)
							mapResultCards.Add(colRequestContacts[iLoaded].Id.UniqueId, arCard);

						lock (p.progress)
						{
							p.progress.iContact++;
							if (bExported)
								p.progress.cStatsSuccess++;
							else
								p.progress.cStatsErrors++;

							// Breaking here ends only the inner loop; bMaxReached stops the outer
							// request loop as well.
							if (p.cMaxContacts > 0 && p.progress.cStatsSuccess >= p.cMaxContacts)
							{
								bMaxReached = true;
								break;
							}
							if (p.progress.IsCancelled)
							{
								p.hrResult = HResult.Cancel;
								return;	// BREAK
							}
						}
					}//end for loaded contacts
				}//end for requests
				Log.TimingEnd1("Session.ExportFolder", "LoadProps & Export Contacts - " + cRequestsDone.ToString() + " requests");

				p.mapResultCards = mapResultCards;
				Log.InfoFormat("Session.ExportFolder", "Exported {0} contacts", mapResultCards.Count);

				lock (p.progress)
				{
					// Final normalization: progress is set to complete and everything neither
					// exported nor failed counts as skipped. With 100 found, the limit reached at
					// 10 successes and 2 errors, 88 are skipped; a negative result is asserted and
					// clamped to 0.
					p.progress.iContact = p.progress.cContacts;
					p.progress.cStatsSkippedAll = p.progress.cContacts - p.progress.cStatsSuccess - p.progress.cStatsErrors;
					if (p.progress.cStatsSkippedAll < 0)
					{
						Log.Assert(false, "Session.ExportFolder", "ProgressNormalization");
						p.progress.cStatsSkippedAll = 0;
					}
				}

				p.hrResult = HResult.OK;
			}//end of try
			catch (System.Threading.ThreadAbortException)
			{
				p.hrResult = HResult.Abort;
			}
			catch (Exception eExport)
			{
				ServiceRequestException exWebSvc = eExport as ServiceRequestException;
				System.Net.HttpStatusCode? eResponseCode = (null != exWebSvc) ? Tools.ServiceRequestException_ResponseCode(exWebSvc) : (System.Net.HttpStatusCode?)null;
				if (eResponseCode.HasValue && eResponseCode.Value == System.Net.HttpStatusCode.Unauthorized)
					p.hrResult = HResult.errUnauthorized;
				else
				{
					p.hrResult = HResult.errUnknown;
					Log.Error("Session.ExportFolder", eExport);
				}

				try
				{
					lock (p.progress)
					{
						// After a fatal error, an empty or unreached listing reports a single
						// error; otherwise every found contact is reported as failed and nothing
						// as exported.
						if (p.progress.cContacts == 0)
							p.progress.cStatsErrors = 1;
						else
						{
							p.progress.iContact = p.progress.cContacts;
							p.progress.cStatsSkippedAll = 0;
							p.progress.cStatsSkippedDups = 0;
							p.progress.cStatsSuccess = 0;
							p.progress.cStatsErrors = p.progress.cContacts;
						}
					}
				}
				catch (Exception eStats)
				{
					Log.Error("Session.ExportFolder", eStats, "UpdateStatsOnFatalError");
				}
			}
			finally
			{
				// The card object is always released; the converter only when this call created
				// it, since ImportFolder still needs a converter it passed in.
				if (null != oCardContact)
				{
					ReleaseComObject(oCardContact);
					oCardContact = null;
				}
				if (null != oCardConverter)
				{
					if (null == oConverter_)
						ReleaseComObject(oCardConverter);
					oCardConverter = null;
				}
			}//end of try-catch-finally
		}//end of function ExportFolder

		/// <summary>
		/// Turns one loaded contact into vCard bytes: reads extended properties with empty
		/// defaults, fills the reused card object field by field and generates the card in the
		/// requested version and encoding. Any exception is logged and gives null, which
		/// ExportFolder counts as an error.
		/// </summary>
		private byte[] ExportContact(Contact oContact, CardConverter4Team.CardContact oCardContact, double fCardVersion = 3.0, int nEncodingCP = 65001, string sEncodingIsoName = "utf-8")
		{
			byte[] arResult = null;
			// Categories are joined with the current culture's list separator; InitContact splits
			// on the same separator, so a round trip depends on the culture being the same.
			string sListSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

			try
			{
				// 1) read extended props ======================================================================
				ExtendedProperty oPropTitle = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prTitle);
				string sTitle = (null == oPropTitle) ? string.Empty : (string)oPropTitle.Value;
				ExtendedProperty oPropBirthday = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prBirthdayUtc);
				// Birthday and anniversary are read as UTC extended properties and converted to
				// local time; InitContact converts back with ToUniversalTime.
				DateTime? dtBirthday = (null == oPropBirthday) ? (DateTime?)null : ((DateTime)oPropBirthday.Value).ToLocalTime();
				ExtendedProperty oPropBusinessHomePage = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prBusinessHomePage);
				string sBusinessHomePage = (null == oPropBusinessHomePage) ? string.Empty : (string)oPropBusinessHomePage.Value;
				ExtendedProperty oPropPersonalHomePage = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prPersonalHomePage);
				string sPersonalHomePage = (null == oPropPersonalHomePage) ? string.Empty : (string)oPropPersonalHomePage.Value;
				ExtendedProperty oPropAnniversary = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prAnniversaryUtc);
				DateTime? dtAnniversary = (null == oPropAnniversary) ? (DateTime?)null : ((DateTime)oPropAnniversary.Value).ToLocalTime();
				ExtendedProperty oPropFreeBusy = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prInternetFreeBusyAddress);
				string sInternetFreeBusyAddress = (null == oPropFreeBusy) ? string.Empty : (string)oPropFreeBusy.Value;
				ExtendedProperty oPropUser1 = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prUser1);
				string sUser1 = (null == oPropUser1) ? string.Empty : (string)oPropUser1.Value;
				ExtendedProperty oPropUser2 = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prUser2);
				string sUser2 = (null == oPropUser2) ? string.Empty : (string)oPropUser2.Value;
				ExtendedProperty oPropUser3 = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prUser3);
				string sUser3 = (null == oPropUser3) ? string.Empty : (string)oPropUser3.Value;
				ExtendedProperty oPropUser4 = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prUser4);
				string sUser4 = (null == oPropUser4) ? string.Empty : (string)oPropUser4.Value;
				ExtendedProperty oPropGender = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prGender);
				short nGender = (null == oPropGender) ? (short)0 : (short)oPropGender.Value;
				ExtendedProperty oPropYomiFirstName = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prYomiFirstName);
				string sYomiFirstName = (null == oPropYomiFirstName) ? string.Empty : (string)oPropYomiFirstName.Value;
				ExtendedProperty oPropYomiLastName = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prYomiLastName);
				string sYomiLastName = (null == oPropYomiLastName) ? string.Empty : (string)oPropYomiLastName.Value;
				ExtendedProperty oPropYomiCompany = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prYomiCompany);
				string sYomiCompany = (null == oPropYomiCompany) ? string.Empty : (string)oPropYomiCompany.Value;
				ExtendedProperty oPropAccount = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prAccount);
				string sAccount = (null == oPropAccount) ? string.Empty : (string)oPropAccount.Value;
				ExtendedProperty oPropBilling = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prBillingInformation);
				string sBillingInformation = (null == oPropBilling) ? string.Empty : (string)oPropBilling.Value;
				ExtendedProperty oPropGovernmentID = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prGovernmentIDNumber);
				string sGovernmentIDNumber = (null == oPropGovernmentID) ? string.Empty : (string)oPropGovernmentID.Value;
				ExtendedProperty oPropHobby = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prHobby);
				string sHobby = (null == oPropHobby) ? string.Empty : (string)oPropHobby.Value;
				ExtendedProperty oPropKeyword = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prKeyword);
				string sKeyword = (null == oPropKeyword) ? string.Empty : (string)oPropKeyword.Value;
				ExtendedProperty oPropLocation = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prLocation);
				string sLocation = (null == oPropLocation) ? string.Empty : (string)oPropLocation.Value;
				ExtendedProperty oPropLocationEx = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prLocationEx);
				string sLocationEx = (null == oPropLocationEx) ? string.Empty : (string)oPropLocationEx.Value;
				ExtendedProperty oPropNetMeeting = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prNetMeetingNames);
				string[] arNetMeetingNames = (null == oPropNetMeeting) ? null : (string[])oPropNetMeeting.Value;
				// Only the first NetMeeting name is exported; InitContact writes a single-element
				// array back.
				string sNetMeetingName = (null == arNetMeetingNames || arNetMeetingNames.Length == 0) ? null : arNetMeetingNames[0];
				ExtendedProperty oPropOrganizationalID = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prOrganizationalIDNumber);
				string sOrganizationalIDNumber = (null == oPropOrganizationalID) ? string.Empty : (string)oPropOrganizationalID.Value;
				ExtendedProperty oPropReferredBy = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prReferredBy);
				string sReferredBy = (null == oPropReferredBy) ? string.Empty : (string)oPropReferredBy.Value;
				ExtendedProperty oPropSchool = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prSchool);
				string sSchool = (null == oPropSchool) ? string.Empty : (string)oPropSchool.Value;

				// 2) fill card contact ========================================================================
				oCardContact.Clear();
				oCardContact.FirstName = oContact.GivenName;
				oCardContact.MiddleName = oContact.MiddleName;
				oCardContact.LastName = oContact.Surname;
				oCardContact.Title = sTitle;
				oCardContact.Suffix = oContact.Generation;
				oCardContact.FormattedName = oContact.DisplayName;
				oCardContact.NickName = oContact.NickName;
				oCardContact.MaidenName = "";
				oCardContact.CompanyName = oContact.CompanyName;
				oCardContact.Department = oContact.Department;
				oCardContact.JobTitle = oContact.JobTitle;
				// The text body is converted through MessageBody's string conversion before being
				// placed in the card.
				oCardContact.Body = (string)(MessageBody)oContact.TextBody;
				oCardContact.Profession = oContact.Profession;
				if (dtBirthday.HasValue)
					oCardContact.Birthday = dtBirthday.Value;

				// addresses ------------------------------------------------------------------------------------
				if (null != oContact.PhysicalAddresses)
				{
					PhysicalAddressEntry oAddressBusiness = null;
					PhysicalAddressEntry oAddressHome = null;
					PhysicalAddressEntry oAddressOther = null;
					oContact.PhysicalAddresses.TryGetValue(PhysicalAddressKey.Business, out oAddressBusiness);
					oContact.PhysicalAddresses.TryGetValue(PhysicalAddressKey.Home, out oAddressHome);
					oContact.PhysicalAddresses.TryGetValue(PhysicalAddressKey.Other, out oAddressOther);

					if (null != oAddressBusiness)
					{
						ExtendedProperty oPropPOBox = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prBusinessAddressPostOfficeBox);
						string sPOBox = (null == oPropPOBox) ? string.Empty : (string)oPropPOBox.Value;
						// Only the business address carries the office location; home and other
						// get an empty one.
						oCardContact.AddAddress(sPOBox, oContact.OfficeLocation, oAddressBusiness.Street, oAddressBusiness.City, oAddressBusiness.State, oAddressBusiness.PostalCode, oAddressBusiness.CountryOrRegion, CardConverter4Team.EContactAddress.cntADDR_BUSINESS);
					}
					if (null != oAddressHome)
					{
						ExtendedProperty oPropPOBox = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prHomeAddressPostOfficeBox);
						string sPOBox = (null == oPropPOBox) ? string.Empty : (string)oPropPOBox.Value;
						oCardContact.AddAddress(sPOBox, string.Empty, oAddressHome.Street, oAddressHome.City, oAddressHome.State, oAddressHome.PostalCode, oAddressHome.CountryOrRegion, CardConverter4Team.EContactAddress.cntADDR_HOME);
					}
					if (null != oAddressOther)
					{
						ExtendedProperty oPropPOBox = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prOtherAddressPostOfficeBox);
						string sPOBox = (null == oPropPOBox) ? string.Empty : (string)oPropPOBox.Value;
						oCardContact.AddAddress(sPOBox, string.Empty, oAddressOther.Street, oAddressOther.City, oAddressOther.State, oAddressOther.PostalCode, oAddressOther.CountryOrRegion, CardConverter4Team.EContactAddress.cntADDR_OTHER);
					}

					// The helper checks whether the index can be read; the value itself is then
					// cast numerically between the EWS and card address enums.
					PhysicalAddressIndex? ePostalAddressIndex = Tools.SafeContact_PostalAddressIndex(oContact);
					if (ePostalAddressIndex.HasValue)
						oCardContact.SelectedMailingAddress = (CardConverter4Team.EContactAddress)oContact.PostalAddressIndex.Value;
				}

				// phones (pairs of server key and card type) ---------------------------------------------------
				if (null != oContact.PhoneNumbers)
				{
					// Flat array of pairs, server phone key then card phone type, read as [2i] and
					// [2i+1]. The second business and home numbers map to the same card types as
					// the first ones, so both appear under that type.
					int[] arPhoneMap = new int[]
					{
						(int)PhoneNumberKey.AssistantPhone,		(int)CardConverter4Team.EContactTelephone.cntTEL_ASSISTANT,
						(int)PhoneNumberKey.BusinessFax,		(int)CardConverter4Team.EContactTelephone.cntTEL_BUSINESS_FAX,
						(int)PhoneNumberKey.BusinessPhone,		(int)CardConverter4Team.EContactTelephone.cntTEL_BUSINESS,
						(int)PhoneNumberKey.BusinessPhone2,		(int)CardConverter4Team.EContactTelephone.cntTEL_BUSINESS,
						(int)PhoneNumberKey.Callback,			(int)CardConverter4Team.EContactTelephone.cntTEL_CALLBACK,
						(int)PhoneNumberKey.CarPhone,			(int)CardConverter4Team.EContactTelephone.cntTEL_CAR,
						(int)PhoneNumberKey.CompanyMainPhone,	(int)CardConverter4Team.EContactTelephone.cntTEL_COMPANY_MAIN,
						(int)PhoneNumberKey.HomeFax,			(int)CardConverter4Team.EContactTelephone.cntTEL_HOME_FAX,
						(int)PhoneNumberKey.HomePhone,			(int)CardConverter4Team.EContactTelephone.cntTEL_HOME,
						(int)PhoneNumberKey.HomePhone2,			(int)CardConverter4Team.EContactTelephone.cntTEL_HOME,
						(int)PhoneNumberKey.Isdn,				(int)CardConverter4Team.EContactTelephone.cntTEL_ISDN,
						(int)PhoneNumberKey.MobilePhone,		(int)CardConverter4Team.EContactTelephone.cntTEL_MOBILE,
						(int)PhoneNumberKey.OtherFax,			(int)CardConverter4Team.EContactTelephone.cntTEL_OTHER_FAX,
						(int)PhoneNumberKey.OtherTelephone,		(int)CardConverter4Team.EContactTelephone.cntTEL_OTHER,
						(int)PhoneNumberKey.Pager,				(int)CardConverter4Team.EContactTelephone.cntTEL_PAGER,
						(int)PhoneNumberKey.PrimaryPhone,		(int)CardConverter4Team.EContactTelephone.cntTEL_PRIMARY,
						(int)PhoneNumberKey.RadioPhone,			(int)CardConverter4Team.EContactTelephone.cntTEL_RADIO,
						(int)PhoneNumberKey.Telex,				(int)CardConverter4Team.EContactTelephone.cntTEL_TELEX,
						(int)PhoneNumberKey.TtyTddPhone,		(int)CardConverter4Team.EContactTelephone.cntTEL_TTYTDD,
					};
					// ll is the pair count, 38 / 2 = 19, so every pair is visited once.
					for (int ii = 0, ll = arPhoneMap.Length / 2; ii < ll; ii++)
					{
						string sPhone = null;
						PhoneNumberKey eKey = (PhoneNumberKey)arPhoneMap[ii * 2];
						CardConverter4Team.EContactTelephone eType = (CardConverter4Team.EContactTelephone)arPhoneMap[ii * 2 + 1];
						if (oContact.PhoneNumbers.TryGetValue(eKey, out sPhone) && !string.IsNullOrEmpty(sPhone))
							oCardContact.AddTelephone(sPhone, eType);
					}
				}

				// emails ---------------------------------------------------------------------------------------
				if (null != oContact.EmailAddresses)
				{
					EmailAddress oEmail1 = null;
					EmailAddress oEmail2 = null;
					EmailAddress oEmail3 = null;
					oContact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out oEmail1);
					oContact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress2, out oEmail2);
					oContact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress3, out oEmail3);
					// Empty addresses are skipped; a missing routing type is passed as an empty
					// string.
					if (null != oEmail1 && !string.IsNullOrEmpty(oEmail1.Address))
						oCardContact.AddEmail(oEmail1.Address, oEmail1.RoutingType ?? string.Empty);
					if (null != oEmail2 && !string.IsNullOrEmpty(oEmail2.Address))
						oCardContact.AddEmail(oEmail2.Address, oEmail2.RoutingType ?? string.Empty);
					if (null != oEmail3 && !string.IsNullOrEmpty(oEmail3.Address))
						oCardContact.AddEmail(oEmail3.Address, oEmail3.RoutingType ?? string.Empty);
				}

				if (null != oContact.ImAddresses)
				{
					string sImAddress1 = null;
					string sImAddress2 = null;
					string sImAddress3 = null;
					oContact.ImAddresses.TryGetValue(ImAddressKey.ImAddress1, out sImAddress1);
					oContact.ImAddresses.TryGetValue(ImAddressKey.ImAddress2, out sImAddress2);
					oContact.ImAddresses.TryGetValue(ImAddressKey.ImAddress3, out sImAddress3);
					if (!string.IsNullOrEmpty(sImAddress1))
						oCardContact.AddIMAddress(sImAddress1);
					if (!string.IsNullOrEmpty(sImAddress2))
						oCardContact.AddIMAddress(sImAddress2);
					if (!string.IsNullOrEmpty(sImAddress3))
						oCardContact.AddIMAddress(sImAddress3);
				}

				// categories & related names -------------------------------------------------------------------
				if (null != oContact.Categories && oContact.Categories.Count > 0)
				{
					// Empty categories are dropped while joining; with separator "," the list
					// {"A", "", "B"} becomes "A,B".
					string sCategories = string.Empty;
					foreach (string sCategory in oContact.Categories)
					{
						if (!string.IsNullOrEmpty(sCategory))
							sCategories = sCategories + ((sCategories.Length > 0) ? sListSeparator : string.Empty) + sCategory;
					}
					if (!string.IsNullOrEmpty(sCategories))
						oCardContact.Categories = sCategories;
				}

				if (!string.IsNullOrEmpty(oContact.Manager))
					oCardContact.AddRelatedName(oContact.Manager, CardConverter4Team.EContactRelatedName.cntREL_MANAGER, Type.Missing);
				if (!string.IsNullOrEmpty(oContact.AssistantName))
					oCardContact.AddRelatedName(oContact.AssistantName, CardConverter4Team.EContactRelatedName.cntREL_ASSISTANT, Type.Missing);
				if (!string.IsNullOrEmpty(oContact.SpouseName))
					oCardContact.AddRelatedName(oContact.SpouseName, CardConverter4Team.EContactRelatedName.cntREL_SPOUSE, Type.Missing);
				if (null != oContact.Children && oContact.Children.Count > 0)
				{
					foreach (string sChild in oContact.Children)
					{
						if (!string.IsNullOrEmpty(sChild))
							oCardContact.AddRelatedName(sChild, CardConverter4Team.EContactRelatedName.cntREL_CHILD, Type.Missing);
					}
				}

				// urls & dates ---------------------------------------------------------------------------------
				if (!string.IsNullOrEmpty(sBusinessHomePage))
					oCardContact.AddUrl(sBusinessHomePage, CardConverter4Team.EContactUrl.cntURL_BUSINESS);
				if (!string.IsNullOrEmpty(sPersonalHomePage))
					oCardContact.AddUrl(sPersonalHomePage, CardConverter4Team.EContactUrl.cntURL_PERSONAL);
				if (dtAnniversary.HasValue)
					oCardContact.AddAnniversaryDate(dtAnniversary.Value, Type.Missing);

				if (!string.IsNullOrEmpty(sNetMeetingName))
					oCardContact.NetMeetingNames = sNetMeetingName;
				if (!string.IsNullOrEmpty(sInternetFreeBusyAddress))
					oCardContact.InternetFreeBusyAddress = sInternetFreeBusyAddress;

				oCardContact.LastModificationTime = oContact.LastModifiedTime;
				oCardContact.User1 = sUser1;
				oCardContact.User2 = sUser2;
				oCardContact.User3 = sUser3;
				oCardContact.User4 = sUser4;
				oCardContact.Hobby = sHobby;
				oCardContact.PhoneticFirstName = sYomiFirstName;
				oCardContact.PhoneticMiddleName = "";
				oCardContact.PhoneticLastName = sYomiLastName;
				oCardContact.Account = sAccount;
				oCardContact.BillingInformation = sBillingInformation;
				oCardContact.GovernmentIDNumber = sGovernmentIDNumber;
				oCardContact.Keyword = sKeyword;
				oCardContact.Location = sLocation;
				oCardContact.LocationEx = sLocationEx;
				oCardContact.Mileage = oContact.Mileage;
				oCardContact.OrganizationalIDNumber = sOrganizationalIDNumber;
				oCardContact.ReferredBy = sReferredBy;
				oCardContact.School = sSchool;
				oCardContact.YomiCompany = sYomiCompany;
				// Sensitivity and gender are cast numerically between the EWS and card enums.
				oCardContact.Sensitivity = (CardConverter4Team.EContactSensitivity)oContact.Sensitivity;
				oCardContact.Gender = (CardConverter4Team.EContactGender)(int)nGender;

				// photo ----------------------------------------------------------------------------------------
				try
				{
					FileAttachment oPhoto = null;
					byte[] arPhoto = null;
					try
					{
						oPhoto = oContact.GetContactPictureAttachment();
					}
					catch
					{
					}
					if (null != oPhoto)
						arPhoto = oPhoto.Content;
					if (null != arPhoto && arPhoto.Length != 0)
						oCardContact.SetPhoto(arPhoto, Type.Missing);
				}
				catch (Exception exPhoto)
				{
					Log.Error("Session.ExportContact", exPhoto, "PHOTO");
				}

				// 3) generate vCard ===========================================================================
				arResult = (byte[])oCardContact.GenerateCard(fCardVersion, nEncodingCP, sEncodingIsoName);
			}//end of try
			catch (Exception ex)
			{
				Log.Error("Session.ExportContact", ex);
				arResult = null;
			}

			return arResult;
		}//end of function ExportContact

		/// <summary>
		/// Minimal property set for comparison exports: ID plus the name, title, company,
		/// department and modification-time fields that ExportContact4DR writes.
		/// </summary>
		private static PropertySet GetContactPropertySet4DR()
		{
			return new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[]
			{
				ContactSchema.GivenName,
				ContactSchema.MiddleName,
				ContactSchema.Surname,
				ContactSchema.Generation,
				Tools.prTitle,
				ContactSchema.DisplayName,
				ContactSchema.CompanyName,
				ContactSchema.Department,
				ItemSchema.LastModifiedTime
			});
		}//end of function GetContactPropertySet4DR

		/// <summary>
		/// Builds a minimal card holding only the fields of GetContactPropertySet4DR, with a fixed
		/// version and code page whatever the caller's export settings; returns null on any
		/// failure.
		/// </summary>
		private byte[] ExportContact4DR(Contact oContact, CardConverter4Team.CardContact oCardContact)
		{
			byte[] arResult = null;
			try
			{
				ExtendedProperty oPropTitle = oContact.ExtendedProperties.FirstOrDefault(pr => pr.PropertyDefinition == Tools.prTitle);
				string sTitle = (null == oPropTitle) ? string.Empty : (string)oPropTitle.Value;

				oCardContact.Clear();
				oCardContact.FirstName = oContact.GivenName;
				oCardContact.MiddleName = oContact.MiddleName;
				oCardContact.LastName = oContact.Surname;
				oCardContact.Title = sTitle;
				oCardContact.Suffix = oContact.Generation;
				oCardContact.FormattedName = oContact.DisplayName;
				oCardContact.CompanyName = oContact.CompanyName;
				oCardContact.Department = oContact.Department;
				oCardContact.LastModificationTime = oContact.LastModifiedTime;
				arResult = (byte[])oCardContact.GenerateCard(3.0, 65001, Type.Missing);
			}
			catch (Exception ex)
			{
				Log.Error("Session.ExportContact4DR", ex);
				arResult = null;
			}
			return arResult;
		}//end of function ExportContact4DR


		/// <summary>
		/// Imports vCards into a folder, always through ImportFolderMT, which also copes with a
		/// null progress sink. When eCR is nonzero the server folder is first exported for the
		/// converter's DR step. On a failing (negative) HResult the error count is recomputed from
		/// the totals and raised by one when not positive, e.g. 10 total, 10 imported, 0 skipped
		/// gives 0 and becomes 1.
		/// </summary>
		public HResult ImportFolder(string sFolderID, byte[] arCards, int eCR, out int cStatsImported, out int cStatsSkippedAll, out int cStatsSkippedDups, out int cStatsErrors, int cMaxContacts = 0, ICardEwsProgress oProgress = null)
		{
			TImportFolderParams p = new TImportFolderParams();
			p.sFolderID = sFolderID;
			p.arCards = arCards;
			p.cMaxContacts = cMaxContacts;
			p.eCR = eCR;
			p.progress = new TImportFolderParams.TImportProgressParams(p);
			p.arImportedIDs = null;
				// Created here so the import progress object's IsCancelled setter can forward the
				// flag to this export's progress.
				p.params4DRExport = new TExportFolderParams();
				p.params4DRExport.sFolderID = sFolderID;

			ImportFolderMT(p, oProgress);

			cStatsImported = p.progress.cStatsSuccess;
			cStatsSkippedAll = p.progress.cStatsSkippedAll;
			cStatsSkippedDups = p.progress.cStatsSkippedDups;
			cStatsErrors = p.progress.cStatsErrors;
			if ((int)p.hrResult < 0)	// "Failed"
			{
				cStatsErrors = p.progress.cContacts - cStatsImported - cStatsSkippedAll;
				if (cStatsErrors <= 0)
					cStatsErrors = cStatsErrors + 1;
			}
			return p.hrResult;
		}//end of function ImportFolder
		/// <summary>
		/// Runs the import worker, then waits for any extra photo-import threads it started,
		/// joining the first listed thread in 1 ms steps until the list is empty. Cancel, progress
		/// forwarding and the final report work as in ExportFolderMT, except that on timeout the
		/// main thread and every extra thread are aborted.
		/// </summary>
		private void ImportFolderMT(TImportFolderParams p, ICardEwsProgress oProgress)
		{
			System.Threading.Thread threadMain = new System.Threading.Thread(ImportFolderMT_ThreadProc);
			int nMainThreadID = threadMain.ManagedThreadId;
			int cCancellingTimeout = (oProgress == null) ? 0 : CANCEL_TRANSFER_TIMEOUT;
			int? nCancellationTimeoutStarted = null;
			int? nCancellationTimeoutExceeded = null;
			TProgressParams old_progress_data = new TProgressParams();
			Log.TimingStart();
			threadMain.Start(p);
			while (true)
			{
				if (threadMain != null)
				{
					if (threadMain.Join(1))
					{
						Log.InfoFormat1("Session.ImportFolderMT", "Main thread({0}) is finished({1})", threadMain.ManagedThreadId, threadMain.ThreadState.ToString());
						threadMain = null;
					}
				}
				else
				{
					// The list is locked because ImportFolder adds threads to it from the worker
					// while this loop removes finished ones.
					lock (p.lstExtraThreads)
					{
						if (p.lstExtraThreads.Count == 0)
							break;
						if (p.lstExtraThreads[0].Join(1))
						{
							Log.InfoFormat1("Session.ImportFolderMT", "Extra thread({0}) is finished({1})", p.lstExtraThreads[0].ManagedThreadId, p.lstExtraThreads[0].ThreadState.ToString());
							p.lstExtraThreads.RemoveAt(0);
							if (p.lstExtraThreads.Count == 0)
								break;
						}
					}//end of lstExtraThreads lock
				}

				Application.DoEvents();

				if (null != oProgress)
				{
					if (!nCancellationTimeoutExceeded.HasValue)
					{
						if (nCancellationTimeoutStarted.HasValue)
						{
							if (Environment.TickCount - nCancellationTimeoutStarted.Value > cCancellingTimeout)
							{
								if (threadMain != null)
								{
									Log.Info1("Session.ImportFolderMT", "Aborting main thread");
									threadMain.Abort();
								}
								lock (p.lstExtraThreads)
								{
									for (int ii = 0; ii < p.lstExtraThreads.Count; ii++)
									{
										Log.InfoFormat1("Session.ImportFolderMT", "Aborting extra thread({0})", p.lstExtraThreads[ii]);
										p.lstExtraThreads[ii].Abort();
									}
								}
								nCancellationTimeoutExceeded = Environment.TickCount;
							}
						}
						else if (oProgress.IsCardEwsCancelled())
						{
							Log.Info("Session.ImportFolderMT", "Cancelling");
							nCancellationTimeoutStarted = Environment.TickCount;
							// Through TImportProgressParams this also sets the cancel flag of the
							// comparison export, so an export still running inside ImportFolder
							// stops too.
							lock (p.progress)
							{
								p.progress.IsCancelled = true;
							}
						}
					}//end of (NOT cancellation TIMEOUT EXCEEDED)

					bool bChanged = false;
					lock (p.progress)
					{
						if (old_progress_data.iContact != p.progress.iContact
								|| old_progress_data.cContacts != p.progress.cContacts
								|| old_progress_data.cStatsSuccess != p.progress.cStatsSuccess
								|| old_progress_data.cStatsSkippedAll != p.progress.cStatsSkippedAll
								|| old_progress_data.cStatsSkippedDups != p.progress.cStatsSkippedDups
								|| old_progress_data.cStatsErrors != p.progress.cStatsErrors
								)
						{
							old_progress_data.iContact = p.progress.iContact;
							old_progress_data.cContacts = p.progress.cContacts;
							old_progress_data.cStatsSuccess = p.progress.cStatsSuccess;
							old_progress_data.cStatsSkippedAll = p.progress.cStatsSkippedAll;
							old_progress_data.cStatsSkippedDups = p.progress.cStatsSkippedDups;
							old_progress_data.cStatsErrors = p.progress.cStatsErrors;
							bChanged = true;
						}
					}
					if (bChanged)
						oProgress.OnCardEwsProgress(old_progress_data.iContact, old_progress_data.cContacts, old_progress_data.cStatsSuccess, old_progress_data.cStatsSkippedAll, old_progress_data.cStatsErrors);
				}//end of (progress available)
			}//end of while

			if (null != oProgress)
			{
				oProgress.OnCardEwsProgress(p.progress.iContact, p.progress.cContacts, p.progress.cStatsSuccess, p.progress.cStatsSkippedAll, p.progress.cStatsErrors);
				Application.DoEvents();
			}

			Log.TimingEnd1("Session.ImportFolderMT", "");
		}//end of function ImportFolderMT
		/// <summary>
		/// Worker body for the main import thread; aborts are expected, other escaped exceptions
		/// are logged, and the thread's service is always freed.
		/// </summary>
		private void ImportFolderMT_ThreadProc(object p)
		{
			try
			{
				ImportFolder((TImportFolderParams)p);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
			}
			catch (Exception e)
			{
				Log.Error("Session.ImportFolderMT_ThreadProc", e);
			}
			finally
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function ImportFolderMT_ThreadProc
		/// <summary>
		/// Import pipeline on the worker: parse the folder ID, load the vCards, bind the folder,
		/// optionally compare with a server export through DR, wrap every card in a
		/// SafeCardContact, apply the limit, then create no-photo contacts in packets and the rest
		/// card by card on up to two threads. Cancel is checked between stages; the converter and
		/// card collections are released in finally.
		/// </summary>
		private void ImportFolder(TImportFolderParams p)
		{
			CardConverter4Team.CardConverter oCardConverter = null;
			CardConverter4Team.Cards oCardsClient = null;
			CardConverter4Team.Cards oCardsClient2Sipped = null;
			SessionFolderID oContacts = null;
			Dictionary<string, byte[]> arServerCards = null;

			// 1) reset perforemance data ============================================================================================

			lock (p.progress)
			{
				p.progress.iContact = 0;
				p.progress.cContacts = 0;
				p.progress.cStatsSuccess = 0;
				p.progress.cStatsSkippedAll = 0;
				p.progress.cStatsSkippedDups = 0;
				p.progress.cStatsErrors = 0;
			}
			p.arImportedIDs = null;
			try
			{
				oContacts = SessionFolderID.FromString(p.sFolderID);
				if (null == oContacts)
					throw new Exception("Invalid argument (sFolderID)!");

				oCardConverter = new CardConverter4Team.CardConverter();
				oCardConverter.InitEx(m_lib.PRODUCT_SHORT_NAME, (string.IsNullOrEmpty(m_lib.SupEncFilename)) ? Type.Missing : (object)m_lib.SupEncFilename, m_lib.VCARD_PROGID, true, "ZallaVo.CardConverter4Team.Import");

				// 2a) lock progress to set IsCancelledFlag ##################################################################################################
				lock (p.progress)
				{
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}//end ##################################################################################################################################################
				// 2b) LOAD vCards from provided buffer ---------------------------------------------------------------------------------
				oCardsClient = oCardConverter.LoadMemory(p.arCards, 0, null);
				if (null == oCardsClient || oCardsClient.Count == 0)
				{
					Log.Error("Session.ImportFolder", "No vcards - invalid argument");
					return;
				}//end -----------------------------------------------------------------------------------------------------------------

				// 2c) lock progress - set "total contacts" ###################################################################################################
				lock (p.progress)
				{
					p.progress.cContacts = oCardsClient.Count;
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}//end #####################################################################################################################################

				// 2d) get Ews folder ID - we need it anyway ----------------------------------------------------------------------------
				ExchangeService exchangeService = GetService();
				// The resolved folder ID is stored in the params because the extra import threads
				// save into it too.
				if (!string.IsNullOrEmpty(oContacts.id))
					p.ewsFolderID = new FolderId(oContacts.id);
				else if (oContacts.KnownName.HasValue)
					p.ewsFolderID = new FolderId(oContacts.KnownName.Value);
				else
					throw new Exception("Invalid argument (sFolderID)!");

				Log.TimingStart();
				// Binding proves the folder exists and is reachable before any card is written.
				Folder ewsFolder = Folder.Bind(exchangeService, p.ewsFolderID);	// <<<---
				Log.TimingEnd1("Session.ImportFolder", "Folder.Bind");

				// 2d) lock progress to set IsCancelledFlag ##################################################################################################
				lock (p.progress)
				{
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						return;	// BREAK
					}
				}//end ##################################################################################################################################################

				// 3) DON'T DO THINKS WITHOUT SERVER CARDS ==============================================================================================================
				if (p.eCR != 0)
				{
					Log.Info1("Session.ImportFolder", "before ExportFolderEx");
					// Reuses this converter for a comparison export into the separate
					// params4DRExport object, whose own progress that export resets, leaving the
					// import counters untouched.
					ExportFolder(p.params4DRExport, true, oCardConverter);
					arServerCards = p.params4DRExport.mapResultCards;
					Log.Info1("Session.ImportFolder", "after  ExportFolderEx");

					// 3b) lock progress to set IsCancelledFlag ##################################################################################################
					lock (p.progress)
					{
						if (p.progress.IsCancelled)
						{
							p.hrResult = HResult.Cancel;
							return;	// BREAK
						}
					}//end ##################################################################################################################################################

					// A null map means the comparison export did not complete, so the import fails
					// rather than running DR without server cards.
					if (arServerCards == null)
						throw new Exception("ExportFolder4DR failed");
				}//end ================================================================================================================================================

				// 4) IF USER WANT DR, THEN --------------------------------------------------------------------------
				if (p.eCR != 0
					&& (((null == arServerCards) ? 0 : arServerCards.Count) + oCardsClient.Count) >= 2)
				{
					byte[] arServerCards2 = null;
					string[] arServerCards2ID = null;
					CardConverter4Team.Cards oCardsClient2Import = null;
					int cSipped = 0;

					// 4a) prepare data for DR1 -------------------------------------------------------------------------------
					if (arServerCards != null && arServerCards.Count > 0)
					{
						int iServerCard = 0;
						// Server cards and their IDs both come from one dictionary enumeration, so
						// Keys and Values line up index for index.
						arServerCards2 = Tools.ConcatCards(Log, arServerCards.Values);
						arServerCards2ID = new string[arServerCards.Count];
						foreach (KeyValuePair<string, byte[]> oServerCard in arServerCards)
							arServerCards2ID[iServerCard++] = oServerCard.Key;
					}
					// ------------------------------------------------------------------------------------------end

					// 4b) perform DR1 -------------------------------------------------------------------------------
					Log.TimingStart();
					// DR returns the client cards still to import and a second collection whose
					// tags step 5 uses as server item IDs to overwrite; cSipped is counted below
					// as skipped duplicates. The original client collection is released and
					// replaced by the cards to import.
					oCardConverter.DR(oCardsClient, arServerCards2, arServerCards2ID, (CardConverter4Team.EDRMethod)(p.eCR), out oCardsClient2Import, out oCardsClient2Sipped, out cSipped, null);
					Log.TimingEnd1("Session.ImportFolder", "CardConverter4Team.DR" + string.Format("(ClientCards = {0}, ServerCards = {1})", oCardsClient.Count, (arServerCards.Count)));
					ReleaseComObject(oCardsClient);
					oCardsClient = oCardsClient2Import;
					oCardsClient2Import = null;

					// 4c) LOCK progress_data -------------------------------------------------------------------
					lock (p.progress)
					{
						// Assigned, not added, because the index is still 0 after the reset at the
						// start.
						p.progress.iContact = cSipped;
						p.progress.cStatsSkippedAll += cSipped;
						p.progress.cStatsSkippedDups += cSipped;
						if (p.progress.IsCancelled)
						{
							p.hrResult = HResult.Cancel;
							return;	// BREAK
						}
					}//end of lock progress_data #################################
				}//end of (IF DR needed)
				 // ---------------------------------------------------------------------------------------------------

				// 5) FILTER UNREADABLE CARD CONTACTS ------------------------------------------------------
				p.lstSafeCards = new SafeCardContactSortedList();
				{
					int iCard = 0;
					int cCards = (null == oCardsClient) ? 0 : oCardsClient.Count;
					int cCardsServer2Delete = (null == oCardsClient2Sipped) ? 0 : oCardsClient2Sipped.Count;
					CardConverter4Team.CardContact oVCard = null;
					string sID4OVERWRITE = string.Empty;
					SafeCardContact oSafeCard = null;
					// One index covers both collections: with 3 import cards and 2 overwrite
					// cards, indexes 0 to 2 read the import cards and 3 and 4 read overwrite cards
					// 0 and 1.
					for (; iCard < cCards + cCardsServer2Delete; iCard++)
					{
						// 5a) Read card from 1) import cards, or (2) DR1 card to overwrite
						try
						{
							if (iCard < cCards)
								oVCard = oCardsClient.get_ItemContact(iCard);
							else
							{
								oVCard = oCardsClient2Sipped.get_ItemContact(iCard - cCards);
								// Overwrite cards come after all import cards, so the ID kept in
								// this variable never reaches a plain import card.
								sID4OVERWRITE = oCardsClient2Sipped.get_Tag(iCard - cCards);
							}
							// 5b) (for further speedup & sorting) - process card summary and conversion type into SafeCardContact class
							oSafeCard = new SafeCardContact(oVCard, sID4OVERWRITE);

							p.lstSafeCards.Add(oSafeCard);
						}
						catch (Exception e)
						{
							// A card that cannot be read or wrapped counts as one error and is
							// moved past; the loop goes on with the next card.
							Log.Error("Session.ImportFolder", e, "CreateSafeCardContact(" + iCard + ")");
							// 5c) LOCK progress_data -------------------------------------------------------------------
							lock (p.progress)
							{
								p.progress.iContact++;
								p.progress.cStatsErrors++;
							}// end of lock(progress_data) #########################
						}
						finally
						{
							// Each card object is released as soon as it has been wrapped, whether
							// or not wrapping succeeded.
							if (null != oVCard)
							{
								ReleaseComObject(oVCard);
								oVCard = null;
							}
						}//end 5 -------------------------------------------------------------------------------------------
					}//end of for cards
					Log.InfoFormat1("Session.ImportFolder", "CardsLists2Import:\n\tCards1NooPhotoToCreate.Count = {0}\n\tCards2NooPhotoToOvrwrt.Count = {1}\n\tCards3HasPhotoToCreate.Count = {2}\n\tCards4HasPhotoToOvrwrt.Count = {3}", p.lstSafeCards.Cards1NooPhotoToCreate.Count, p.lstSafeCards.Cards2NooPhotoToOvrwrt.Count, p.lstSafeCards.Cards3HasPhotoToCreate.Count, p.lstSafeCards.Cards4HasPhotoToOvrwrt.Count);
					// Release one-by-one and all at the end of scope
					if (null != oCardsClient)
					{
						ReleaseComObject(oCardsClient);
						oCardsClient = null;
					}
					if (null != oCardsClient2Sipped)
					{
						ReleaseComObject(oCardsClient2Sipped);
						oCardsClient2Sipped = null;
					}// END 5 =========================================================================================================
					
					// 7a) Apply card import/listing restrictions (for client UI performance) --------------------
					if (p.cMaxContacts > 0)
					{
						// Keeps the first cMaxContacts cards in the list's own order by removing
						// at that index repeatedly: 12 cards with limit 5 remove 7 at index 5, and
						// the 7 count as skipped.
						if (p.lstSafeCards.Count > p.cMaxContacts)
						{
							int cToRemove = p.lstSafeCards.Count - p.cMaxContacts;
							for(int ii = 0; ii < cToRemove; ii++)
								p.lstSafeCards.RemoveAt(p.cMaxContacts);

							// 7b) LOCK progress_data -------------------------------------------------------------------
							lock (p.progress)
							{
								p.progress.cStatsSkippedAll += cToRemove;
								p.progress.iContact += cToRemove;

								if (p.progress.IsCancelled)
								{
									p.hrResult = HResult.Cancel;
									return;	// BREAK
								}
							}//end of lock progress_data #################################
						}
					}//end of (p.cMaxContacts > 0)
					 // ---------------------------------------------------------------------------------------------

					// 8) CONTACTS WITH NO PHOTO =================================================================

					p.iSafeCard = 0;
					// With a limit set, packet creation is skipped and every card goes through
					// ImportContacts on a single thread.
					if (p.lstSafeCards.CountNoPhoto > 0 && p.cMaxContacts <= 0)
					{
						// 8b) WE CAN CREATE THEM BY PACKETS ---------------------------------------------------
						ImportContactsWithNoPhoto(p);

						// 8c) lock progress_data to check IsCancelledFlag -------------------------------------------------------------------
						lock (p.progress)
						{
							if (p.progress.IsCancelled)
							{
								p.hrResult = HResult.Cancel;
								return;	// BREAK
							}
						}//end of lock progress_data #################################
					}//end of contacts with no photo

					// 9) CONTACTS WITH PHOTO ====================================================================

					if (p.lstSafeCards_RestCount > 0)	// lstSafeCards, if not cancelled
					{
						// 9c) TOO LARGE to pack them 50 by 50 and load them all at the end
						//     of import, (besides, they aren't distributed equally usually)
						//     Multithread the import ------------------------------------------------------
						//     detect optimal thread count
						int cThreads = p.lstSafeCards_RestCount / IMPORT_MIN_CONTACTS_PER_THREAD;
						if (cThreads > IMPORT_MAX_THREADS_COUNT)
							cThreads = IMPORT_MAX_THREADS_COUNT;
						if (cThreads <= 0)
							cThreads = 1;
						// A limit forces a single thread.
						if (p.cMaxContacts > 0)
							cThreads = 1;

						// 9d) launch extra threads (main thread belongs to function ImportFolder)
						lock (p.lstExtraThreads)
						{
							// Thread 0 is this worker itself, so only cThreads - 1 extra threads
							// are started.
							for (int iThread = 1; iThread < cThreads; iThread++)
							{
								Log.Info1("Session.ImportFolder", "Creating extra thread to speed-up final import stage");
								System.Threading.Thread newthread = new System.Threading.Thread(ImportContacts_ThreadProc);
								newthread.Start(p);
								p.lstExtraThreads.Add(newthread);
							}//end for extra threads
						}

						// 9e) Do it in main thread too (we always need main thread and
						//     it will speedup processing and skip server processing errors)
						ImportContacts(p);

						// 9f) lock progress_data to check IsCancelledFlag -------------------------------------------------------------------
						lock (p.progress)
						{
							if (p.progress.IsCancelled)
							{
								p.hrResult = HResult.Cancel;
								return;	// BREAK
							}
						}//end of lock progress_data #################################
					}//end of contacts with photo
					 // ---------------------------------------------------------------------------------------------

					p.hrResult = HResult.OK;	// we did everything correctly
				}//end of safe cards block
				 // -----------------------------------------------------------------------------
				return;	// <<---- SUCCESS EXIT

			}//end of try
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
				p.hrResult = HResult.Abort;
			}
			catch (Exception eLoad)
			{
				ServiceRequestException exWebSvc = eLoad as ServiceRequestException;
				System.Net.HttpStatusCode? eResponseCode = (null != exWebSvc) ? Tools.ServiceRequestException_ResponseCode(exWebSvc) : (System.Net.HttpStatusCode?)null;
				if (eResponseCode.HasValue && eResponseCode.Value == System.Net.HttpStatusCode.Unauthorized)
					p.hrResult = HResult.errUnauthorized;
				else
				{
					p.hrResult = HResult.errUnknown;
					Log.Error("Session.ImportFolder", eLoad);
				}
			}
			finally
			{
				if (null != oCardsClient)
				{
					ReleaseComObject(oCardsClient);
					oCardsClient = null;
				}
				if (null != oCardsClient2Sipped)
				{
					ReleaseComObject(oCardsClient2Sipped);
					oCardsClient2Sipped = null;
				}
				// Released last, after the comparison export that borrowed it has finished.
				if (null != oCardConverter)
				{
					ReleaseComObject(oCardConverter);
					oCardConverter = null;
				}
			}//end of try-catch-finally
		}//end of function ImportFolder
		/// <summary>
		/// Worker body for extra photo-import threads; each frees its own service when done.
		/// </summary>
		private void ImportContacts_ThreadProc(object p)
		{
			try
			{
				ImportContacts((TImportFolderParams)p);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
			}
			catch (Exception e)
			{
				Log.Error("Session.ImportContacts_ThreadProc", e);
			}
			finally
			{
				FreeService(System.Threading.Thread.CurrentThread.ManagedThreadId);
			}
		}//end of function ImportContacts_ThreadProc
		/// <summary>
		/// Saves cards one at a time from the shared cursor, each with InitContact and
		/// Contact.Save, on this thread's own service. Server items to overwrite are deleted only
		/// after their replacement was saved, in batches of 10 and once more after the loop, so
		/// cancelling still flushes pending deletes.
		/// </summary>
		private void ImportContacts(TImportFolderParams p)
		{
			ExchangeService service = null;
			List<ItemId> lstOverwrite = new List<ItemId>();
			while (true)
			{

				int iLoopResult = -1;	// 0 - OK, 1 - SKIPPED, -1 - ERROR

				// 1) get next safe card to process ======================================================================================================
				int iSafeCard = -1;
				SafeCardContact oSafeCard = null;
				Contact oContact = null;

				lock (p.lstSafeCards)
				{
					if (p.iSafeCard >= p.lstSafeCards.Count)
						break;
					// The read and increment happen under one lock, so two threads never take the
					// same index.
					iSafeCard = p.iSafeCard++;
					oSafeCard = p.lstSafeCards[iSafeCard];
				}//end of lock

				// 2) get service & prepare contact ======================================================================================================
				if (null == service)
					service = GetService();
				Log.TimingStart();
				// INIT NEW CONTACT
				try
				{
					oContact = InitContact(service, oSafeCard);
					if (null == oContact)
						iLoopResult = -1;
					else
					{
						oContact.Save(p.ewsFolderID);
						iLoopResult = 0;
					}
					// Only a successful save queues the old item's ID for deletion, so a failed
					// replacement leaves the server copy in place.
					if (iLoopResult == 0 && !string.IsNullOrEmpty(oSafeCard.ID2OVERWRITE))
						lstOverwrite.Add(new ItemId(oSafeCard.ID2OVERWRITE));
				}
				catch (System.Threading.ThreadAbortException)
				{
                    // that's ok
                }
                catch (Exception eSave)
				{
					iLoopResult = -1;
					Log.Error("Session.ImportContacts.SaveContact", eSave, iSafeCard.ToString());
				}
				Log.TimingEnd("Session.ImportContacts", " Contact[" + iSafeCard + "] (Photo = " + ((oSafeCard.PhotoSize <= 0) ? " no" : "yes") + ", Overwrite = " + ((string.IsNullOrEmpty(oSafeCard.ID2OVERWRITE)) ? " no" : "yes") + ", Result = " + ((iLoopResult == 0) ? "OK" : "ERROR") + ") ");

				// Deletes are flushed every 10 overwrites to keep the request count down.
				if (lstOverwrite.Count >= 10)
				{
					DeleteItems(service, lstOverwrite);
					lstOverwrite.Clear();
				}

				// 5) send progress data =================================================================================================================
				// LOCK: SAFECARD - progressData ---------------------------------------------------------------
				lock (p.progress)
				{
					p.progress.iContact++;

					// Every card advances the index; the outcome goes to the success, skipped or
					// error counter.
					if (iLoopResult == 0)	// "OK"
						p.progress.cStatsSuccess++;
					else if (iLoopResult > 0)	//  "SKIPPED"
						p.progress.cStatsSkippedAll++;
					else	// -1, "ERROR"
						p.progress.cStatsErrors++;

					// Check for "Cancel"
					if (p.progress.IsCancelled)
					{
						p.hrResult = HResult.Cancel;
						// Ends this thread's loop; the pending overwrites are still deleted below.
						break;
					}
				}//end - LOCK: SAFECARD - progressData ---------------------------------------------------------
			}//end while cards
			if (lstOverwrite.Count > 0)
			{
				DeleteItems(service, lstOverwrite);
				lstOverwrite.Clear();
			}
		}//end of function ImportContacts
		/// <summary>
		/// Creates contacts without photos in packets of 50 with one CreateItems call each: first
		/// the new cards, then the overwrite cards, whose old server items are deleted after
		/// successful creation. Every card in a packet advances the shared cursor and the progress
		/// counters whatever its outcome.
		/// </summary>
		private void ImportContactsWithNoPhoto(TImportFolderParams p)
		{
			ExchangeService service = null;
			service = GetService();
			for (int iProcessPass = 1; iProcessPass <= 2; iProcessPass++)
			{
				List<SafeCardContact> lstSafeCards = (iProcessPass == 1) ? p.lstSafeCards.Cards1NooPhotoToCreate : p.lstSafeCards.Cards2NooPhotoToOvrwrt;
				bool bOverwrite = (iProcessPass == 2);
				for (int iSafeCard = 0; iSafeCard < lstSafeCards.Count; iSafeCard += IMPORT_MAX_CONTACTS_PER_PACKET)
				{
					int cPacketContacts = -1;
					int cResultFail = 0;
					List<Contact> oPacketContacts = null;
					List<ItemId> oPacketOverwrite = null;
					// Full packets while at least 50 remain, then the remainder: 120 cards give
					// 50, 50 and 20.
					cPacketContacts = (iSafeCard + IMPORT_MAX_CONTACTS_PER_PACKET <= lstSafeCards.Count) ? IMPORT_MAX_CONTACTS_PER_PACKET : lstSafeCards.Count - iSafeCard;

					oPacketContacts = InitContacts(service, lstSafeCards, iSafeCard, cPacketContacts, out oPacketOverwrite);
					// Cards InitContact could not convert are missing from the packet and count as
					// failures straight away.
					cResultFail = cPacketContacts - oPacketContacts.Count;

					if (oPacketContacts.Count > 0)
					{
						if (!bOverwrite)
							Log.Assert(oPacketOverwrite == null || oPacketOverwrite.Count == 0, "Session.ImportContactsWithNoPhoto", "OverwriteList1");
						else
							Log.Assert(oPacketOverwrite != null && oPacketOverwrite.Count == oPacketContacts.Count, "Session.ImportContactsWithNoPhoto", "OverwriteList2");
						try
						{
							ServiceResponseCollection<ServiceResponse> eResults = null;
							Log.TimingStart();
							eResults = service.CreateItems(oPacketContacts, p.ewsFolderID, null, null);
							Log.TimingEnd("Session.ImportContactsWithNoPhoto", "CreateItems(" + oPacketContacts.Count + ")");

							Log.Assert(eResults.Count == oPacketContacts.Count, "Session.ImportContactsWithNoPhoto", "748");
							// Walking responses backwards keeps earlier indexes valid while failed
							// entries are removed from the overwrite list, so a failed create
							// never deletes its server original.
							for (int idxResult = eResults.Count - 1; idxResult >= 0; idxResult--)
							{
								ServiceResponse oResult = eResults[idxResult];
								if (oResult.Result != ServiceResult.Success)
								{
									cResultFail++;
									if (oPacketOverwrite != null)
										if (idxResult < oPacketOverwrite.Count)
											oPacketOverwrite.RemoveAt(idxResult);
										else
											Log.Assert(false, "Session.ImportContactsWithNoPhoto", "764");
									Log.ErrorFormat("Session.ImportContactsWithNoPhoto", (int)oResult.ErrorCode, ".CreateItems.Response[?]:\n\t.ErrorCode = {1}\n\t.ErrorMessage = {2}", 0, oResult.ErrorCode.ToString(), oResult.ErrorMessage);
								}
							}
						}//end of try
						catch (System.Threading.ThreadAbortException)
						{
                        // that's ok
                    }
                    catch (Exception eSave)
						{
							// If the batch call itself throws, the whole packet counts as failed
							// and nothing is deleted.
							cResultFail = cPacketContacts;
							oPacketOverwrite = null;
							Log.Error("Session.ImportContactsWithNoPhoto", eSave, "CreateItems");
						}//end of try-catch

						int cOverwrite = (oPacketOverwrite == null) ? 0 : oPacketOverwrite.Count;
						// Null entries (cards without an overwrite ID in a mixed packet) are
						// removed before deleting, again walking backwards.
						for (int ii = cOverwrite - 1; ii >= 0; ii--)
						{
							if (oPacketOverwrite[ii] == null)
							{
								Log.Assert(false, "Session.ImportContactsWithNoPhoto", "788");
								oPacketOverwrite.RemoveAt(ii);
								cOverwrite--;
							}
						}

						if (cOverwrite > 0)
							DeleteItems(service, oPacketOverwrite);
					}//end if oPacketContacts.Count > 0

					// The cursor moves by the packet size even for failed cards, so ImportContacts
					// later starts after every no-photo card.
					p.iSafeCard += cPacketContacts;

					// LOCK: SAFECARD - progressData ---------------------------------------------------------------
					lock (p.progress)
					{
						p.progress.cStatsSuccess += cPacketContacts - cResultFail;
						p.progress.cStatsErrors += cResultFail;
						p.progress.iContact += cPacketContacts;

						// Check for "Cancel"
						if (p.progress.IsCancelled)
						{
							p.hrResult = HResult.Cancel;
							return;
						}
					}//end - LOCK: SAFECARD - progressData ---------------------------------------------------------
				}//end for(iSafeCard)
			}//end for(iProcessPass)

			// After both passes the cursor must equal the no-photo count; any drift is asserted
			// and corrected so photo import starts at the right index.
			if (p.iSafeCard != p.lstSafeCards.CountNoPhoto)
			{
				Log.Assert(false, "Session.ImportContactsWithNoPhoto", "p.iSafeCard");
				p.iSafeCard = p.lstSafeCards.CountNoPhoto;
			}
		}//end of function ImportContactsWithNoPhoto

		/// <summary>
		/// Moves the listed items to Deleted Items in one request; failed responses are logged, and
		/// exceptions are logged and swallowed so an import goes on.
		/// </summary>
		private void DeleteItems(ExchangeService oService, List<ItemId> lstItemId)
		{
			if (lstItemId == null || lstItemId.Count == 0)
				return;
			try
			{
				ServiceResponseCollection<ServiceResponse> eResults = null;
				Log.TimingStart();
				eResults = oService.DeleteItems(lstItemId, DeleteMode.MoveToDeletedItems, null, null);
				Log.TimingEnd("Session.DeleteItems", "DeleteItems(" + lstItemId.Count + ")");

				Log.Assert(eResults.Count == lstItemId.Count, "Session.DeleteItems", "866");
				for (int ii = 0; ii < eResults.Count; ii++)
				{
					ServiceResponse oResult = eResults[ii];
					if (oResult.Result != ServiceResult.Success)
					{
						Log.ErrorFormat("Session.DeleteItems", (int)oResult.ErrorCode, ".Response[{0}]:\n\t.ErrorCode = {1}\n\t.ErrorMessage = {2}", ii, oResult.ErrorCode.ToString(), oResult.ErrorMessage);
					}
				}
			}//end of try
			catch (System.Threading.ThreadAbortException)
			{
				// that's ok
			}
			catch (Exception ex)
			{
				Log.Error("Session.DeleteItems", ex);
				// ignore it
			}
		}//end of function DeleteItems

		/// <summary>
		/// Builds contacts for lstSafeContacts[iFrom .. iFrom + cCount - 1], dropping cards that
		/// fail conversion. The ID list parallels the returned contacts, with null for cards that
		/// overwrite nothing; if no card overwrites, the list becomes null, and a mixed list is
		/// logged and kept. For example, cards A(ID x) and B(no ID) give [x, null].
		/// </summary>
		private List<Contact> InitContacts(ExchangeService oService, List<SafeCardContact> lstSafeContacts, int iFrom, int cCount, out List<ItemId> lstId2Overwrite)
		{
			List<Contact> oResult = null;
			int cNoOverwriteItems = 0;

			oResult = new List<Contact>();	// resulting VALIDATED contacts
			lstId2Overwrite = new List<ItemId>();

			// (1) avoid incorrect counts
			if (cCount > (lstSafeContacts.Count - iFrom))
				cCount = lstSafeContacts.Count - iFrom;

			for (int ii = iFrom, iiTo = iFrom + cCount - 1; ii <= iiTo; ii++)
			{
				SafeCardContact oSafeCard = lstSafeContacts[ii];
				Contact oContact = InitContact(oService, oSafeCard);
				if (null != oContact)
				{
					oResult.Add(oContact);
					if (!string.IsNullOrEmpty(oSafeCard.ID2OVERWRITE))
						lstId2Overwrite.Add(new ItemId(oSafeCard.ID2OVERWRITE));
					else
					{
						lstId2Overwrite.Add(null);
						cNoOverwriteItems++;
					}
				}//end if contact created
			}//end of for iFrom...iFrom+cCount

			if (cNoOverwriteItems > 0)
			{
				if (cNoOverwriteItems == lstId2Overwrite.Count)
					lstId2Overwrite = null;
				else
					Log.Error("Session.InitContacts", 0, "some Id2Overwrite is empty");
			}

			return oResult;
		}//end of function InitContacts
		/// <summary>
		/// Builds an unsaved EWS contact from a wrapped card, setting only non-empty fields, and
		/// attaches the photo when there is one; any exception is logged and gives null, which
		/// callers count as an error. Date fields are stored as UTC and multi-value fields are
		/// split on the culture list separator, mirroring ExportContact.
		/// </summary>
		private Contact InitContact(ExchangeService oService, SafeCardContact oCardContact)
		{
			Contact oResult = null;	// returned
			string sListSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

			try
			{
				// 1) Init new contact example ==================================================================================================

				oResult = new Contact(oService);
				oResult.FileAsMapping = FileAsMapping.SurnameCommaGivenName;

				// 2) Set all contact properties where needed ===================================================================================

				// 2a) set directly accessable props ------------------------------------
				if (!string.IsNullOrEmpty(oCardContact.FirstName))
					oResult.GivenName = oCardContact.FirstName;
				if (!string.IsNullOrEmpty(oCardContact.MiddleName))
					oResult.MiddleName = oCardContact.MiddleName;
				if (!string.IsNullOrEmpty(oCardContact.LastName))
					oResult.Surname = oCardContact.LastName;
				if (!string.IsNullOrEmpty(oCardContact.Title))
					oResult.SetExtendedProperty(Tools.prTitle, oCardContact.Title);
				if (!string.IsNullOrEmpty(oCardContact.Suffix))
					oResult.Generation = oCardContact.Suffix;
				// The formatted name becomes the display name only when the card has no name parts
				// at all; otherwise the server builds one.
				if (!string.IsNullOrEmpty(oCardContact.FormattedName)
					&& string.IsNullOrEmpty(oCardContact.FirstName)
					&& string.IsNullOrEmpty(oCardContact.MiddleName)
					&& string.IsNullOrEmpty(oCardContact.LastName)
					&& string.IsNullOrEmpty(oCardContact.Title)
					&& string.IsNullOrEmpty(oCardContact.Suffix)
					)
					oResult.DisplayName = oCardContact.FormattedName;
				if (!string.IsNullOrEmpty(oCardContact.NickName))
					oResult.NickName = oCardContact.NickName;
				if (!string.IsNullOrEmpty(oCardContact.CompanyName))
					oResult.CompanyName = oCardContact.CompanyName;
				if (!string.IsNullOrEmpty(oCardContact.Department))
					oResult.Department = oCardContact.Department;
				if (!string.IsNullOrEmpty(oCardContact.JobTitle))
					oResult.JobTitle = oCardContact.JobTitle;
				if (!string.IsNullOrEmpty(oCardContact.Body))
					oResult.Body = new MessageBody(Microsoft.Exchange.WebServices.Data.BodyType.Text, oCardContact.Body);
				if (!string.IsNullOrEmpty(oCardContact.Profession))
					oResult.Profession = oCardContact.Profession;

				// 2d) set "ugly"-named props -------------------------------------------
				if (oCardContact.Birthday.HasValue)
					oResult.SetExtendedProperty(Tools.prBirthdayUtc, oCardContact.Birthday.Value.ToUniversalTime());

				// Walks business, home and other addresses, each with its own address key and PO
				// box property.
				for (int iAddress = 0; iAddress < 3; iAddress++)
				{
					// 2d2) address preparations
					SafeCardContact.Address oCardAddress = null;
					// The -1 key is only a placeholder for the asserting default branch.
					PhysicalAddressKey eAddressKey = (PhysicalAddressKey)(-1);
					ExtendedPropertyDefinition prPostOfficeBox = null;
					// Extra values
					PhysicalAddressEntry oSrvAddress = null;
					bool bAddressExtraSet = false;
					switch (iAddress)
					{
						case 0:
							eAddressKey = PhysicalAddressKey.Business;
							oCardAddress = oCardContact.BusinessAddress;
							prPostOfficeBox = Tools.prBusinessAddressPostOfficeBox;
							break;
						case 1:
							eAddressKey = PhysicalAddressKey.Home;
							oCardAddress = oCardContact.HomeAddress;
							prPostOfficeBox = Tools.prHomeAddressPostOfficeBox;
							break;
						case 2:
							eAddressKey = PhysicalAddressKey.Other;					
							oCardAddress = oCardContact.OtherAddress;
							prPostOfficeBox = Tools.prOtherAddressPostOfficeBox;
							break;
						default:
							Log.Assert(false, "Session.InitContact", "361");
							break;
					}//end of switch(iAddress)

					if (oCardAddress != null)
					{
						// A new entry is stored only when the contact had none for this key and at
						// least one field was set, so an empty card address adds nothing.
						oResult.PhysicalAddresses.TryGetValue(eAddressKey, out oSrvAddress);
						bool bAddressExists = (null != oSrvAddress);
						if (null == oSrvAddress)
							oSrvAddress = new PhysicalAddressEntry();

						if (!string.IsNullOrEmpty(oCardAddress.Street))
						{
							oSrvAddress.Street = oCardAddress.Street;
							bAddressExtraSet = true;
						}
						if (!string.IsNullOrEmpty(oCardAddress.City))
						{
							oSrvAddress.City = oCardAddress.City;
							bAddressExtraSet = true;
						}
						if (!string.IsNullOrEmpty(oCardAddress.State))
						{
							oSrvAddress.State = oCardAddress.State;
							bAddressExtraSet = true;
						}
						if (!string.IsNullOrEmpty(oCardAddress.PostalCode))
						{
							oSrvAddress.PostalCode = oCardAddress.PostalCode;
							bAddressExtraSet = true;
						}
						if (!string.IsNullOrEmpty(oCardAddress.Country))
						{
							oSrvAddress.CountryOrRegion = oCardAddress.Country;
							bAddressExtraSet = true;
						}
						if (!bAddressExists & bAddressExtraSet)
							oResult.PhysicalAddresses[eAddressKey] = oSrvAddress;

						if (eAddressKey == PhysicalAddressKey.Business)
							if (!string.IsNullOrEmpty(oCardAddress.OfficeLocation))
								oResult.OfficeLocation = oCardAddress.OfficeLocation;

						if (!string.IsNullOrEmpty(oCardAddress.PostOfficeBox))
							oResult.SetExtendedProperty(prPostOfficeBox, oCardAddress.PostOfficeBox);

					}//end if(...)
				}//end of for(iAddress)

				// -1 marks no preferred mailing address; other values are cast numerically to the
				// EWS index.
				if (oCardContact.SelectedMailingAddress != -1)
					oResult.PostalAddressIndex = (PhysicalAddressIndex)(oCardContact.SelectedMailingAddress);

				if (!string.IsNullOrEmpty(oCardContact.BusinessTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.BusinessPhone] = oCardContact.BusinessTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.Business2TelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = oCardContact.Business2TelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.BusinessFaxNumber))
					oResult.PhoneNumbers[PhoneNumberKey.BusinessFax] = oCardContact.BusinessFaxNumber;
				if (!string.IsNullOrEmpty(oCardContact.HomeTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.HomePhone] = oCardContact.HomeTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.Home2TelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.HomePhone2] = oCardContact.Home2TelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.HomeFaxNumber))
					oResult.PhoneNumbers[PhoneNumberKey.HomeFax] = oCardContact.HomeFaxNumber;
				if (!string.IsNullOrEmpty(oCardContact.MobileTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.MobilePhone] = oCardContact.MobileTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.CarTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.CarPhone] = oCardContact.CarTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.PagerNumber))
					oResult.PhoneNumbers[PhoneNumberKey.Pager] = oCardContact.PagerNumber;
				if (!string.IsNullOrEmpty(oCardContact.ISDNNumber))
					oResult.PhoneNumbers[PhoneNumberKey.Isdn] = oCardContact.ISDNNumber;
				if (!string.IsNullOrEmpty(oCardContact.PrimaryTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = oCardContact.PrimaryTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.OtherTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.OtherTelephone] = oCardContact.OtherTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.OtherFaxNumber))
					oResult.PhoneNumbers[PhoneNumberKey.OtherFax] = oCardContact.OtherFaxNumber;
				if (!string.IsNullOrEmpty(oCardContact.AssistantTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.AssistantPhone] = oCardContact.AssistantTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.CompanyMainTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = oCardContact.CompanyMainTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.CallbackTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.Callback] = oCardContact.CallbackTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.RadioTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.RadioPhone] = oCardContact.RadioTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.TTYTDDTelephoneNumber))
					oResult.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = oCardContact.TTYTDDTelephoneNumber;
				if (!string.IsNullOrEmpty(oCardContact.TelexNumber))
					oResult.PhoneNumbers[PhoneNumberKey.Telex] = oCardContact.TelexNumber;

				// Each email gets a display name "name (address)", with the name from the name
				// parts, else the formatted name, else the company. "Ann" and "Lee" with a@x give
				// "Ann Lee (a@x)"; with no name at all the display is just the address.
				if (!string.IsNullOrEmpty(oCardContact.Email1) || !string.IsNullOrEmpty(oCardContact.Email2) || !string.IsNullOrEmpty(oCardContact.Email3))
				{	// build good readable email string
					string sParam = string.Empty;
					string sParamFormat = null;
					if (!string.IsNullOrEmpty(oCardContact.FirstName))
						sParam += string.Format("{1}{0}", oCardContact.FirstName, ((sParam.Length > 0) ? " " : ""));
					if (!string.IsNullOrEmpty(oCardContact.MiddleName))
						sParam += string.Format("{1}{0}", oCardContact.MiddleName, ((sParam.Length > 0) ? " " : ""));
					if (!string.IsNullOrEmpty(oCardContact.LastName))
						sParam += string.Format("{1}{0}", oCardContact.LastName, ((sParam.Length > 0) ? " " : ""));
					if (!string.IsNullOrEmpty(oCardContact.Suffix))
						sParam += string.Format("{1}{0}", oCardContact.Suffix, ((sParam.Length > 0) ? " " : ""));
					if (string.IsNullOrEmpty(sParam) && !string.IsNullOrEmpty(oCardContact.FormattedName))
						sParam = oCardContact.FormattedName;
					if (string.IsNullOrEmpty(sParam) && !string.IsNullOrEmpty(oCardContact.CompanyName))
						sParam = oCardContact.CompanyName;

					if (string.IsNullOrEmpty(sParam))
						sParamFormat = "{0}";
					else
						sParamFormat = string.Format("{0} ({{0}})", sParam.Replace("{", "{{").Replace("}", "}}"));

					if(!string.IsNullOrEmpty(oCardContact.Email1))
					{
						sParam = string.Format(sParamFormat, oCardContact.Email1);
						oResult.EmailAddresses[EmailAddressKey.EmailAddress1] = new EmailAddress(sParam, oCardContact.Email1);
					}
					if (!string.IsNullOrEmpty(oCardContact.Email2))
					{
						sParam = string.Format(sParamFormat, oCardContact.Email2);
						oResult.EmailAddresses[EmailAddressKey.EmailAddress2] = new EmailAddress(sParam, oCardContact.Email2);
					}
					if (!string.IsNullOrEmpty(oCardContact.Email3))
					{
						sParam = string.Format(sParamFormat, oCardContact.Email3);
						oResult.EmailAddresses[EmailAddressKey.EmailAddress3] = new EmailAddress(sParam, oCardContact.Email3);
					}
				}

				// Only one IM address is carried over from the card.
				if (!string.IsNullOrEmpty(oCardContact.IMAddress))
					oResult.ImAddresses[ImAddressKey.ImAddress1] = oCardContact.IMAddress;

				// related names =========================================================
				if (!string.IsNullOrEmpty(oCardContact.Categories))
				{
					// Split on the culture list separator, trimmed, empty parts dropped: with ","
					// the string "A, B,," yields A and B.
					string[] strs = oCardContact.Categories.Split(new string[] { sListSeparator }, StringSplitOptions.None);
					oResult.Categories.Clear();
					for (int ii = 0, ll = (null == strs) ? 0 : strs.Length; ii < ll; ii++)
					{
						string sCategory = (strs[ii] ?? string.Empty).Trim();
						if (sCategory.Length > 0)
							oResult.Categories.Add(sCategory);
					}
				}

				if (!string.IsNullOrEmpty(oCardContact.ManagerName))
					oResult.Manager = oCardContact.ManagerName;
				if (!string.IsNullOrEmpty(oCardContact.AssistantName))
					oResult.AssistantName = oCardContact.AssistantName;
				if (!string.IsNullOrEmpty(oCardContact.Spouse))
					oResult.SpouseName = oCardContact.Spouse;
				if (!string.IsNullOrEmpty(oCardContact.Children))
				{
					// Children are split the same way as categories.
					string[] strs = oCardContact.Children.Split(new string[] { sListSeparator }, StringSplitOptions.None);
					oResult.Children.Clear();
					for (int ii = 0, ll = (null == strs) ? 0 : strs.Length; ii < ll; ii++)
					{
						string sChild = (strs[ii] ?? string.Empty).Trim();
						if (sChild.Length > 0)
							oResult.Children.Add(sChild);
					}
				}

				// urls =========================================================
				if (!string.IsNullOrEmpty(oCardContact.BusinessHomePage))
					oResult.SetExtendedProperty(Tools.prBusinessHomePage, oCardContact.BusinessHomePage);
				if (!string.IsNullOrEmpty(oCardContact.PersonalHomePage))
					oResult.SetExtendedProperty(Tools.prPersonalHomePage, oCardContact.PersonalHomePage);

				if (oCardContact.Anniversary.HasValue)
					oResult.SetExtendedProperty(Tools.prAnniversaryUtc, oCardContact.Anniversary.Value.ToUniversalTime());

				// Stored as a one-element array, matching ExportContact, which reads only the
				// first element.
				if (!string.IsNullOrEmpty(oCardContact.NetMeetingNames))
					oResult.SetExtendedProperty(Tools.prNetMeetingNames, new string[] { oCardContact.NetMeetingNames });
				if (!string.IsNullOrEmpty(oCardContact.InternetFreeBusyAddress))
					oResult.SetExtendedProperty(Tools.prInternetFreeBusyAddress, oCardContact.InternetFreeBusyAddress);

				if (!string.IsNullOrEmpty(oCardContact.User1))
					oResult.SetExtendedProperty(Tools.prUser1, oCardContact.User1);
				if (!string.IsNullOrEmpty(oCardContact.User2))
					oResult.SetExtendedProperty(Tools.prUser2, oCardContact.User2);
				if (!string.IsNullOrEmpty(oCardContact.User3))
					oResult.SetExtendedProperty(Tools.prUser3, oCardContact.User3);
				if (!string.IsNullOrEmpty(oCardContact.User4))
					oResult.SetExtendedProperty(Tools.prUser4, oCardContact.User4);
				if (!string.IsNullOrEmpty(oCardContact.Hobby))
					oResult.SetExtendedProperty(Tools.prHobby, oCardContact.Hobby);
				if (!string.IsNullOrEmpty(oCardContact.YomiFirstName))
					oResult.SetExtendedProperty(Tools.prYomiFirstName, oCardContact.YomiFirstName);
				if (!string.IsNullOrEmpty(oCardContact.YomiLastName))
					oResult.SetExtendedProperty(Tools.prYomiLastName, oCardContact.YomiLastName);

				if (!string.IsNullOrEmpty(oCardContact.Account))
					oResult.SetExtendedProperty(Tools.prAccount, oCardContact.Account);
				if (!string.IsNullOrEmpty(oCardContact.BillingInformation))
					oResult.SetExtendedProperty(Tools.prBillingInformation, oCardContact.BillingInformation);
				if (!string.IsNullOrEmpty(oCardContact.GovernmentIDNumber))
					oResult.SetExtendedProperty(Tools.prGovernmentIDNumber, oCardContact.GovernmentIDNumber);
				if (!string.IsNullOrEmpty(oCardContact.Keyword))
					oResult.SetExtendedProperty(Tools.prKeyword, oCardContact.Keyword);
				if (!string.IsNullOrEmpty(oCardContact.Location))
					oResult.SetExtendedProperty(Tools.prLocation, oCardContact.Location);
				if (!string.IsNullOrEmpty(oCardContact.LocationEx))
					oResult.SetExtendedProperty(Tools.prLocationEx, oCardContact.LocationEx);
				if (!string.IsNullOrEmpty(oCardContact.Mileage))
					oResult.Mileage = oCardContact.Mileage;
				if (!string.IsNullOrEmpty(oCardContact.OrganizationalIDNumber))
					oResult.SetExtendedProperty(Tools.prOrganizationalIDNumber, oCardContact.OrganizationalIDNumber);
				if (!string.IsNullOrEmpty(oCardContact.ReferredBy))
					oResult.SetExtendedProperty(Tools.prReferredBy, oCardContact.ReferredBy);
				if (!string.IsNullOrEmpty(oCardContact.School))
					oResult.SetExtendedProperty(Tools.prSchool, oCardContact.School);
				if (!string.IsNullOrEmpty(oCardContact.YomiCompany))
					oResult.SetExtendedProperty(Tools.prYomiCompany, oCardContact.YomiCompany);
				// Sensitivity and gender are cast numerically from the card enums; gender is
				// written only when specified.
				oResult.Sensitivity = (Sensitivity)oCardContact.Sensitivity;
				if (oCardContact.Gender != EContactGender.gndNotSpecified)
					oResult.SetExtendedProperty(Tools.prGender, (short)(oCardContact.Gender));
				// A photo is attached only when it has data and an extension, named
				// "ContactPicture.<ext>" and flagged as the contact photo.
				if (oCardContact.PhotoSize > 0 && !string.IsNullOrEmpty(oCardContact.PhotoExt))
					oResult.Attachments.AddFileAttachment("ContactPicture." + oCardContact.PhotoExt, oCardContact.Photo).IsContactPhoto = true;
			}//end of try
			catch (Exception ex)
			{
				Log.Error("Session.InitContact", ex);
				oResult = null;	// bad read
			}

			return oResult;
		}//end of initContact
		/// <summary>
		/// Counters and cancel flag shared between a worker and its launcher; both sides read and
		/// write them only under a lock on this object. IsCancelled is virtual so the import
		/// variant can forward cancellation.
		/// </summary>
		class TProgressParams
		{
			protected bool m_bCancelled;
			public int iContact;
			public int cContacts;
			public int cStatsSuccess;
			public int cStatsSkippedAll;
			public int cStatsSkippedDups;
			public int cStatsErrors;
			public virtual bool IsCancelled
			{
				get { return m_bCancelled; }
				set { m_bCancelled = value; }
			}
		}//end of class TProgressParams
		/// <summary>
		/// Arguments and result of a folder count, passed as the thread argument; hrResult starts
		/// as errUnknown until the worker assigns it.
		/// </summary>
		class TCountContactsParams
		{
			public string sFolderID;
			public int cFoundContacts;
			public TProgressParams progress = new TProgressParams();
			public HResult hrResult = HResult.errUnknown;
		}//end of class TCountContactsParams
		/// <summary>
		/// Arguments and result of an export; mapResultCards maps item unique IDs to card bytes and
		/// is set only when an export completes.
		/// </summary>
		class TExportFolderParams
		{
			public string sFolderID;
			public string[] arItemID2Export;
			public int cMaxContacts;
			public Dictionary<string, byte[]> mapResultCards;
			public double fCardVersion = 3.0; public int nEncodingCP = 65001; public string sEncodingIsoName = "utf-8";
			public TProgressParams progress = new TProgressParams();
			public HResult hrResult = HResult.errUnknown;
		}//end of class TExportFolderParams
		/// <summary>
		/// Arguments, shared state and result of an import, shared by the main import worker and
		/// the extra threads.
		/// </summary>
		class TImportFolderParams
		{
			public string sFolderID;
			public byte[] arCards;
			public int eCR;
			public int cMaxContacts;
            
			/// <summary>
			/// Import progress, which also forwards cancellation to params4DRExport.
			/// </summary>
			public TImportProgressParams progress;
			/// <summary>
			/// Holds the comparison export's own progress and resulting server cards.
			/// </summary>
			public TExportFolderParams params4DRExport;
			/// <summary>
			/// Extra threads started for the photo stage; locked on the list itself by ImportFolder
			/// when adding and by ImportFolderMT when joining or aborting.
			/// </summary>
			public List<System.Threading.Thread> lstExtraThreads = new List<System.Threading.Thread>();
            /// <summary>
            /// Target folder resolved once by ImportFolder and read by every import thread.
            /// </summary>
            public FolderId ewsFolderID;
			/// <summary>
			/// All wrapped cards; ImportContacts locks this object around each cursor read and
			/// increment.
			/// </summary>
			public SafeCardContactSortedList lstSafeCards;
			/// <summary>
			/// Next card index to import; the packet stage advances it before extra threads exist,
			/// so only the photo stage needs the lock.
			/// </summary>
			public int iSafeCard;
			public string[] arImportedIDs;
			public HResult hrResult = HResult.errUnknown;

			// helper functions
			public int lstSafeCards_RestCount { get { return (((null == lstSafeCards) ? 0 : lstSafeCards.Count) - iSafeCard); } }
			// helper class
			public class TImportProgressParams : TProgressParams
			{
				/// <summary>
				/// Back-reference used to reach the comparison export's progress.
				/// </summary>
				TImportFolderParams m_p;
				public TImportProgressParams(TImportFolderParams p) { m_p = p; }
				/// <summary>
				/// Setting the flag also sets it on the comparison export's progress under that
				/// object's lock; callers already hold this object's lock, so locks are always
				/// taken in import-then-export order. params4DRExport must exist before the first
				/// set, which ImportFolder guarantees.
				/// </summary>
				public override bool IsCancelled { get { return m_bCancelled; } set { m_bCancelled = value; lock(m_p.params4DRExport.progress) { m_p.params4DRExport.progress.IsCancelled = value; } } }
			}//end of class TImportProgressParams
		}//end of class TImportFolderParams
	}//end of public class Session
}//end of namespace ZallaVo
