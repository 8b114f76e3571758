/*
 * Persists the user's scan options to user_settings.bin in the application base directory and
 * restores them, falling back to constructor defaults when the file is missing, empty or not
 * readable as Options. DataContractSerializer writes XML despite the .bin name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;

namespace DuplicateFileFinderLib
{
    [Serializable]
    public class Options
    {
        #region Base Peroperites

        public byte SelectedEngine { get; set; }
        public bool IncludeSubFolders { get; set; }
        public IList<string> SelectedPaths { get; set; }
        public IList<string> ExcludedPaths { get; set; }
        
        public string FilterFileMask { get; set; }
        public string ExcludedFileMask { get; set; }

        public bool IsEnabledDateRange { get; set; }
        public bool IsEnabledSizeRange { get; set; }
        public bool IsEnabledHiddenFilesandFolders { get; set; }
        public bool IsEnabledProtectedFolders { get; set; }
        public bool IsEnabledProtectedFiles { get; set; }
        

        public long? StartSizeRange { get; set; }
        public byte StartSizeMaskIndex { get; set; }

        public long? EndSizeRange { get; set; }
        public byte EndSizeMaskIndex { get; set; }

        public DateTime? StartDateTimeRange { get; set; }
        public DateTime? EndDateTimeRange { get; set; }

        #endregion

        /// <summary>
        /// SelectedEngine and both size mask indexes start at 1; subfolders are included, hidden
        /// items off, file and folder protection on, date and size ranges off, and the mask is
        /// ".*".
        /// </summary>
        public Options() {

            SelectedPaths = new List<string>();
            ExcludedPaths = new List<string>();
            StartSizeMaskIndex = 1;
            EndSizeMaskIndex = 1;
            SelectedEngine = 1;
            IncludeSubFolders = true;
            IsEnabledDateRange = false;
            IsEnabledHiddenFilesandFolders = false;
            IsEnabledProtectedFiles = true;
            IsEnabledSizeRange = false;
            IsEnabledProtectedFolders = true;
            FilterFileMask = ".*";
        }

        public static void Save(Options ops)
        {
            DataContractSerializer format = new DataContractSerializer(typeof(Options));
            

            // File.Create replaces any earlier settings file on each save.
            using (Stream stream = File.Create(AppDomain.CurrentDomain.BaseDirectory + "user_settings.bin"))
            {
                format.WriteObject(stream, ops);
            }
        }

        public static Options Load()
        {
            FileInfo fi = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "user_settings.bin");
            // A zero-length file is treated like a missing one, so empty input never reaches the
            // serializer.
            if (fi.Exists && fi.Length > 0L)
            {
                DataContractSerializer bf = new DataContractSerializer(typeof(Options));
                try
                {
                    using (Stream stream = fi.OpenRead()) {
                        // DataContractSerializer does not run the constructor, so members absent
                        // from the file stay null or default instead of taking the defaults above.
                        Options ops = (Options)bf.ReadObject(stream);
                        // Null lists become empty, and both are replaced by fresh List copies so
                        // callers can add to them.
                        ops.SelectedPaths = new List<string>(ops.SelectedPaths ?? new List<string>());
                        ops.ExcludedPaths = new List<string>(ops.ExcludedPaths ?? new List<string>());
                        return ops;
                    }
                }
                catch (SerializationException)
                {
                    return new Options();
                }
            }
            else
                return new Options();
        }
    }
}
