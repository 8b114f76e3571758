/*
 * Finds groups of matching files or folders under a set of root folders and turns them into result
 * rows. Each public Match method first walks Roots through GetFiles or GetDirs, which reset the
 * counters and apply Filter. It then builds a grouping whose keys combine size, name, extension,
 * write time or a per-file value from Helpers, and hands that grouping to TakeResults or
 * TakeFolderResults. The walk runs as soon as a Match method is called, but the grouping is
 * deferred and runs only while the returned sequence is enumerated. The counters and State raise
 * PropertyChanged on every assignment, on the thread doing the work, so a listener can follow
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Threading;

namespace DuplicateFileFinderLib
{
    /// <summary>
    /// Holds one scan's settings (Roots, Filter) and its progress counters. The counters are
    /// instance fields shared by every Match method, so two scans running at once on one instance
    /// write to the same fields.
    /// </summary>
    public class DuplicateFileFinder
    {
        private const byte Duplicate = 1;
        /// <summary>
        /// Write times are compared through this format, which stops at whole seconds, so two times
        /// that differ only in milliseconds give the same key; month, day and hour carry no leading
        /// zero.
        /// </summary>
        private const string DateFormat = "yyyy-M-d H:mm:ss";
        /// <summary>
        /// Joins the parts of a composite group key; for example, size 10 and name report give
        /// "10_report".
        /// </summary>
        private const string GrpSeperator = "_";
        /// <summary>
        /// Backing fields for the public counters below; assign through the properties so that
        /// listeners are notified.
        /// </summary>
        private long fileCount;
        private long duplicatefileCount;
        private long directoryCount;
        private string state;

        /// <summary>
        /// Assigning raises PropertyChanged even when the value is unchanged; the same holds for
        /// the other counters and State.
        /// </summary>
        public long DuplicatefileCount
        {
            get { return duplicatefileCount; }
            set { duplicatefileCount = value; OnPropertyChanged("DuplicatefileCount"); }
        }

        public string State
        {
            get { return state; }
            set { state = value; OnPropertyChanged("State"); }
        }

        /// <summary>
        /// Current invocation list for PropertyChanged, null while there are no subscribers; it is
        /// replaced whole on each add or remove, never changed in place.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Delegates are immutable, so subscribing builds a new combined delegate and swaps it
            // in only if the field still holds the value it was built from. If another thread
            // changed the field in between, CompareExchange returns that other value and the loop
            // retries, so no concurrent subscription is lost.
            add
            {
                PropertyChangedEventHandler current, combined;
                do
                {
                    current = propertyChangedHandler;
                    combined = (PropertyChangedEventHandler)
                    Delegate.Combine(current, value);
                }
                while (
                Interlocked.CompareExchange(ref propertyChangedHandler, combined, current) != current);
            }
            // Same retry loop for unsubscribing; removing the last handler leaves the field null,
            // which OnPropertyChanged checks for.
            remove
            {
                PropertyChangedEventHandler current, combined;
                do
                {
                    current = propertyChangedHandler;
                    combined = (PropertyChangedEventHandler)
                    Delegate.Remove(current, value);
                }
                while (
                Interlocked.CompareExchange(ref propertyChangedHandler, combined, current) != current);
            }
        }

        public long DirectoryCount

        {
            get { return directoryCount; }
            set { directoryCount = value; OnPropertyChanged("DirectoryCount"); }
        }

        public long FileCount
        {
            get { return fileCount; }
            set { fileCount = value; OnPropertyChanged("FileCount"); }
        }

        void OnPropertyChanged(string property)
        {
            // Reads the field once so that a concurrent remove between the null check and the call
            // cannot leave a null to invoke; handlers run synchronously on the calling thread.
            PropertyChangedEventHandler handler = propertyChangedHandler;
            if (handler != null)
            {
                handler(
                this, new PropertyChangedEventArgs(property));
            }
        }



        public Filter Filter { get; set; }
        /// <summary>
        /// Roots are walked in list order; an empty list yields no files and therefore no results.
        /// </summary>
        public IList<DirectoryInfo> Roots { get; set; }

        /// <summary>
        /// Starts with no roots and a default Filter, so a Match call made before Roots is filled
        /// returns no rows.
        /// </summary>
        public DuplicateFileFinder()
        {
            this.Roots = new List<DirectoryInfo>();
            this.Filter = new Filter();
        }

        /// <summary>
        /// Lazily turns each group into rows numbered from 1 in Grup; nothing here, including the
        /// State change, runs until the caller enumerates. Within a group the earliest-created file
        /// gets Selected false and the others true, so the oldest copy is the one left unmarked. A
        /// null result yields no rows and leaves State at the message set first.
        /// </summary>
        public IEnumerable<ResultFileModel> TakeResults(IEnumerable<IGrouping<string, FileInfo>> result)
        {
            this.State = "Generating Results..";
            if (result != null)
            {
                int i = 0;
                foreach (var item in result)
                {
                    i++;
                    bool isFirst = false;
                    // Each group adds all but one of its files: a group of 3 adds 2. Enumerating
                    // the sequence a second time adds the counts again, because nothing here
                    // resets them.
                    DuplicatefileCount = DuplicatefileCount + item.Count() - 1;
                    // OrderBy is ascending and stable, so files with equal creation times keep
                    // their order within the group.
                    foreach (var items in item.OrderBy(f => f.CreationTime))

                    {
                        yield return new ResultFileModel()
                        {
                            FileName = items.FullName,
                            Size = items.Length,
                            ModifiedDate = items.LastWriteTime,
                            Grup = i,
                            Selected = isFirst,
                            OSelected = isFirst,
                            ShortName = Path.GetFileNameWithoutExtension(items.Name),
                            InFolder = items.DirectoryName,
                            Ext = items.Extension

                        };
                        // Becomes true after the first row is yielded, so only the first file of
                        // each group starts unselected; OSelected gets the same starting value as
                        // Selected.
                        if (isFirst == false) { isFirst = true; }

                    }
                }
                // Reached only after the caller has enumerated every row; stopping early leaves
                // State at "Generating Results..".
                this.State = "Process Completed.";

            }
        }
        /// <summary>
        /// Folder counterpart of TakeResults, with the same numbering, creation-time ordering and
        /// selection. It does not touch DuplicatefileCount, which GetDirs left at zero.
        /// </summary>
        public IEnumerable<ResultFolderModel> TakeFolderResults(IEnumerable<IGrouping<string, DirectoryInfo>> result)
        {
            this.State = "Generating Results..";
            if (result != null)
            {
                int i = 0;
                foreach (var item in result)
                {
                    i++;
                    bool isFirst = false;
                    foreach (var items in item.OrderBy(m => m.CreationTime))
                    {
                        // EnumerateFiles lists lazily, so Sum and Count below each list the folder
                        // again. Both cover only the folder's own files, whatever Filter says.
                        var files = items.EnumerateFiles();
                        yield return new ResultFolderModel()
                        {
                            FolderName = items.FullName,
                            Size = files.Select(m => m.Length).Sum(),
                            FileCount = files.Count(),
                            Grup = i,
                            Selected = isFirst,
                            OSelected = isFirst,
                            ShortName = items.Name,
                            ModifiedDate = items.LastWriteTime
                        };
                        if (isFirst == false) { isFirst = true; }

                    }
                }
                this.State = "Process Completed.";
            }
        }

        /// <summary>
        /// Adds the files of dir that pass Filter to the shared list, then recurses into the
        /// subfolders that pass the folder rules if IncludeSubFolders is set. ProtectedExtensions
        /// is consulted only while ProtectSystemFiles is on, and hidden files stay only while
        /// IncludeHiddenFilesAndFolders is on. The dir passed in is never checked against the
        /// folder rules itself.
        /// </summary>
        private void FindFiles(IList<FileInfo> temp, DirectoryInfo dir, string[] extensions = null, string[] excludeextensions = null)
        {
            // Counts every folder visited, roots included, across the whole walk.
            DirectoryCount++;
            // Extensions are matched by equality, ignoring case, against FileInfo.Extension,
            // which includes the leading dot. A mask entry must look like ".mp3": "mp3" and
            // "*.mp3" do not match a file named x.mp3, while ".MP3" does. Files with the System
            // attribute are always left out.
            var files = dir.GetFiles()
                            .Where(n =>
                                (extensions == null || extensions.Contains(n.Extension, StringComparer.OrdinalIgnoreCase))
                                && (excludeextensions == null || !excludeextensions.Contains(n.Extension, StringComparer.OrdinalIgnoreCase))
                                && !n.Attributes.HasFlag(FileAttributes.System)
                                && (this.Filter.ProtectSystemFiles ? !this.Filter.ProtectedExtensions.Contains(n.Extension, StringComparer.OrdinalIgnoreCase) : true)
                                && (this.Filter.IncludeHiddenFilesAndFolders ? true : !n.Attributes.HasFlag(FileAttributes.Hidden))
                                &&
                                (

                                    this.Filter.DateRange.Enabled == false ? true
                                    :

                                   (this.Filter.DateRange.StartDate == null && this.Filter.DateRange.EndDate == null) ? true
                                   :
                                        (this.Filter.DateRange.StartDate == null && this.Filter.DateRange.EndDate != null && this.Filter.DateRange.EndDate >= n.LastWriteTime) ? true
                                        :
                                           (this.Filter.DateRange.EndDate == null && this.Filter.DateRange.StartDate != null && this.Filter.DateRange.StartDate <= n.LastWriteTime) ? true
                                           :
                                              (n.LastWriteTime >= this.Filter.DateRange.StartDate && this.Filter.DateRange.EndDate == null) ? false
                                              :
                                                (n.LastWriteTime >= this.Filter.DateRange.StartDate && n.LastWriteTime <= this.Filter.DateRange.EndDate) ? true
                                                : false

                                )
                                &&
                                (


                                    this.Filter.FileSizeRange.Enabled == false ? true :
                                    (this.Filter.FileSizeRange.StartSize == null && this.Filter.FileSizeRange.EndSize == null) ? true :
                                    (this.Filter.FileSizeRange.StartSize == null && this.Filter.FileSizeRange.EndSize != null && n.Length <= this.Filter.FileSizeRange.EndSize) ? true :
                                    (this.Filter.FileSizeRange.EndSize == null && this.Filter.FileSizeRange.StartSize != null && n.Length >= this.Filter.FileSizeRange.StartSize) ? true :
                                    (n.Length >= this.Filter.FileSizeRange.StartSize && n.Length <= this.Filter.FileSizeRange.EndSize) ? true : false
                                )
                                 )
                                .Select(n => n);
            // The query above runs here. Its date test keeps a file when LastWriteTime lies within
            // StartDate..EndDate inclusive, and a missing bound leaves that side open; with only
            // StartDate set, older files drop out. The size test does the same on Length: with
            // StartSize 100 and EndSize 200, files of 100 and 200 bytes stay and one of 201 goes.
            // Either test passes everything when its Enabled is false or both of its bounds are
            // missing.
            foreach (var item in files)
            {
                temp.Add(item);
            }
            // temp is shared across the whole walk, so this is a running total of kept files, not
            // the count for this folder.
            FileCount = temp.Count;
            if (this.Filter.IncludeSubFolders)
            {
                // A failure while listing subfolders ends the search at this level; a subfolder
                // that fails is passed over, and its later siblings are still searched. Files
                // already added to temp stay there. Only the GetFiles call above, outside the try,
                // lets an exception reach the caller.
                try
                {
                    // A ProtectedFolders match by Name counts only while ProtectSytemFolder is on.
                    // An ExclusionPaths match by FullName removes that folder and everything under
                    // it, since the walk never enters it. System folders are always skipped, and
                    // hidden ones unless IncludeHiddenFilesAndFolders is on.
                    var dirs = dir.GetDirectories()
                                .Where(n => (!this.Filter.ProtectSytemFolder || !this.Filter.ProtectedFolders.Contains(n.Name))
                                    && !this.Filter.ExclusionPaths.Contains(n.FullName)
                                    && !n.Attributes.HasFlag(FileAttributes.System)
                               && (this.Filter.IncludeHiddenFilesAndFolders || !n.Attributes.HasFlag(FileAttributes.Hidden)))
                                .Select(n => n);
                    foreach (var item in dirs)
                    {
                        try
                        {
                            // The same extension lists are passed down, so every level uses the
                            // same masks.
                            FindFiles(temp, item, extensions, excludeextensions);
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Each folder is added once its children are listed and before they are searched, so roots
        /// and empty folders are included too, while a folder that cannot be listed is left out, as
        /// its files could not be compared. This recursion does not consult IncludeSubFolders.
        /// Each call catches its own failures, so the remaining siblings are still searched.
        /// </summary>
        private void FindDirectories(IList<DirectoryInfo> temp, DirectoryInfo dir)
        {
            try
            {
                // ToArray runs the folder filters once, inside the try, before dir is recorded.
                var dirs = dir.GetDirectories()
                   .Where(n => (!this.Filter.ProtectSytemFolder || !this.Filter.ProtectedFolders.Contains(n.Name))
                        && !this.Filter.ExclusionPaths.Contains(n.FullName)
                        && !n.Attributes.HasFlag(FileAttributes.System)
                        && (this.Filter.IncludeHiddenFilesAndFolders || !n.Attributes.HasFlag(FileAttributes.Hidden)))
                   .Select(n => n).ToArray();

                // DirectoryCount is taken from the list, so it counts folders recorded across all
                // roots so far, not every folder visited.
                temp.Add(dir);
                DirectoryCount = temp.Count;


                for (int j = 0; j < dirs.Count(); j++)
                {
                    FindDirectories(temp, dirs[j]);
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// Resets the counters and State, builds the include and exclude lists from the Filter
        /// masks, then walks every root into one shared list. A non-empty SelectedMask other than
        /// ".*" replaces the extensions argument, and a non-empty ExcludeMask replaces
        /// excludeextensions, so a caller's list applies only while the matching mask is empty.
        /// </summary>
        private IList<FileInfo> GetFiles(string[] extensions = null, string[] excludeextensions = null)
        {
            FileCount = 0;
            DirectoryCount = 0;
            this.State = "Compare process started...";
            DuplicatefileCount = 0;
            // Masks are split on semicolons with empty parts dropped: ".mp3;;.wav;" gives ".mp3"
            // and ".wav". Parts are not trimmed, so ".mp3; .wav" yields " .wav", which matches no
            // extension.
            char[] separator = { ';' };

            if (!String.IsNullOrEmpty(this.Filter.SelectedMask) && this.Filter.SelectedMask != ".*")
            {
                extensions = this.Filter.SelectedMask.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }

            if (!String.IsNullOrEmpty(this.Filter.ExcludeMask))
            {
                excludeextensions = this.Filter.ExcludeMask.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }

            IList<FileInfo> temp = new List<FileInfo>();

            // An exception from listing a root's own files stops this loop and reaches the Match
            // method's caller at call time, before any grouping.
            for (int i = 0; i < Roots.Count; i++)
            {
                FindFiles(temp, Roots[i], extensions, excludeextensions);
            }

            return temp;
        }


        /// <summary>
        /// Resets the same counters and walks every root through FindDirectories; Filter masks and
        /// the date and size ranges play no part in folder matching.
        /// </summary>
        private IList<DirectoryInfo> GetDirs()
        {
            FileCount = 0;
            DirectoryCount = 0;
            DuplicatefileCount = 0;
            this.State = "Compare process started...";
            IList<DirectoryInfo> temp = new List<DirectoryInfo>();

            for (int i = 0; i < Roots.Count; i++)
            {
                FindDirectories(temp, Roots[i]);
            }

            return temp;
        }


        /// <summary>
        /// Groups files in two stages. The first stage keys on size plus the attributes the match
        /// type names and keeps groups of two or more. The files of those groups are then regrouped
        /// by Helpers.ComputeByte plus the same attributes. A file whose first-stage key is unique
        /// never reaches ComputeByte. A match type not listed below leaves result null, which
        /// yields no rows.
        /// </summary>
        public IEnumerable<ResultFileModel> MatchContentBytebyByte(MatchTypeByteByte matchtype)
        {
            IEnumerable<IGrouping<string, FileInfo>> result = null;
            IList<FileInfo> files = GetFiles();
            this.State = "Processing Compare Started Between Files..";

            switch (matchtype)
            {
                case MatchTypeByteByte.None:
                    // Example: a.txt and b.txt of 10 bytes and c.txt of 20 bytes give keys "10",
                    // "10" and "20"; only a and b move on to the second stage.
                    result = files.GroupBy(n => n.Length.ToString())
                        .Where(n => n.Count() > 1)
                        .Flatten().GroupBy(n => Helpers.ComputeByte(n))
                        .Where(n => n.Count() > 1)
                        .Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileNames:
                    // Names compare without extension and case-sensitively, since GroupBy uses the
                    // default string comparer: report.txt and report.doc match, Report.txt and
                    // report.txt do not. The name is repeated in the second key because the second
                    // grouping runs over all surviving files together, and only a key part keeps
                    // them apart.
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name))
                      .Where(n => n.Count() > 1).Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileExtensions:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Extension)
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + n.Extension)
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeByteByte.SameDateTime:
                    // Write times are keyed through DateFormat, so they match to the whole second.
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileNames_SameFileExtensions:
                    // Name includes the extension, so both must be equal, as in the key
                    // "10_report.txt".
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Name)
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + n.Name)
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileNames_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Extension + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + n.Extension + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeByteByte.SameFileNames_SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Name + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Flatten().GroupBy(n => Helpers.ComputeByte(n) + GrpSeperator + n.Name + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Select(n => n);
                    break;

            }

            return TakeResults(result);


        }
        /// <summary>
        /// Single-stage grouping on metadata only: file contents are never examined, so equal keys
        /// do not imply equal data. Groups of one are dropped, and a match type not listed yields
        /// no rows.
        /// </summary>
        public IEnumerable<ResultFileModel> MatchFileName(MatchTypeFileName matchtype)
        {
            this.State = "Processing Compare Started Between Files..";
            IEnumerable<IGrouping<string, FileInfo>> result = null;
            IList<FileInfo> files = GetFiles();
            switch (matchtype)
            {
                case MatchTypeFileName.SameFileNames:
                    result = files.GroupBy(n => Path.GetFileNameWithoutExtension(n.Name))
                                 .Where(n => n.Count() > 1).Select(n => n);
                    break;
                case MatchTypeFileName.SameFileExtensions:
                    // Extension keeps its leading dot and its case: .JPG and .jpg form separate
                    // groups, and all files without an extension share the empty key.
                    result = files.GroupBy(n => n.Extension)
                                .Where(n => n.Count() > 1)
                                .Select(n => n);
                    break;
                case MatchTypeFileName.SameDateTime:
                    result = files.GroupBy(n => n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                               .Where(n => n.Count() > 1)
                               .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileSizes:
                    result = files.GroupBy(n => n.Length.ToString())
                                .Where(n => n.Count() > 1)
                                .Select(n => n);
                    break;

                case MatchTypeFileName.SameFileNames_SameFileExtensions:
                    result = files.GroupBy(n => n.Name)
                                .Where(n => n.Count() > 1)
                                .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileNames_SameDateTime:
                    result = files.GroupBy(n => Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                               .Where(n => n.Count() > 1)
                               .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Extension + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                                 .Where(n => n.Count() > 1)
                                 .Select(n => n);
                    break;
                case MatchTypeFileName.SameDateTime_SameFileSizes:
                    // A long concatenated with a string becomes its decimal text, so this key
                    // reads as "2048_" followed by the formatted write time.
                    result = files.GroupBy(n => n.Length + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                                   .Where(n => n.Count() > 1)
                                   .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileExtensions_SameFileSizes:
                    result = files.GroupBy(n => n.Length + GrpSeperator + n.Extension)
                                  .Where(n => n.Count() > 1)
                                  .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileNames_SameFileSizes:
                    result = files.GroupBy(n => n.Length + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name))
                                  .Where(n => n.Count() > 1)
                                  .Select(n => n);
                    break;

                case MatchTypeFileName.SameFileNames_SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Name + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                               .Where(n => n.Count() > 1)
                               .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileNames_SameDateTime_SameFileSizes:
                    result = files.GroupBy(n => Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture) + GrpSeperator + n.Length)
                                   .Where(n => n.Count() > 1)
                                   .Select(n => n);

                    break;
                case MatchTypeFileName.SameFileNames_SameFileExtensions_SameFileSizes:
                    result = files.GroupBy(n => n.Name + GrpSeperator + n.Length)
                                 .Where(n => n.Count() > 1)
                                 .Select(n => n);
                    break;
                case MatchTypeFileName.SameDateTime_SameFileExtensions_SameFileSizes:
                    result = files.GroupBy(n => n.Extension + GrpSeperator + n.Length + GrpSeperator + n.LastWriteTime.ToString(DateFormat))
                               .Where(n => n.Count() > 1)
                               .Select(n => n);
                    break;
                case MatchTypeFileName.SameFileNames_SameFileExtensions_SameDateTime_SameFileSizes:
                    result = files.GroupBy(n => n.Name + GrpSeperator + n.Length + GrpSeperator + n.LastWriteTime.ToString(DateFormat))
                               .Where(n => n.Count() > 1)
                               .Select(n => n);
                    break;
            }
            return TakeResults(result);
        }

        /// <summary>
        /// Same two-stage scheme as MatchContentBytebyByte, with Helpers.ComputeSHA1Hash as the
        /// second-stage value. Each case keys the same attributes in both stages.
        /// </summary>
        public IEnumerable<ResultFileModel> MatchContentSHA1Hash(MatchTypeSha1Hash matchtype)
        {
            this.State = "Processing Compare Started Between Files..";
            IEnumerable<IGrouping<string, FileInfo>> result = null;
            IList<FileInfo> files = GetFiles();
            switch (matchtype)
            {
                case MatchTypeSha1Hash.None:
                    result = files.GroupBy(n => n.Length.ToString())
                        .Where(n => n.Count() > 1)
                        .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n))
                        .Where(n => n.Count() > 1)
                        .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileNames:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name))
                      .Where(n => n.Count() > 1).Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileExtensions:
                    // This first key has no separator, giving for example "10.txt"; the
                    // extension's leading dot keeps the two parts apart.
                    result = files.GroupBy(n => n.Length.ToString() + n.Extension)
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + n.Extension)
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileNames_SameFileExtensions:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Name)
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + n.Name)
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileNames_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + Path.GetFileNameWithoutExtension(n.Name) + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Extension + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + n.Extension + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Where(n => n.Count() > 1)
                      .Select(n => n);
                    break;
                case MatchTypeSha1Hash.SameFileNames_SameFileExtensions_SameDateTime:
                    result = files.GroupBy(n => n.Length.ToString() + GrpSeperator + n.Name + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Flatten().GroupBy(n => Helpers.ComputeSHA1Hash(n) + GrpSeperator + n.Name + GrpSeperator + n.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture))
                     .Where(n => n.Count() > 1)
                     .Select(n => n);
                    break;
            }

            return TakeResults(result);
        }
        /// <summary>
        /// Scans only the listed audio and video extensions unless SelectedMask is set, which
        /// replaces them. Files are grouped by size first. The size groups then go to
        /// Helpers.MusicCompare or, when UseId3TagsandContentMatch is set, through the same
        /// ComputeByte regrouping as MatchContentBytebyByte. A null mmmodel throws
        /// NullReferenceException during the call, after the walk.
        /// </summary>
        public IEnumerable<ResultFileModel> MatchMusicFiles(MusicFilesModel mmmodel)
        {
            this.State = "Processing Compare Started Between Files..";
            IEnumerable<IGrouping<string, FileInfo>> result = null;
            // Lower-case entries still match upper-case extensions, because FindFiles compares
            // ignoring case.
            string[] musicextensions = { ".mp3", ".aif", ".wav", ".ogg", ".mp4", ".aac", ".wmv" };
            IList<FileInfo> files = GetFiles(musicextensions);
            if (mmmodel.UseId3TagsandContentMatch == false)
            {
                // Only groups of two or more same-sized files are passed on, together with the
                // model.
                result = Helpers.MusicCompare(files.GroupBy(n => n.Length.ToString())
                      .Where(n => n.Count() > 1), mmmodel);
            }
            else
            {
                if (mmmodel.UseId3TagsandContentMatch)
                {

                    result = files.GroupBy(n => n.Length.ToString())
                      .Where(n => n.Count() > 1)
                    .Flatten().GroupBy(n => Helpers.ComputeByte(n))
                    .Where(n => n.Count() > 1)
                    .Select(n => n);
                }
            }
            return TakeResults(result);

        }

        /// <summary>
        /// Compares folders by their own files only, never by their subfolders, and lists each
        /// folder again on every EnumerateFiles call. The first stage groups by file count plus
        /// name and/or total size, as the match type asks. The survivors are regrouped by SumStr
        /// over the ComputeByte value of each file. Filter masks and ranges are not applied to
        /// these files.
        /// </summary>
        public IEnumerable<ResultFolderModel> MatchFolders(FolderMatchType matchtype)
        {
            // Folders without files of their own hold nothing to compare, so they are left out.
            IList<DirectoryInfo> directories = GetDirs().Where(n => n.EnumerateFiles().Any()).ToList();
            this.State = "Processing Compare Started Between Files..";
            IEnumerable<IGrouping<string, DirectoryInfo>> result = null;
            switch (matchtype)
            {
                case FolderMatchType.None:
                    // EnumerateFiles lists only the folder's own files, not those in subfolders.
                    result = directories
                       .GroupBy(n => n.EnumerateFiles().Count().ToString())
                       .Where(n => n.Count() > 1)
                       .Flatten().GroupBy(n => n.EnumerateFiles().Select(k => Helpers.ComputeByte(k)).SumStr())
                       .Where(n => n.Count() > 1)
                       .Select(n => n);
                    break;
                case FolderMatchType.FolderName:
                    result = directories
                       .GroupBy(n => n.Name + GrpSeperator + n.EnumerateFiles().Count().ToString())
                       .Where(n => n.Count() > 1)
                       .Flatten().GroupBy(n => n.EnumerateFiles().Select(k => Helpers.ComputeByte(k)).SumStr())
                       .Where(n => n.Count() > 1)
                       .Select(n => n);
                    break;
                case FolderMatchType.FolderSize:
                    result = directories
                       .GroupBy(n => n.EnumerateFiles().Count() + GrpSeperator + n.EnumerateFiles().Select(m => m.Length).Sum())
                       .Where(n => n.Count() > 1)
                       .Flatten().GroupBy(n => n.EnumerateFiles().Select(k => Helpers.ComputeByte(k)).SumStr())
                       .Where(n => n.Count() > 1)
                       .Select(n => n);
                    break;
                case FolderMatchType.FolderName_FolderSize:
                    result = directories
                       .GroupBy(n => n.Name + GrpSeperator + n.EnumerateFiles().Count() + GrpSeperator + n.EnumerateFiles().Select(m => m.Length).Sum())
                       .Where(n => n.Count() > 1)
                        .Flatten().GroupBy(n => n.EnumerateFiles().Select(k => Helpers.ComputeByte(k)).SumStr())
                       .Where(n => n.Count() > 1)
                       .Select(n => n);
                    break;

            }
            // Returns lazily; the second-stage ComputeByte work runs only as the rows are
            // enumerated.
            return TakeFolderResults(result);


        }

        /// <summary>
        /// Keeps files whose size no other file shares, then keeps those whose ComputeByte value is
        /// also unshared among them. A file that shares its size with any other is dropped in the
        /// first stage and never reaches ComputeByte. Each group holds one file, so
        /// DuplicatefileCount gains nothing and every row has Selected false. It leaves State at
        /// the message GetFiles set.
        /// </summary>
        public IEnumerable<ResultFileModel> MatchUniqueFiles()
        {
            IList<FileInfo> files = GetFiles();
            IEnumerable<IGrouping<string, FileInfo>> result = files
                                                        .GroupBy(n => n.Length.ToString())
                                                        .Where(n => n.Count() == 1)
                                                        .Flatten().GroupBy(n => Helpers.ComputeByte(n))
                                                        .Where(n => n.Count() == 1)
                                                        .Select(n => n);

            return TakeResults(result);
        }
    }
}
