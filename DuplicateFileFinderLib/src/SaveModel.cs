/*
 * Holds a snapshot of duplicate file and folder results that is written to and read from a
 * caller-chosen path with DataContractSerializer, plus the threshold settings for music matching.
 * Load returns an empty model when the file is missing or empty, but unlike Options.Load it lets
 * deserialization errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
namespace DuplicateFileFinderLib
{
    [Serializable]
    public class SaveModel
    {
        public List<ResultFileModel> Files { get; set; }
        public List<ResultFolderModel> Folders { get; set; }
        public SaveModel() {
            Files = new List<ResultFileModel>();
            Folders = new List<ResultFolderModel>();
        }

        public static void Save(SaveModel savemodel, string filename)
        {
            DataContractSerializer format = new DataContractSerializer(typeof(SaveModel));


            // Overwrites any existing file at that path.
            using (Stream stream = File.Create(filename))
            {
                format.WriteObject(stream, savemodel);
            }
        }

        public static SaveModel Load(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (fi.Exists && fi.Length > 0L)
            {
                DataContractSerializer bf = new DataContractSerializer(typeof(SaveModel));
                using (Stream stream = fi.OpenRead())
                {
                    // Constructors are skipped on deserialization, so Files or Folders may be null
                    // if the stored data lacks them.
                    return (SaveModel)bf.ReadObject(stream);
                }
            }
            else
                return new SaveModel();
        }
    }

    [Serializable]
    public class ResultFileModel {
        public string FileName { get; set; }
        public string ShortName { get; set; }
        public string InFolder { get; set; }
        public string Ext { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Derived from Size on every read; for example 2048 gives "2 KB".
        /// </summary>
        public string FormatSize {
            get {
                return Helpers.FormatFileSize(Size);
            }
        }
        public bool Selected { get; set; }
        public bool OSelected { get; set; }
        public DateTime ModifiedDate { get; set; }

        public int Grup { get; set; }
    }

    [Serializable]
    public class ResultFolderModel {
        public string FolderName { get; set; }
        public string ShortName { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Same derivation as in ResultFileModel, from the folder's Size.
        /// </summary>
        public string FormatSize { get {
                return Helpers.FormatFileSize(Size);
            } } 
        public bool Selected { get; set; }

        public bool OSelected { get; set; }

        public DateTime ModifiedDate { get; set; }

        public int FileCount { get; set; }

        public int Grup { get; set; }
    }

    /// <summary>
    /// Per-field thresholds read by MusicCompare; a null or disabled rate is ignored there, and all
    /// enabled rates must pass for two files to be grouped.
    /// </summary>
    public class MusicFilesModel {
        public bool UseId3TagsandContentMatch { get; set; }


        public TitleRate TitleRate { get; set; }
        public AristRate AristRate { get; set; }
        public AlbumRate AlbumRate { get; set; }
    }

    public class TitleRate {
        /// <summary>
        /// Compared against Compute's 0–100 score, so values above 100 never match.
        /// </summary>
        public byte Rate { get; set; }
        public bool Enabled { get; set; }
    }
    public class AristRate {
        public byte Rate { get; set; }
        public bool Enabled { get; set; }
    }
    public class AlbumRate {
        public byte Rate { get; set; }
        public bool Enabled { get; set; }
    }
}
