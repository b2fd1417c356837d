/*
 * Stand-in for the Exchange Web Services managed client: folders, items (contacts, posts),
 * attachments and their ids, with only the members the Exchange engine calls. Objects read and
 * write the local mailbox store (Store.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName
    {
        Calendar = 0,
        Contacts = 1,
        DeletedItems = 2,
        Drafts = 3,
        Inbox = 4,
        Journal = 5,
        Notes = 6,
        Outbox = 7,
        SentItems = 8,
        Tasks = 9,
        MsgFolderRoot = 10,
        PublicFoldersRoot = 11,
        Root = 12,
        JunkEmail = 13,
        SearchFolders = 14,
        SyncIssues = 27,
        Conflicts = 28,
        LocalFailures = 29,
        ServerFailures = 30,
    }

    [Flags]
    public enum EffectiveRights { None = 0, CreateAssociated = 1, CreateContents = 2, CreateHierarchy = 4, Delete = 8, Modify = 16, Read = 32 }

    public class FolderId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public string UniqueId { get; private set; }
        public WellKnownFolderName? FolderName { get; private set; }
        public override string ToString() { return FolderName.HasValue ? FolderName.Value.ToString() : UniqueId; }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; private set; }
        public override string ToString() { return UniqueId; }
    }

    public class Folder
    {
        public Folder(ExchangeService service)
        {
            Service = service;
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        internal Folder(ExchangeService service, StoreFolder f) : this(service)
        {
            Id = new FolderId(f.Id);
            ParentFolderId = f.ParentId == null ? null : new FolderId(f.ParentId);
            DisplayName = f.DisplayName;
            FolderClass = f.FolderClass;
            WellKnownFolderName = f.WellKnown;
            EffectiveRights = EffectiveRights.CreateContents | EffectiveRights.CreateHierarchy | EffectiveRights.Delete | EffectiveRights.Modify | EffectiveRights.Read;
            ExtendedProperties.Set(new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean), f.Hidden);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Bind(service, new FolderId(name));
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return Mailbox.Use(service, false, mb => new Folder(service, mb.GetFolder(id)));
        }

        public ExchangeService Service { get; private set; }
        public FolderId Id { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }
        public WellKnownFolderName? WellKnownFolderName { get; private set; }
        public EffectiveRights EffectiveRights { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        /// <summary>Creates the folder below the parent; a sibling of the same name is refused.</summary>
        public void Save(FolderId parentFolderId)
        {
            StoreFolder f = Mailbox.Use(Service, true, mb =>
            {
                StoreFolder parent = mb.GetFolder(parentFolderId);
                if (mb.Folders.Any(x => !x.Deleted && x.ParentId == parent.Id && string.Equals(x.DisplayName, DisplayName, StringComparison.OrdinalIgnoreCase)))
                    throw new ServiceResponseException(new ServiceResponse(ServiceError.ErrorFolderExists, "A folder with the specified name already exists."));
                return mb.AddFolder(parent.Id, DisplayName, FolderClass ?? "IPF.Note");
            });
            Id = new FolderId(f.Id);
            ParentFolderId = new FolderId(f.ParentId);
        }

        /// <summary>The folder's items that pass the filter, a page of the view at a time, in the order they were stored.</summary>
        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            return Mailbox.Use(Service, false, mb =>
            {
                StoreFolder f = mb.GetFolder(Id);
                List<StoreItem> found = mb.Items.Where(i => i.FolderId == f.Id && (searchFilter == null || searchFilter.Matches(i))).ToList();
                var result = new FindItemsResults<Item> { TotalCount = found.Count };
                foreach (StoreItem si in found.Skip(view.Offset).Take(view.PageSize))
                    result.Items.Add(Item.Create(Service, si));
                result.MoreAvailable = view.Offset + result.Items.Count < found.Count;
                return result;
            });
        }
    }

    public class FindItemsResults<T> : IEnumerable<T>
    {
        public FindItemsResults() { Items = new List<T>(); }
        public List<T> Items { get; private set; }
        public int TotalCount { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ItemView
    {
        public ItemView(int pageSize) { PageSize = pageSize; }
        public int PageSize { get; private set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public enum Sensitivity { Normal = 0, Personal = 1, Private = 2, Confidential = 3 }
    public enum BodyType { HTML, Text }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }
        public BodyType BodyType { get; private set; }
        public string Text { get; private set; }
        public static implicit operator string(MessageBody body) { return body == null ? null : body.Text; }
        public override string ToString() { return Text; }
    }

    public class TextBody : MessageBody
    {
        public TextBody(string text) : base(BodyType.Text, text) { }
    }

    public class StringList : IEnumerable<string>
    {
        readonly List<string> m_list = new List<string>();
        public int Count { get { return m_list.Count; } }
        public void Add(string s) { m_list.Add(s); }
        public void Clear() { m_list.Clear(); }
        public IEnumerator<string> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Attachment
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public class FileAttachment : Attachment
    {
        public byte[] Content { get; internal set; }
        public bool IsContactPhoto { get; set; }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        internal readonly List<Attachment> m_list = new List<Attachment>();
        public int Count { get { return m_list.Count; } }
        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var a = new FileAttachment { Name = name, Content = content };
            m_list.Add(a);
            return a;
        }
        public IEnumerator<Attachment> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EmailAddress
    {
        public EmailAddress(string name, string address) { Name = name; Address = address; RoutingType = "SMTP"; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; }
        public override string ToString() { return string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">"; }
    }

    /// <summary>
    /// An item of the store. Single values live in a name/value table that is written to the store
    /// as it is; lists, extended properties and attachments are written beside it.
    /// </summary>
    public class Item
    {
        internal readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        internal Item(ExchangeService service, string itemClass)
        {
            Service = service;
            ItemClass = itemClass;
            ExtendedProperties = new ExtendedPropertyCollection();
            Categories = new StringList();
            Attachments = new AttachmentCollection();
        }

        internal static Item Create(ExchangeService service, StoreItem si)
        {
            Item item = si.ItemClass != null && si.ItemClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase) ? new Contact(service)
                : si.ItemClass != null && si.ItemClass.StartsWith("IPM.Post", StringComparison.OrdinalIgnoreCase) ? new PostItem(service)
                : new Item(service, si.ItemClass);
            item.Id = new ItemId(si.Id);
            item.ItemClass = si.ItemClass;
            return item;
        }

        internal string Get(string name) { string v; return m_values.TryGetValue(name, out v) ? v : null; }
        internal void Set(string name, string value) { if (value == null) m_values.Remove(name); else m_values[name] = value; }

        public ExchangeService Service { get; private set; }
        public ItemId Id { get; internal set; }
        public string ItemClass { get; internal set; }
        public DateTime LastModifiedTime { get; internal set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }
        public StringList Categories { get; private set; }
        public AttachmentCollection Attachments { get; private set; }
        public Sensitivity Sensitivity
        {
            get { return (Sensitivity)int.Parse(Get("Sensitivity") ?? "0"); }
            set { Set("Sensitivity", ((int)value).ToString()); }
        }
        public MessageBody Body
        {
            get { return Get("Body") == null ? null : new MessageBody(BodyType.Text, Get("Body")); }
            set { Set("Body", value == null ? null : value.Text); }
        }
        public TextBody TextBody { get { return Get("Body") == null ? null : new TextBody(Get("Body")); } }

        public void SetExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            ExtendedProperties.Set(definition, value);
        }

        public void Delete(DeleteMode deleteMode)
        {
            ServiceResponse r = Mailbox.Use(Service, true, mb => mb.DeleteItem(Id == null ? null : Id.UniqueId, deleteMode));
            if (r.Result != ServiceResult.Success)
                throw new ServiceResponseException(r);
        }

        protected void SaveIn(FolderId parentFolderId)
        {
            Mailbox.Use(Service, true, mb => { mb.SaveItem(this, mb.GetFolder(parentFolderId)); return 0; });
        }

        /// <summary>Writes the item's values as name/value pairs; a list gives one pair per entry.</summary>
        internal virtual void Write(List<KeyValuePair<string, string>> props, Dictionary<string, string> account)
        {
            foreach (var kv in m_values)
                props.Add(kv);
            foreach (string s in Categories)
                props.Add(new KeyValuePair<string, string>("Categories", s));
            foreach (ExtendedProperty p in ExtendedProperties)
                foreach (string s in p.PropertyDefinition.Encode(p.Value))
                    props.Add(new KeyValuePair<string, string>(p.PropertyDefinition.Key, s));
        }

        /// <summary>Reads a pair that is not a plain value; true when taken.</summary>
        internal virtual bool Read(string name, string value)
        {
            return false;
        }

        internal virtual void Clear()
        {
            m_values.Clear();
            Categories.Clear();
            ExtendedProperties.Clear();
            Attachments.m_list.Clear();
        }

        internal void Load(StoreItem si)
        {
            Clear();
            Id = new ItemId(si.Id);
            ItemClass = si.ItemClass;
            LastModifiedTime = si.LastModified.ToLocalTime();
            foreach (var g in si.Props.GroupBy(p => p.Key))
            {
                if (g.Key.StartsWith(ExtendedPropertyDefinition.KeyPrefix))
                    ExtendedProperties.Set(ExtendedPropertyDefinition.FromKey(g.Key), ExtendedPropertyDefinition.FromKey(g.Key).Decode(g.Select(p => p.Value).ToArray()));
                else
                    foreach (var p in g)
                    {
                        if (p.Key == "Categories")
                            Categories.Add(p.Value);
                        else if (!Read(p.Key, p.Value))
                            m_values[p.Key] = p.Value;
                    }
            }
            foreach (StoreAttachment a in si.Attachments)
                Attachments.m_list.Add(new FileAttachment { Id = a.Id, Name = a.Name, IsContactPhoto = a.IsContactPhoto });
        }
    }

    public class PostItem : Item
    {
        public PostItem(ExchangeService service) : base(service, "IPM.Post") { }

        public static PostItem Bind(ExchangeService service, ItemId id)
        {
            return Mailbox.Use(service, false, mb =>
            {
                StoreItem si = mb.FindItem(id.UniqueId);
                if (si == null)
                    throw new ServiceResponseException(new ServiceResponse(ServiceError.ErrorItemNotFound, "The specified object was not found in the store."));
                var item = new PostItem(service);
                item.Load(si);
                return item;
            });
        }

        public string Subject { get { return Get("Subject"); } set { Set("Subject", value); } }
        public EmailAddress Sender { get { return Get("Sender.Address") == null ? null : new EmailAddress(Get("Sender.Name"), Get("Sender.Address")); } }

        /// <summary>Saves the post into Drafts, sent by the mailbox's owner.</summary>
        public void Save()
        {
            SaveIn(new FolderId(WellKnownFolderName.Drafts));
        }

        internal override void Write(List<KeyValuePair<string, string>> props, Dictionary<string, string> account)
        {
            string v;
            Set("Sender.Name", account.TryGetValue("name", out v) ? v : null);
            Set("Sender.Address", account.TryGetValue("email", out v) ? v : null);
            base.Write(props, account);
        }
    }

    public enum FileAsMapping { None, SurnameCommaGivenName, GivenNameSpaceSurname, Company }
    public enum PhysicalAddressKey { Business, Home, Other }
    public enum PhysicalAddressIndex { None = 0, Business = 1, Home = 2, Other = 3 }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }
    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone, HomePhone2,
        Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone,
    }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
    }

    /// <summary>Keyed entries of a contact (phones, addresses, e-mail and IM addresses).</summary>
    public class DictionaryProperty<TKey, TEntry> : IEnumerable<KeyValuePair<TKey, TEntry>>
    {
        internal readonly SortedDictionary<TKey, TEntry> m_map = new SortedDictionary<TKey, TEntry>();
        public bool TryGetValue(TKey key, out TEntry entry) { return m_map.TryGetValue(key, out entry); }
        public bool Contains(TKey key) { return m_map.ContainsKey(key); }
        public TEntry this[TKey key] { get { return m_map[key]; } set { m_map[key] = value; } }
        public IEnumerator<KeyValuePair<TKey, TEntry>> GetEnumerator() { return m_map.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry> { }
    public class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string> { }
    public class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress> { }
    public class ImAddressDictionary : DictionaryProperty<ImAddressKey, string> { }

    public class ComplexPropertyCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> m_list = new List<T>();
        public int Count { get { return m_list.Count; } }
        public IEnumerator<T> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EmailAddressCollection : ComplexPropertyCollection<EmailAddress> { }

    public class CompleteName
    {
        public string FullName { get; internal set; }
        public string GivenName { get; internal set; }
        public string Initials { get; internal set; }
        public string MiddleName { get; internal set; }
        public string NickName { get; internal set; }
        public string Suffix { get; internal set; }
        public string Surname { get; internal set; }
        public string Title { get; internal set; }
        public string YomiGivenName { get; internal set; }
        public string YomiSurname { get; internal set; }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact")
        {
            PhysicalAddresses = new PhysicalAddressDictionary();
            PhoneNumbers = new PhoneNumberDictionary();
            EmailAddresses = new EmailAddressDictionary();
            ImAddresses = new ImAddressDictionary();
            Children = new StringList();
            Companies = new StringList();
        }

        public void Save(FolderId parentFolderId) { SaveIn(parentFolderId); }

        public FileAttachment GetContactPictureAttachment()
        {
            return Attachments.OfType<FileAttachment>().FirstOrDefault(a => a.IsContactPhoto);
        }

        public string GivenName { get { return Get("GivenName"); } set { Set("GivenName", value); } }
        public string MiddleName { get { return Get("MiddleName"); } set { Set("MiddleName", value); } }
        public string Surname { get { return Get("Surname"); } set { Set("Surname", value); } }
        public string Generation { get { return Get("Generation"); } set { Set("Generation", value); } }
        public string DisplayName { get { return Get("DisplayName"); } set { Set("DisplayName", value); } }
        public string NickName { get { return Get("NickName"); } set { Set("NickName", value); } }
        public string Initials { get { return Get("Initials"); } set { Set("Initials", value); } }
        public string CompanyName { get { return Get("CompanyName"); } set { Set("CompanyName", value); } }
        public string Department { get { return Get("Department"); } set { Set("Department", value); } }
        public string JobTitle { get { return Get("JobTitle"); } set { Set("JobTitle", value); } }
        public string Profession { get { return Get("Profession"); } set { Set("Profession", value); } }
        public string OfficeLocation { get { return Get("OfficeLocation"); } set { Set("OfficeLocation", value); } }
        public string Manager { get { return Get("Manager"); } set { Set("Manager", value); } }
        public string AssistantName { get { return Get("AssistantName"); } set { Set("AssistantName", value); } }
        public string SpouseName { get { return Get("SpouseName"); } set { Set("SpouseName", value); } }
        public string Mileage { get { return Get("Mileage"); } set { Set("Mileage", value); } }
        public string BusinessHomePage { get { return Get("BusinessHomePage"); } set { Set("BusinessHomePage", value); } }
        public string Alias { get { return Get("Alias"); } }
        public string DirectoryId { get { return Get("DirectoryId"); } }
        public string FileAs { get { return Get("FileAs"); } }
        public string Notes { get { return Get("Body"); } }
        public string PhoneticFirstName { get { return Get("PhoneticFirstName"); } }
        public string PhoneticLastName { get { return Get("PhoneticLastName"); } }
        public string PhoneticFullName { get { return Get("PhoneticFullName"); } }
        public byte[] DirectoryPhoto { get { return null; } }
        public EmailAddressCollection DirectReports { get { return null; } }
        public EmailAddress ManagerMailbox { get { return null; } }
        public DateTime? Birthday { get { return Get("Birthday") == null ? (DateTime?)null : DateTime.Parse(Get("Birthday"), CultureInfo.InvariantCulture); } }
        public DateTime? WeddingAnniversary { get { return Get("WeddingAnniversary") == null ? (DateTime?)null : DateTime.Parse(Get("WeddingAnniversary"), CultureInfo.InvariantCulture); } }
        public bool HasPicture { get { return GetContactPictureAttachment() != null; } }
        public CompleteName CompleteName
        {
            get { return new CompleteName { GivenName = GivenName, MiddleName = MiddleName, Surname = Surname, Suffix = Generation, NickName = NickName, Initials = Initials, FullName = DisplayName }; }
        }
        public FileAsMapping FileAsMapping
        {
            get { return (FileAsMapping)int.Parse(Get("FileAsMapping") ?? "0"); }
            set { Set("FileAsMapping", ((int)value).ToString()); }
        }
        public PhysicalAddressIndex? PostalAddressIndex
        {
            get { return Get("PostalAddressIndex") == null ? (PhysicalAddressIndex?)null : (PhysicalAddressIndex)int.Parse(Get("PostalAddressIndex")); }
            set { Set("PostalAddressIndex", value.HasValue ? ((int)value.Value).ToString() : null); }
        }
        public PhysicalAddressDictionary PhysicalAddresses { get; private set; }
        public PhoneNumberDictionary PhoneNumbers { get; private set; }
        public EmailAddressDictionary EmailAddresses { get; private set; }
        public ImAddressDictionary ImAddresses { get; private set; }
        public StringList Children { get; private set; }
        public StringList Companies { get; private set; }

        internal override void Clear()
        {
            base.Clear();
            PhysicalAddresses.m_map.Clear();
            PhoneNumbers.m_map.Clear();
            EmailAddresses.m_map.Clear();
            ImAddresses.m_map.Clear();
            Children.Clear();
            Companies.Clear();
        }

        static readonly string[] s_addressFields = { "Street", "City", "State", "PostalCode", "CountryOrRegion" };

        internal override void Write(List<KeyValuePair<string, string>> props, Dictionary<string, string> account)
        {
            base.Write(props, account);
            Action<string, string> add = (k, v) => { if (v != null) props.Add(new KeyValuePair<string, string>(k, v)); };
            foreach (var kv in PhoneNumbers) add("Phone." + kv.Key, kv.Value);
            foreach (var kv in ImAddresses) add("Im." + kv.Key, kv.Value);
            foreach (var kv in EmailAddresses)
            {
                add("Email." + kv.Key + ".Address", kv.Value.Address);
                add("Email." + kv.Key + ".Name", kv.Value.Name);
                add("Email." + kv.Key + ".RoutingType", kv.Value.RoutingType);
            }
            foreach (var kv in PhysicalAddresses)
                foreach (string f in s_addressFields)
                    add("Address." + kv.Key + "." + f, (string)typeof(PhysicalAddressEntry).GetProperty(f).GetValue(kv.Value, null));
            foreach (string s in Children) add("Children", s);
            foreach (string s in Companies) add("Companies", s);
        }

        internal override bool Read(string name, string value)
        {
            string[] parts = name.Split('.');
            switch (parts[0])
            {
                case "Phone": PhoneNumbers[(PhoneNumberKey)Enum.Parse(typeof(PhoneNumberKey), parts[1])] = value; return true;
                case "Im": ImAddresses[(ImAddressKey)Enum.Parse(typeof(ImAddressKey), parts[1])] = value; return true;
                case "Children": Children.Add(value); return true;
                case "Companies": Companies.Add(value); return true;
                case "Email":
                    {
                        var key = (EmailAddressKey)Enum.Parse(typeof(EmailAddressKey), parts[1]);
                        EmailAddress e;
                        if (!EmailAddresses.TryGetValue(key, out e))
                            EmailAddresses[key] = e = new EmailAddress(null, null) { RoutingType = null };
                        typeof(EmailAddress).GetProperty(parts[2]).SetValue(e, value, null);
                        return true;
                    }
                case "Address":
                    {
                        var key = (PhysicalAddressKey)Enum.Parse(typeof(PhysicalAddressKey), parts[1]);
                        PhysicalAddressEntry a;
                        if (!PhysicalAddresses.TryGetValue(key, out a))
                            PhysicalAddresses[key] = a = new PhysicalAddressEntry();
                        typeof(PhysicalAddressEntry).GetProperty(parts[2]).SetValue(a, value, null);
                        return true;
                    }
            }
            return false;
        }
    }
}
