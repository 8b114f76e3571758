/*
 * Holds scan filter settings and the helpers that turn files into comparison keys and groups.
 * ComputeSHA1Hash gives a key from the whole file's content, while ComputeByte builds a cheaper
 * key from up to three 16-byte samples; both open the file without sharing. MusicCompare takes
 * existing groups of files, reads their tags through MusicFileInfo, and regroups them by the
 * percentage similarity from Compute against the thresholds in a MusicFilesModel. Flatten turns
 * groups back into one sequence, SumStr joins strings and FormatFileSize renders byte counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
namespace DuplicateFileFinderLib
{
    /// <summary>
    /// Scan filter whose constructor fills the defaults: system files and folders protected,
    /// subfolders included, hidden items left out because that flag stays false, select mask ".*",
    /// and fixed lists of protected extensions and folder names that callers may extend or replace.
    /// </summary>
    public class Filter
    {
        public string SelectedMask { get; set; }
        public string ExcludeMask { get; set; }

        public DateRange DateRange { get; set; }
        public FileSizeRange FileSizeRange { get; set; }

        public bool ProtectSystemFiles { get; set; }
        public bool ProtectSytemFolder { get; set; }

        public bool IncludeHiddenFilesAndFolders { get; set; }
        public bool IncludeSubFolders { get; set; }


        public IList<string> ProtectedExtensions { get; set; }
        public IList<string> ProtectedFolders { get; set; }

        public IList<string> ExclusionPaths { get; set; }

        public Filter() {
            ProtectedExtensions = new List<string>();
            ProtectedFolders = new List<string>();
            ExclusionPaths = new List<string>();
            FileSizeRange = new FileSizeRange();
            DateRange = new DateRange();
            ProtectSystemFiles = true;
            ProtectSytemFolder = true;
            IncludeSubFolders = true;
            SelectedMask = ".*";
            ProtectedExtensions.Add(".dll");

            ProtectedExtensions.Add(".sys");
            ProtectedExtensions.Add(".ocx");
            ProtectedExtensions.Add(".drv");
            ProtectedExtensions.Add(".dat");

            ProtectedFolders.Add("Windows");
            ProtectedFolders.Add("Boot");
            ProtectedFolders.Add("System Volume Information");
            ProtectedFolders.Add("$RECYCLE.BIN");
            ProtectedFolders.Add("Documents and Settings");
            ProtectedFolders.Add("Program Files");
            ProtectedFolders.Add("Program Files (x86)");
            ProtectedFolders.Add("ProgramData");
            ProtectedFolders.Add("Recovery");
            ProtectedFolders.Add("MSOCache");

        }

    }

    /// <summary>
    /// Optional date window; either bound may be null, and nothing here checks that StartDate
    /// precedes EndDate.
    /// </summary>
    public class DateRange {
        public bool Enabled { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public DateRange() { 
        
        }
    }
    /// <summary>
    /// Optional size window with nullable bounds; no ordering between StartSize and EndSize is
    /// enforced here.
    /// </summary>
    public class FileSizeRange {
        public bool Enabled { get; set; }
        public long? StartSize { get; set; }
        public long? EndSize { get; set; }

        public FileSizeRange() {
        
        }
    }




    /// <summary>
    /// Pairs a file with tag values read once in the constructor; Group stays null until
    /// MusicCompare assigns a group id.
    /// </summary>
    public class MusicFileInfo {
        public string Title { get; set; }
        public string Arist { get; set; }
        public string Album { get; set; }
        public string Group { get; set; }
        public FileInfo BaseFile { get; set; }

        public MusicFileInfo(FileInfo file) {
            BaseFile = file;
            // Any failure opening or parsing the tags is swallowed, leaving Title, Arist and Album
            // null, which Compute then scores as 0.
            try
            {
                using (TagLib.File tagFile = TagLib.File.Create(BaseFile.FullName))
                {
                    Title = tagFile.Tag.Title;
                    // Only the first album artist is kept; the value is null when the tag lists
                    // none.
                    Arist = tagFile.Tag.AlbumArtists.FirstOrDefault();
                    Album = tagFile.Tag.Album;
                }
            }
            catch {
            }
        
        }
    }

    public static class Helpers
    {
        /// <summary>
        /// Hashes the whole file with SHA-1 and returns uppercase hex pairs joined by dashes, as
        /// BitConverter.ToString formats them. FileShare.None makes the open fail while another
        /// handle has the file open, and unlike ComputeByte the exception reaches the caller.
        /// </summary>
        public static string ComputeSHA1Hash(this FileInfo fi)
        {
            using (FileStream file = fi.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (BufferedStream bs = new BufferedStream(file))
                {
                    using (System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider())
                    {
                        return BitConverter.ToString(sha1.ComputeHash(bs));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a key from samples: the first 16 bytes, the last 16 bytes when the file is longer
        /// than 16, and the 16 bytes ending at the midpoint when it is longer than 32. Equal keys
        /// only mean these samples match; content outside them is not compared.
        /// </summary>
        public static string ComputeByte(this FileInfo fi)
        {
            try
            {
                using (BinaryReader bs = new BinaryReader(fi.Open(FileMode.Open, FileAccess.Read, FileShare.None)))
                {
                    // An empty file, like any failure caught below, gets a fresh GUID so it never
                    // shares a key with another file.
                    if (bs.BaseStream.Length == 0L)
                        return Guid.NewGuid().ToString();

                    byte[] head = new byte[16];
                    byte[] bottom = new byte[16];
                    byte[] end = new byte[16];

                    StringBuilder sb = new StringBuilder();

                    int readCount = bs.Read(head, 0, 16);
                    int k = (int)Math.Ceiling(readCount / 8d);
                    for (int i = 0; i < k; i++)
                    {
                        // BitConverter.ToString(array, start) converts from start to the end of
                        // the array, so with readCount 16 (k = 2) this appends bytes 0–15 and then
                        // 8–15; a 10-byte file also gives k = 2 and includes the zero padding in
                        // bytes 10–15.
                        sb.Append(BitConverter.ToString(head, i * 8));
                    }

                    if (bs.BaseStream.Length > 16)
                    {
                        long offbottom = bs.BaseStream.Length - 16;
                        // For a 40-byte file this seeks to 24 and reads bytes 24–39.
                        bs.BaseStream.Seek(offbottom, SeekOrigin.Begin);

                        readCount = bs.Read(bottom, 0, 16);
                        k = (int)Math.Ceiling(readCount / 8d);
                        for (int i = 0; i < k; i++)
                        {
                            sb.Append(BitConverter.ToString(bottom, i * 8));
                        }
                    }

                    if (bs.BaseStream.Length > 32)
                    {
                        // For a 100-byte file the offset is 50 - 16 = 34, giving bytes 34–49 just
                        // before the midpoint.
                        long offend = (bs.BaseStream.Length / 2) - 16;
                        bs.BaseStream.Seek(offend, SeekOrigin.Begin);

                        readCount = bs.Read(end, 0, 16);
                        k = (int)Math.Ceiling(readCount / 8d);
                        for (int i = 0; i < k; i++)
                        {
                            sb.Append(BitConverter.ToString(end, i * 8));
                        }
                    }

                    return sb.ToString();
                }
            }
            catch { 
            // A unique GUID keeps unreadable or locked files out of every group.
            return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Lazily yields every file of every group, in group order.
        /// </summary>
        public static IEnumerable<FileInfo> Flatten(this IEnumerable<IGrouping<String, FileInfo>> fi)
        {

            foreach (var item in fi)
            {

                foreach (var item2 in item)
                {
                    yield return item2;
                }
            }
        }
        /// <summary>
        /// Same as the file overload, for directory groupings.
        /// </summary>
        public static IEnumerable<DirectoryInfo> Flatten(this IEnumerable<IGrouping<String, DirectoryInfo>> fi)
        {

            foreach (var item in fi)
            {

                foreach (var item2 in item)
                {
                    yield return item2;
                }
            }
        }

        /// <summary>
        /// Each file of a group not yet placed becomes a seed with a new id; gid runs across all
        /// input groups, so ids never collide between them. A later file joins the seed only when
        /// every enabled rate passes; a failing enabled rate skips it through continue. If no rate
        /// is enabled, one stays false and nothing joins, so each seed is dropped as a group of
        /// one.
        /// </summary>
        public static IEnumerable<IGrouping<string, FileInfo>> MusicCompare(this IEnumerable<IGrouping<String, FileInfo>> fi,MusicFilesModel mmodel)
        {
            IList<MusicFileInfo> result = new List<MusicFileInfo>();
            int gid = 0;
            foreach (var item in fi)
            {
                // Tags are read here, so every file in the group is opened through TagLib once.
                MusicFileInfo[] musics = item.Select(m => new MusicFileInfo(m)).ToArray();
                // The last element never seeds a group; it can only join an earlier one.
                for (int i = 0; i < musics.Length - 1; i++)
                {
                    // Contains compares by reference, since MusicFileInfo does not override
                    // Equals; this works because each file has one object in musics.
                    if (!result.Contains(musics[i]))
                    {
                        gid++;

                        musics[i].Group = gid.ToString();
                        result.Add(musics[i]);
                        for (int j = 1; j < musics.Length; j++)
                        {
                            if (!result.Contains(musics[j]))
                            {
                                bool one = false;
                                if (mmodel.TitleRate != null && mmodel.TitleRate.Enabled)
                                {
                                    // Compute returns 0–100, so a Rate above 100 never passes and
                                    // a Rate of 0 always does.
                                    if (Compute(musics[i].Title, musics[j].Title) >= mmodel.TitleRate.Rate)
                                    {                                        
                                        one = true;
                                    }
                                    else {
                                        continue;
                                    }
                                }
                                if (mmodel.AristRate != null && mmodel.AristRate.Enabled)
                                {
                                    if (Compute(musics[i].Arist, musics[j].Arist) >= mmodel.AristRate.Rate)
                                    {
                                       one = true;
                                    }
                                    else {
                                        continue;
                                    }
                                }
                                if (mmodel.AlbumRate != null && mmodel.AlbumRate.Enabled)
                                {
                                    if (Compute(musics[i].Album, musics[j].Album) >= mmodel.AlbumRate.Rate)
                                    {
                                       one = true;
                                   }
                                    else
                                    {
                                        continue;
                                    }
                                }                                
                                // True only when at least one enabled rate passed; reaching this
                                // point means none failed.
                                if (one)
                                {
                                    musics[j].Group = gid.ToString();
                                    result.Add(musics[j]);
                                }
                            }
                        }
                    }
                }
            }

            // Unmatched seeds are dropped, as every other engine drops groups of one.
            return result.GroupBy(n=>n.Group,m=>m.BaseFile).Where(n => n.Count() > 1);
        }
        /// <summary>
        /// Returns a 0–100 similarity from the Levenshtein edit distance scaled by the longer
        /// length with integer division. Example: "kitten" and "sitting" have distance 3 and longer
        /// length 7, so 300 / 7 = 42 and the result is 58. Null or empty input on either side
        /// returns 0.
        /// </summary>
        public static int Compute(string s, string t)
        {

            if (String.IsNullOrEmpty(s) || String.IsNullOrEmpty(t)) return 0;



            int n = s.Length;

            int m = t.Length;

            int[,] d = new int[n + 1, m + 1];



            //初始化

            if (n == 0) return m;

            if (m == 0) return n;



            // First column and first row hold the cost of deleting or inserting every character up
            // to that index.
            for (int i = 0; i <= n; d[i, 0] = i++) ;

            for (int j = 0; j <= m; d[0, j] = j++) ;



            for (int i = 1; i <= n; ++i)
            {

                for (int j = 1; j <= m; ++j)
                {
                    int cost = (t[j - 1] == s[i - 1]) ? 0 : 1;
                    // Each cell takes the cheapest of deletion, insertion, or substitution, which
                    // is free when the characters match.
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                }
            }

            return 100 - d[n, m] * 100 / (((n) > (m)) ? (n) : (m));

        }
       

        /// <summary>
        /// Concatenates the strings in order; an empty sequence gives an empty string.
        /// </summary>
        public static string SumStr(this IEnumerable<string> con) {

            StringBuilder sb = new StringBuilder();
            foreach (var item in con)
            {
                sb.Append(item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Divides by 1024 while the value exceeds 1024, up to GB, truncating each time: 1536 gives
        /// "1 KB", 1024 stays "1024 bytes", and 5 TB shows as "5120 GB".
        /// </summary>
        public static string FormatFileSize(this long fileSize)
        {
            string[] sizes = { "bytes", "KB", "MB", "GB" };
            long order = 0;
            while (fileSize > 1024 && order < sizes.Length - 1)
            {
                order++;
                fileSize = fileSize / 1024;
            }
            return String.Concat(fileSize, " ", sizes[order]);
        }
    }
}
