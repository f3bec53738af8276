/*
 * Keeps one JSON file in a folder as shared storage and signals when it is changed by anyone other
 * than this instance. The constructor starts a FileSystemWatcher on that file. Write serializes a
 * value into a fresh file and records the file's new write time. OnChanged uses that time to drop
 * events from this instance's own writes and to raise FileChangedByOthers for the rest. Read
 * deserializes the file. Both Write and Read retry failed attempts after a one-second pause.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace PublisherStorageLib
{
    public class ShareStorage
    {
        /// <summary>
        /// Pause before each retry; with the default counter of 3, a call sleeps at most three
        /// times.
        /// </summary>
        private const int RETRY_DELAY_MS = 1000;
        private readonly string shareFilePath;
        /// <summary>
        /// Raised on the watcher's thread while locker is held, so handlers run inside that lock.
        /// </summary>
        public event Action FileChangedByOthers;

        private FileSystemWatcher fileSystemWatcher;

        /// <summary>
        /// Set after this instance writes, so change events for that write are swallowed instead of
        /// being reported as a foreign change.
        /// </summary>
        private bool changeBySelf = false;

        /// <summary>
        /// Last write time of the file as left by this instance's own most recent write.
        /// </summary>
        private DateTime selfWriteTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Guards changeBySelf and selfWriteTimeUtc, which Write sets and OnChanged reads.
        /// </summary>
        private readonly Object locker = new object();

        public ShareStorage(string folderPath, string configFileName)
        {
            // The watcher needs an existing directory as its Path, so a missing folder is rejected
            // up front.
            if (!Directory.Exists(folderPath))
            {
                throw new ArgumentException($"The folder {folderPath} does not exist, please add Extensions folder to Package.appxmainifest");
            }
            shareFilePath = Path.Combine(folderPath, configFileName);
            InitFileChangedWatcher(folderPath, configFileName);
        }

        /// <summary>
        /// Releases the watcher when the instance is collected; no other member disposes it.
        /// </summary>
        ~ShareStorage()
        {
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }
        }

        private void InitFileChangedWatcher(string folderPath, string configFileName)
        {
            fileSystemWatcher = new FileSystemWatcher();
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Path = folderPath;
                // Only Changed is subscribed, so creating or deleting the file does not reach
                // OnChanged.
                fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                fileSystemWatcher.Filter = configFileName;

                // Add event handlers.
                fileSystemWatcher.Changed += OnChanged;
                fileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // The lock makes the check wait until a Write in progress has stored its time and set
            // the flag.
            lock (locker)
            {
                // Events are own while the file still carries the last write time of this instance's write.
                if (changeBySelf && File.GetLastWriteTimeUtc(shareFilePath) == selfWriteTimeUtc)
                {
                    // One write can raise several Changed events; each one that still sees the
                    // recorded time is swallowed.
                    return;
                }

                // A differing time means another writer touched the file, so later events are
                // reported until the next Write.
                changeBySelf = false;
                FileChangedByOthers?.Invoke();
            }
        }

        /// <summary>
        /// Returns true once saved, or false after the first attempt and retryCounter retries all
        /// throw; the default 3 allows four attempts.
        /// </summary>
        public bool Write<T>(T configuration, int retryCounter = 3)
        {
            try
            {
                File.Delete(shareFilePath);

                lock (locker)
                {
                    using (StreamWriter sw = File.CreateText(shareFilePath))
                    {
                        var jsonString = JsonConvert.SerializeObject(configuration);
                        sw.Write(jsonString);
                    }
                    // Read after the writer is closed, so it matches the time OnChanged will see
                    // on the file.
                    selfWriteTimeUtc = File.GetLastWriteTimeUtc(shareFilePath);
                    changeBySelf = true;
                    return true;
                }
            }
            catch (Exception)
            {
                // Retry after 1 second
                if (retryCounter == 0)
                {
                    return false;
                }

                retryCounter--;
                Thread.Sleep(RETRY_DELAY_MS);
                return Write(configuration, retryCounter);
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types despite new(), when the file is
        /// absent or every attempt fails.
        /// </summary>
        public T Read<T>(int retryCounter = 3) where T: new()
        {
            try
            {
                if (File.Exists(shareFilePath))
                {
                    // Open the file to read from.
                    using (StreamReader sr = File.OpenText(shareFilePath))
                    {
                        return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
                    }
                }

                return default(T);
            }
            catch (JsonException)
            {
                // Delete the file, the file is broken if JsonException happened
                File.Delete(shareFilePath);
                // The broken file was just deleted, so the retry returns default(T) unless someone
                // recreates the file meanwhile.
                return RetryRead(Read<T>, retryCounter);
            }
            catch (Exception)
            {
                // Retry after 1 second
                return RetryRead(Read<T>, retryCounter);
            }
        }

        /// <summary>
        /// At counter 0 it gives up with default(T); otherwise it sleeps and calls back with the
        /// counter lowered, so Read(3) tries at most four times.
        /// </summary>
        private T RetryRead<T>(Func<int, T> callback, int retryCounter)
        {
            if (retryCounter == 0)
            {
                return default(T);
            }

            retryCounter--;
            Thread.Sleep(RETRY_DELAY_MS);
            return callback(retryCounter);
        }
    }
}
