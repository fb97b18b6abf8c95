/*
 * Reads and writes the settings data store as a BinaryFormatter file named mylab.dat inside a
 * per-user folder. The constructor picks the folder once: it tries the roaming application data,
 * local application data and documents folders in that order, and keeps the first whose file opens
 * for reading and writing. Before each try, a missing or empty file there is seeded from the copy
 * under the common application data folder. If no folder works, Load returns null and Save writes
 * nothing. Loading accepts only the types a data store is made of, through a nested
 * SerializationBinder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GarteTro
{
    public class PersistenceProvider
    {
        #region STATIC_DECLARATIONS
        private const string MANUFACTURER_FOLDER = "Jalmeza";
		private const string SOFTWARE_FOLDER = "LabQuest Viewer";
        private const string SAVEFILE_NAME = "mylab.dat";

        /// <summary>
        /// Order of preference; the first usable folder wins.
        /// </summary>
        private static Environment.SpecialFolder[] preferredSystemPaths = new Environment.SpecialFolder[]{			
            Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.Personal
        };

        #endregion

        private string mFilePath;
        /// <summary>
        /// False until a file path is chosen; Load and Save both check it.
        /// </summary>
        private bool mCanSave;

        public PersistenceProvider()
        {
            determineWriteableFilePath();
        }

        private void determineWriteableFilePath()
        {
            foreach (Environment.SpecialFolder folder in preferredSystemPaths)
            {
                String manufacturerPath = Path.Combine(Environment.GetFolderPath(folder), PersistenceProvider.MANUFACTURER_FOLDER, PersistenceProvider.SOFTWARE_FOLDER);
                // A folder that cannot be created is skipped and the next one is tried.
                if (!Directory.Exists(manufacturerPath))
                {
                    try
                    {
                        Directory.CreateDirectory(manufacturerPath);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine(String.Format("DataStore: Unable to create directory {0}", manufacturerPath));
                        continue;
                    }
                }
                var candidateFilepath = Path.Combine(manufacturerPath, PersistenceProvider.SAVEFILE_NAME);

                // Seed the per-user candidate from the shared legacy store in
                // CommonApplicationData if we don't have a user-specific history yet.
                // This preserves the user's MyLab list when they upgrade from the
                // old build (which wrote to ProgramData).
                TrySeedFromSharedLegacyStore(candidateFilepath);

                try
                {
                    // OpenOrCreate leaves an empty file behind when none existed. Load then cannot
                    // deserialize it and returns null, which leads to a fresh store.
                    using (FileStream fileStream = new FileStream(candidateFilepath,
                                               FileMode.OpenOrCreate,
                                               FileAccess.ReadWrite))
                    {
                        if (fileStream.CanRead && fileStream.CanWrite)
                        {
                            mFilePath = candidateFilepath;
                            mCanSave = true;
                            Console.WriteLine(String.Format("DataStore: Found writeable file path, using {0}", candidateFilepath));
                            // Breaking keeps the first writable candidate; a failure to open only
                            // logs and moves on to the next folder.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(String.Format("DataStore: Unable to use {0}: {1}", candidateFilepath, e.Message));
                }
            }
        }

        private static void TrySeedFromSharedLegacyStore(string userFilePath)
        {
            try
            {
                // A non-empty per-user file is never overwritten by the shared one.
                if (File.Exists(userFilePath) && new FileInfo(userFilePath).Length > 0)
                {
                    return; // User already has their own history; don't overwrite it.
                }

                string sharedLegacyPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    MANUFACTURER_FOLDER, SOFTWARE_FOLDER, SAVEFILE_NAME);

                // A missing or empty shared file leaves the per-user path as it is.
                if (!File.Exists(sharedLegacyPath) || new FileInfo(sharedLegacyPath).Length == 0)
                {
                    return; // Nothing to migrate from.
                }

                string userDir = Path.GetDirectoryName(userFilePath);
                if (!string.IsNullOrEmpty(userDir) && !Directory.Exists(userDir))
                {
                    Directory.CreateDirectory(userDir);
                }

                // Overwrite is needed because an empty per-user file may already exist there.
                File.Copy(sharedLegacyPath, userFilePath, overwrite: true);
                Console.WriteLine(String.Format("DataStore: Seeded {0} from shared legacy store {1}", userFilePath, sharedLegacyPath));
            }
            catch (Exception e)
            {
                // Any failure here only logs, and the caller goes on to try the per-user file as
                // it stands.
                Console.WriteLine(String.Format("DataStore: Unable to seed from ProgramData: {0}", e.Message));
            }
        }

        public DORREZODataStore Load()
        {
            // With no usable path there is nothing to read, and MyLabSettings then starts from a
            // new store.
            if (!mCanSave)
            {
                return null;
            }
            IFormatter formatter = new BinaryFormatter();
            // The file may have been copied from the shared legacy store, so only the types a
            // data store is made of are read from it.
            formatter.Binder = new DataStoreBinder();
            try
            {
                using (FileStream fileStream = new FileStream(mFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Any exception, including a type the binder rejects, ends up in the catch
                    // below.
                    return (DORREZODataStore)formatter.Deserialize(fileStream);
                }
            }
            catch (Exception)  //If loading from disk isn't working, then start with a fresh data store.
            {
                return null;
            }
        }

        public void Save(DORREZODataStore dataStore)
        {
            // Logged on every call, even when nothing can be written.
            Console.WriteLine("SAVED!");
            if (!mCanSave)
            {
                return;
            }
            try
            {
                IFormatter formatter = new BinaryFormatter();
                using (FileStream fileStream = new FileStream(mFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                {
                    formatter.Serialize(fileStream, dataStore);
                }
            }
            catch (Exception e)
            {
                // A failed write is shown in a message box instead of being thrown, so callers
                // carry on with the store in memory.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Binds the types a DORREZODataStore is made of, whatever the version of the build that
        /// wrote them; any other type in the file stops the load.
        /// </summary>
        private class DataStoreBinder : SerializationBinder
        {
            /// <summary>
            /// Every object stored in a DORREZODataStore must be one of these types for the load to
            /// succeed.
            /// </summary>
            private static readonly Type[] mDataStoreTypes = { typeof(DORREZODataStore), typeof(List<LabQuest>), typeof(LabQuest), typeof(LabQuest[]), typeof(System.Windows.Rect) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                string typeNameWithoutVersions = WithoutVersions(typeName);
                // Only simple names are compared, so an assembly recorded with another version
                // still binds.
                string assemblySimpleName = new AssemblyName(assemblyName).Name;
                foreach (Type type in mDataStoreTypes)
                {
                    // For a generic type such as List<LabQuest>, the full name embeds the
                    // argument's assembly, whose version is stripped as well before comparing.
                    if (WithoutVersions(type.FullName) == typeNameWithoutVersions && type.Assembly.GetName().Name == assemblySimpleName)
                    {
                        return type;
                    }
                }
                // Throwing here makes Deserialize fail, and Load turns that into null.
                throw new SerializationException(String.Format("DataStore: {0} is not part of a data store", typeName));
            }

            private static string WithoutVersions(string typeName)
            {
                // Deletes each ", Version=" part up to the next comma or closing bracket, leaving
                // Culture and PublicKeyToken in place.
                return Regex.Replace(typeName, @", Version=[^,\]]*", "");
            }
        }


    }
}
