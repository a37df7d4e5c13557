// Stand-in for the DotRas library (Windows RAS), which is not served: keeps phonebooks and connections in memory for this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace DotRas
{
    public enum RasPhoneBookType
    {
        User
    }

    /// <summary>A phone book file, kept in memory per path for the life of the process.</summary>
    public sealed class RasPhoneBook : IDisposable
    {
        private RasEntryCollection entries;

        public RasEntryCollection Entries
        {
            get
            {
                if (entries == null)
                {
                    throw new InvalidOperationException("The phone book has not been opened.");
                }
                return entries;
            }
        }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            if (phoneBookType != RasPhoneBookType.User)
            {
                throw new ArgumentOutOfRangeException("phoneBookType");
            }
            // Where Windows keeps the per-user phone book; nothing is written there.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        public void Open(string phoneBookPath)
        {
            if (string.IsNullOrWhiteSpace(phoneBookPath))
            {
                throw new ArgumentException("A phone book path is required.", "phoneBookPath");
            }
            // A new path gets an empty in-memory book and no file is read, unlike DotRas, which
            // loads the entries from the phone book file at that path.
            lock (RasState.Sync)
            {
                RasState.Book(phoneBookPath);
            }
            entries = new RasEntryCollection(phoneBookPath);
        }

        public void Dispose()
        {
            entries = null;
        }
    }

    /// <summary>The entries of one phone book path; enumerating yields copies of the stored entries.</summary>
    public sealed class RasEntryCollection : IEnumerable<RasEntry>
    {
        private readonly string path;

        internal RasEntryCollection(string path)
        {
            this.path = path;
        }

        public void Add(RasEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            lock (RasState.Sync)
            {
                PhoneBookData book = RasState.Book(path);
                if (book.Entries.ContainsKey(entry.Name))
                {
                    throw new ArgumentException("The phone book already has an entry named '" + entry.Name + "'.", "entry");
                }
                book.Entries[entry.Name] = entry.Copy(null);
                entry.PhoneBookPath = path;
            }
        }

        public bool Remove(string name)
        {
            return RasState.RemoveEntry(path, name);
        }

        public bool Contains(string name)
        {
            return RasState.FindEntry(path, name) != null;
        }

        public IEnumerator<RasEntry> GetEnumerator()
        {
            List<RasEntry> snapshot = new List<RasEntry>();
            lock (RasState.Sync)
            {
                foreach (RasEntry stored in RasState.Book(path).Entries.Values)
                {
                    snapshot.Add(stored.Copy(path));
                }
            }
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal sealed class PhoneBookData
    {
        internal readonly Dictionary<string, RasEntry> Entries = new Dictionary<string, RasEntry>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string> ClientPreSharedKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Process-wide phone book storage; every DotRas type locks Sync to touch shared state.</summary>
    internal static class RasState
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<string, PhoneBookData> books = new Dictionary<string, PhoneBookData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gets or creates the book for a path; the caller holds Sync.</summary>
        internal static PhoneBookData Book(string path)
        {
            PhoneBookData book;
            if (!books.TryGetValue(path, out book))
            {
                book = new PhoneBookData();
                books.Add(path, book);
            }
            return book;
        }

        /// <summary>Returns a copy of the stored entry, or null.</summary>
        internal static RasEntry FindEntry(string path, string name)
        {
            if (path == null || name == null)
            {
                return null;
            }
            lock (Sync)
            {
                PhoneBookData book;
                RasEntry stored;
                if (books.TryGetValue(path, out book) && book.Entries.TryGetValue(name, out stored))
                {
                    return stored.Copy(path);
                }
                return null;
            }
        }

        internal static bool RemoveEntry(string path, string name)
        {
            if (path == null || name == null)
            {
                return false;
            }
            lock (Sync)
            {
                PhoneBookData book;
                if (!books.TryGetValue(path, out book))
                {
                    return false;
                }
                book.ClientPreSharedKeys.Remove(name);
                return book.Entries.Remove(name);
            }
        }
    }
}
