/*
 * Stand-in for the Outlook access library: a mail folder, kept as a directory of item files
 * (see RDOSession.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Redemption
{
    public class RDOFolder
    {
        public RDOFolder(string store, string path)
        {
            Name = Path.GetFileName(path);
            Items = new RDOItems(path);
            string relative = path.Substring(store.Length).TrimStart(Path.DirectorySeparatorChar);
            EntryID = ToID(relative);
            StoreID = ToID(store);
            FolderPath = "\\\\" + Path.GetFileName(store) + "\\" + relative.Replace(Path.DirectorySeparatorChar, '\\');
        }

        public string Name { get; }
        public RDOItems Items { get; }
        /// <summary>The folder's path inside its store, hex-coded.</summary>
        public string EntryID { get; }
        /// <summary>The store's folder, hex-coded.</summary>
        public string StoreID { get; }
        /// <summary>The path as the user sees it: \\store\folder.</summary>
        public string FolderPath { get; }

        static string ToID(string text)
        {
            var id = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                id.Append(b.ToString("X2"));
            }
            return id.ToString();
        }

        internal static string FromID(string id)
        {
            var bytes = new byte[id.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(id.Substring(2 * i, 2), 16);
            }
            return Encoding.UTF8.GetString(bytes);
        }
    }

    public class RDOItems : IEnumerable<RDOMail>
    {
        private readonly string path;

        public RDOItems(string path)
        {
            this.path = path;
        }

        public int Count => Directory.Exists(path) ? Directory.GetFiles(path, "*.xml").Length : 0;

        /// <summary>A new mail of this folder; it is stored when saved.</summary>
        public RDOMail Add()
        {
            return new RDOMail { FolderPath = path };
        }

        /// <summary>A new item of a message class ("IPM.Contact" gives a contact); it is stored when saved.</summary>
        public RDOMail Add(string messageClass)
        {
            RDOMail item = messageClass == RDOContactItem.Class ? new RDOContactItem() : new RDOMail();
            item.MessageClass = messageClass;
            item.FolderPath = path;
            return item;
        }

        public IEnumerator<RDOMail> GetEnumerator()
        {
            string[] files = Directory.Exists(path) ? Directory.GetFiles(path, "*.xml") : new string[0];
            foreach (string file in files)
            {
                yield return RDOMail.Load(file);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
