/*
 * Stand-in for the Outlook access library: a mail folder, kept as a directory of item files
 * (see RDOSession.cs).
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
    public class RDOFolder
    {
        public RDOFolder(string name, string path)
        {
            Name = name;
            Items = new RDOItems(path);
        }

        public string Name { get; }
        public RDOItems Items { get; }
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
