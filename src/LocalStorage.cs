/*
 * Keeps one process-wide dictionary of named values and persists it with BinaryFormatter to
 * LocalStorage.bin in the user's isolated storage for the assembly. Writes through the indexer or
 * Remove lock the instance, and the Synchronized save and load methods take that same lock, so a
 * background save never serializes the dictionary while it is being changed along those paths.
 * Storing under the key "user" also rebuilds UserFlags and raises UserFlagsChanged, and each load
 * rebuilds UserFlags from that key. Loading goes through StorageBinder, which refuses any type
 * outside a small allowed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using static NorvoNia.Api;
using NorvoNia.Logging;

namespace NorvoNia
{
	public class LocalStorage
	{
		#region Singleton & Constructor
		/// <summary>
		/// Created on first use of the class; the private constructor keeps this the only instance,
		/// and it holds nothing until a load runs.
		/// </summary>
		private static readonly LocalStorage instance = new LocalStorage();
	
		public static LocalStorage Instance { get { return instance; } }
	
		/// <summary>
		/// Replaced wholesale by loads and Clear; it becomes null when a loaded file does not hold
		/// a Dictionary&lt;string, object&gt;.
		/// </summary>
		private Dictionary<string, object> _backingDictionary = new Dictionary<string, object>();
		
		private LocalStorage() { }
		#endregion Singleton End
		
		/// <summary>
		/// Raised only by the indexer setter for "user"; loads, Clear and Remove change data
		/// without raising it.
		/// </summary>
		public EventHandler UserFlagsChanged;
		
		/// <summary>
		/// Derived from the "user" entry; kept in step by the indexer setter and both load methods.
		/// </summary>
		public LoginUserFlags UserFlags { get; set; } = new LoginUserFlags();
		
		public object this[string key]
		{
			get
			{
                // A missing key, a null key and a stored null all read as null, so callers cannot
                // tell them apart.
                if (this._backingDictionary == null) return null;
                if (key == null) return null;
                if (_backingDictionary.ContainsKey(key))
                {
                    return _backingDictionary[key];
                }
                return null;
			}
			
			set
			{
				// A null key throws here, unlike the getter, which returns null for it. The lock keeps
				// the change out of a background save that is serializing the dictionary.
				lock (this) this._backingDictionary[key] = value;
                // A value that is not a Dictionary<string, object> reaches LoginUserFlags as null
                // through as.
                if(key == "user")
                {
                    UserFlags = new LoginUserFlags(value as Dictionary<string, object>);
                    if(UserFlagsChanged != null) UserFlagsChanged(this, EventArgs.Empty);
                }
			}
		}
		
		public void Remove(string key)
		{
			// Removing an absent key changes nothing.
			lock (this) this._backingDictionary.Remove(key);
		}

		public void Save()
		{
            // Each call starts its own thread and returns at once; the threads queue on the
            // instance lock, so saves run one at a time and the last to run decides the file's
            // contents.
            new Thread(DoSave).Start();
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoSave ()
        {
            // FileMode.Create truncates any earlier file, so the file holds only the dictionary as
            // it stood during this save.
            using (IsolatedStorageFileStream streamOut = new IsolatedStorageFileStream(
                "LocalStorage.bin",
                System.IO.FileMode.Create,
                IsolatedStorageFile.GetUserStoreForAssembly()))
            {
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(streamOut, _backingDictionary);
                streamOut.Close();
            }
        }

        /// <summary>
        /// enables to save local storage into a file at the given path, used for creating a backup when refactoring the data structure
        /// </summary>
        /// <param name="path">path to save file to</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveToPath (string path)
        {
            // Any failure, such as a bad path or a value that cannot be serialized, is logged at
            // INFO level and swallowed.
            try
            {
                using(FileStream streamOut = new FileStream(path,FileMode.OpenOrCreate))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(streamOut, _backingDictionary);
                    streamOut.Close();
                }
            }
            catch
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Could not save local storage to file :" + path);
            }
        }

        /// <summary>
        /// enables to load local storage from a file at the given path, used for creating a backup when refactoring the data structure
        /// </summary>
        /// <param name="path">path to read file from</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoadFromPath(string path)
        {
            try
            {
                using (FileStream streamIn = new FileStream(path,FileMode.Open))
                {
                    try
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        // Types are checked by StorageBinder before they are created; a refused
                        // type ends the load in one of the catch blocks, before the assignment, so
                        // the earlier data stays.
                        formatter.Binder = new StorageBinder();
                        // A file holding anything other than a Dictionary<string, object> leaves
                        // the store null, which the indexer getter tolerates.
                        _backingDictionary = formatter.Deserialize(streamIn) as Dictionary<string, object>;
                        UserFlags = new LoginUserFlags(this["user"] as Dictionary<string, object>);
                        // DoSave runs on the calling thread here, inside the lock already held, so
                        // the restored data is written to the isolated storage file before this
                        // returns.
                        DoSave();
                    }
                    catch (SerializationException)
                    {
                        ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Could not deserialize localstorage from stream :" + path);
                    }
                    finally
                    {
                        streamIn.Close();
                    }
                }
            }
            catch
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Could not load storage from file :" + path);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoadFromDisk()
        {
            try
            {
                // Only FileNotFoundException is caught around the open, so a missing file leaves
                // the store as it was, while other failures reach the caller.
                IsolatedStorageFileStream streamIn =
                    new IsolatedStorageFileStream("LocalStorage.bin", FileMode.Open, IsolatedStorageFile.GetUserStoreForAssembly());

                // Content that raises SerializationException is ignored without logging, leaving
                // the current data in place.
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new StorageBinder();
                    _backingDictionary = formatter.Deserialize(streamIn) as Dictionary<string, object>;
                    UserFlags = new LoginUserFlags(this["user"] as Dictionary<string, object>);
                }
                catch (SerializationException)
                {
                }
                finally
                {
                    streamIn.Close();
                }
            }
            catch(FileNotFoundException)
            {

            }
        }

        public void Delete()
        {
            try
            {
                // Only the file is deleted; the dictionary in memory and UserFlags are untouched,
                // so a later Save writes them back.
                var storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
                storage.DeleteFile("LocalStorage.bin");
            }
            catch (Exception ex)
            {
                NorvoNia.Logging.ZenDebugger.Log("Could not delete local storage file");
                NorvoNia.Logging.ZenDebugger.Log(ex);
            }
        }

        public void RemoveUserData()
        {
            // These removals drop the keys but, unlike setting "user" through the indexer, leave
            // UserFlags as it was and raise no UserFlagsChanged.
            Remove("user");
			Remove("device");
			Remove("locations");
			Remove("lastUsedLocation");
			Remove("everSecure");
			Save();
        }
        public void Clear()
        {
            // Swapped for a new empty dictionary rather than cleared in place; UserFlags is not
            // reset.
            _backingDictionary = new Dictionary<string, object>();
            Save();
        }

        /// <summary>
        /// restricts deserialization to plain data and collection types and the application's own types
        /// </summary>
        private sealed class StorageBinder : SerializationBinder
        {
            /// <summary>
            /// Type.GetType is called with throwOnError false, so an unresolvable name and a
            /// refused type both end in the same SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                    return type;
                throw new SerializationException("Type not allowed in local storage: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays, by-ref and pointer types are judged by their element type, so string[]
                // passes because String does.
                if (type.IsArray || type.IsByRef || type.IsPointer)
                    return IsAllowed(type.GetElementType());
                // Delegates are refused, together with the holder type BinaryFormatter uses to
                // carry them.
                if (typeof(Delegate).IsAssignableFrom(type) || type.Namespace == "System" && type.Name == "DelegateSerializationHolder")
                    return false;
                // Every generic argument must pass too: Dictionary<string, object> is allowed
                // because String and Object are in System and Dictionary itself is in
                // System.Collections.Generic.
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                            return false;
                    }
                }
                // Types from this application's own assembly pass whatever their namespace;
                // anything else must sit directly in one of the three namespaces, so types from
                // System.IO or System.Collections.Concurrent are refused.
                if (type.Assembly == typeof(LocalStorage).Assembly)
                    return true;
                string ns = type.Namespace;
                return ns == "System" || ns == "System.Collections" || ns == "System.Collections.Generic";
            }
        }
	}
}
