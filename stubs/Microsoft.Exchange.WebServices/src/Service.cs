/*
 * Stand-in for the Exchange Web Services managed client (namespaces Microsoft.Exchange.WebServices.Data
 * and .Autodiscover): the service object, credentials, tracing, exceptions and responses, with only
 * the members the Exchange engine calls. Requests are answered from the local mailbox store
 * (Store.cs) instead of a server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>Outcome of an autodiscover lookup.</summary>
    public enum AutodiscoverErrorCode { NoError, InvalidUser, InvalidRequest, ServerBusy }
}

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0,
        EwsRequest = 1,
        EwsResponse = 2,
        EwsResponseHttpHeaders = 4,
        AutodiscoverRequest = 8,
        AutodiscoverResponse = 16,
        AutodiscoverResponseHttpHeaders = 32,
        All = EwsRequest | EwsResponse | EwsResponseHttpHeaders | AutodiscoverRequest | AutodiscoverResponse | AutodiscoverResponseHttpHeaders,
    }

    public abstract class ExchangeCredentials { }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password, string domain) { User = username; Password = password; Domain = domain; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        internal string Token { get; private set; }
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message, Exception inner) : base(message, inner) { }
    }

    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(ServiceResponse response) : base(response.ErrorMessage) { Response = response; }
        public ServiceResponse Response { get; private set; }
        public ServiceError ErrorCode { get { return Response.ErrorCode; } }
    }

    public enum ServiceResult { Success, Warning, Error }

    public enum ServiceError
    {
        NoError,
        ErrorAccessDenied,
        ErrorFolderExists,
        ErrorFolderNotFound,
        ErrorInvalidIdMalformed,
        ErrorItemNotFound,
        ErrorInternalServerError,
    }

    public class ServiceResponse
    {
        internal ServiceResponse() { }
        internal ServiceResponse(ServiceError error, string message) { ErrorCode = error; ErrorMessage = message; }
        public ServiceResult Result { get { return ErrorCode == ServiceError.NoError ? ServiceResult.Success : ServiceResult.Error; } }
        public ServiceError ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    public class GetAttachmentResponse : ServiceResponse
    {
        internal GetAttachmentResponse(Attachment attachment) { Attachment = attachment; }
        internal GetAttachmentResponse(ServiceError error, string message) : base(error, message) { }
        public Attachment Attachment { get; private set; }
    }

    public class ServiceResponseCollection<T> : IEnumerable<T> where T : ServiceResponse
    {
        readonly List<T> m_list = new List<T>();
        internal void Add(T response) { m_list.Add(response); }
        public int Count { get { return m_list.Count; } }
        public T this[int index] { get { return m_list[index]; } }
        public ServiceResult OverallResult { get { return m_list.All(r => r.Result == ServiceResult.Success) ? ServiceResult.Success : ServiceResult.Error; } }
        public IEnumerator<T> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum MessageDisposition { SaveOnly, SendOnly, SendAndSaveCopy }
    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum AffectedTaskOccurrence { AllOccurrences, SpecifiedOccurrenceOnly }
    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }

    public class ExchangeService
    {
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public Uri Url { get; set; }

        void Trace(TraceFlags flag, string message)
        {
            if (TraceEnabled && (TraceFlags & flag) == flag && TraceListener != null)
                TraceListener.Trace(flag.ToString(), message);
        }

        /// <summary>
        /// Finds the server whose domains.txt names the e-mail domain, checks that the URL passes the
        /// validation callback and that the credentials open a mailbox there, then sets Url.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            int at = (emailAddress ?? string.Empty).IndexOf('@');
            string sDomain = at < 0 ? null : emailAddress.Substring(at + 1).Trim();
            string sStore = Mailbox.StoreDir;
            string sServer = string.IsNullOrEmpty(sDomain) || !Directory.Exists(sStore) ? null : Directory.GetDirectories(sStore).FirstOrDefault(d =>
                File.Exists(Path.Combine(d, "domains.txt"))
                && File.ReadAllLines(Path.Combine(d, "domains.txt")).Any(l => string.Equals(l.Trim(), sDomain, StringComparison.OrdinalIgnoreCase)));
            if (sServer == null)
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");

            string sHost = Path.GetFileName(sServer);
            int iPort = sHost.LastIndexOf('_');
            Uri url = new Uri("https://" + (iPort < 0 ? sHost : sHost.Substring(0, iPort) + ":" + sHost.Substring(iPort + 1)) + "/EWS/Exchange.asmx");
            Trace(TraceFlags.AutodiscoverRequest, "POST https://autodiscover." + sDomain + "/autodiscover/autodiscover.xml");
            if (validateRedirectionUrlCallback != null && !validateRedirectionUrlCallback(url.ToString()))
                throw new AutodiscoverLocalException("Autodiscover blocked a potentially insecure redirection to " + url);

            Uri old = Url;
            Url = url;
            try
            {
                Dictionary<string, string> account;
                Mailbox.Authenticate(this, out account);
            }
            catch (ServiceRequestException e)
            {
                Url = old;
                var we = e.InnerException as System.Net.WebException;
                var resp = we == null ? null : we.Response as System.Net.HttpWebResponse;
                if (resp != null)
                    Trace(TraceFlags.AutodiscoverResponseHttpHeaders, string.Format("HTTP/1.1 {0} {1}", (int)resp.StatusCode, resp.StatusCode));
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            Trace(TraceFlags.AutodiscoverResponseHttpHeaders, "HTTP/1.1 200 OK");
        }

        public ServiceResponseCollection<ServiceResponse> LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            var result = new ServiceResponseCollection<ServiceResponse>();
            Mailbox.Use(this, false, mb =>
            {
                foreach (Item item in items)
                {
                    StoreItem si = item.Id == null ? null : mb.FindItem(item.Id.UniqueId);
                    if (si == null)
                        result.Add(new ServiceResponse(ServiceError.ErrorItemNotFound, "The specified object was not found in the store."));
                    else
                    {
                        item.Load(si);
                        result.Add(new ServiceResponse());
                    }
                }
                return result;
            });
            return result;
        }

        public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(Attachment[] attachments, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            var result = new ServiceResponseCollection<GetAttachmentResponse>();
            Mailbox.Use(this, false, mb =>
            {
                foreach (Attachment a in attachments)
                {
                    StoreAttachment sa = mb.Items.SelectMany(i => i.Attachments).FirstOrDefault(x => x.Id == a.Id);
                    var fa = a as FileAttachment;
                    if (sa == null || fa == null)
                        result.Add(new GetAttachmentResponse(ServiceError.ErrorItemNotFound, "The specified attachment was not found."));
                    else
                    {
                        fa.Content = sa.Content;
                        result.Add(new GetAttachmentResponse(a));
                    }
                }
                return result;
            });
            return result;
        }

        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            var result = new ServiceResponseCollection<ServiceResponse>();
            Mailbox.Use(this, true, mb =>
            {
                foreach (ItemId id in itemIds)
                    result.Add(mb.DeleteItem(id == null ? null : id.UniqueId, deleteMode));
                return result;
            });
            return result;
        }

        public ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId, MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode)
        {
            var result = new ServiceResponseCollection<ServiceResponse>();
            Mailbox.Use(this, true, mb =>
            {
                StoreFolder f = mb.FindFolder(parentFolderId);
                foreach (Item item in items)
                {
                    if (f == null)
                        result.Add(new ServiceResponse(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store."));
                    else
                    {
                        mb.SaveItem(item, f);
                        result.Add(new ServiceResponse());
                    }
                }
                return result;
            });
            return result;
        }

        /// <summary>
        /// Folder changes below the folder since the sync state (the mailbox change counter of the last call):
        /// everything as Create for a null state, parents first.
        /// </summary>
        public ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId syncFolderId, PropertySet propertySet, string syncState)
        {
            long since = string.IsNullOrEmpty(syncState) ? 0 : long.Parse(syncState);
            return Mailbox.Use(this, false, mb =>
            {
                StoreFolder root = mb.GetFolder(syncFolderId);
                var result = new ChangeCollection<FolderChange> { SyncState = mb.Rev.ToString() };
                foreach (StoreFolder f in mb.Tree(root))
                {
                    if (f.Deleted)
                    {
                        if (f.Rev > since && f.CreatedRev <= since)
                            result.Add(new FolderChange(ChangeType.Delete, new FolderId(f.Id), null));
                    }
                    else if (f.CreatedRev > since)
                        result.Add(new FolderChange(ChangeType.Create, new FolderId(f.Id), new Folder(this, f)));
                    else if (f.Rev > since)
                        result.Add(new FolderChange(ChangeType.Update, new FolderId(f.Id), new Folder(this, f)));
                }
                return result;
            });
        }
    }

    public enum ChangeType { Create, Update, Delete, ReadFlagChange }

    public class FolderChange
    {
        internal FolderChange(ChangeType type, FolderId id, Folder folder) { ChangeType = type; FolderId = id; Folder = folder; }
        public ChangeType ChangeType { get; private set; }
        public FolderId FolderId { get; private set; }
        public Folder Folder { get; private set; }
    }

    public class ChangeCollection<T> : IEnumerable<T>
    {
        readonly List<T> m_list = new List<T>();
        internal void Add(T change) { m_list.Add(change); }
        public int Count { get { return m_list.Count; } }
        public T this[int index] { get { return m_list[index]; } }
        public bool MoreChangesAvailable { get; internal set; }
        public string SyncState { get; internal set; }
        public IEnumerator<T> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
