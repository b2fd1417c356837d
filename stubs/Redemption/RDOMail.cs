/*
 * Stand-in for the Outlook access library: a mail item and its attachments, saved as one XML file
 * (attachments embedded) in its folder's directory (see RDOSession.cs).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Redemption
{
    [XmlInclude(typeof(RDOContactItem))]
    public class RDOMail
    {
        public string EntryID { get; set; }
        public string MessageClass { get; set; } = "IPM.Note";
        public DateTime LastModificationTime { get; set; }
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public string To { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public string SenderEntryID { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public string SentOnBehalfOfEmailAddress { get; set; }
        public DateTime ReceivedTime { get; set; }
        public RDOAttachments Attachments { get; set; } = new RDOAttachments();

        [XmlIgnore]
        public string FolderPath { get; set; }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
                ReceivedTime = DateTime.Now;
            }
            LastModificationTime = DateTime.Now;
            Directory.CreateDirectory(FolderPath);
            using (var stream = File.Create(Path.Combine(FolderPath, EntryID + ".xml")))
            {
                new XmlSerializer(typeof(RDOMail)).Serialize(stream, this);
            }
        }

        public void Delete()
        {
            File.Delete(Path.Combine(FolderPath, EntryID + ".xml"));
        }

        internal static RDOMail Load(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var mail = (RDOMail)new XmlSerializer(typeof(RDOMail)).Deserialize(stream);
                mail.FolderPath = Path.GetDirectoryName(file);
                return mail;
            }
        }
    }

    public class RDOAttachments : List<RDOAttachment>
    {
        /// <summary>Attaches a copy of the file.</summary>
        public RDOAttachment Add(string path)
        {
            var attachment = new RDOAttachment { FileName = Path.GetFileName(path), Data = File.ReadAllBytes(path) };
            Add(attachment);
            return attachment;
        }
    }

    public class RDOAttachment
    {
        public string FileName { get; set; }
        /// <summary>Content id by which an HTML body shows the attachment inline ("cid:...").</summary>
        public string ContentID { get; set; }
        public byte[] Data { get; set; }
    }
}
