/*
 * Checks the filter settings, the similarity score and the size text against files written into a
 * fresh temporary folder. Each filter case builds a new finder over that folder, changes its
 * settings and runs a File Name scan, so the rows that come back are exactly the files the filter
 * lets through. Because every case starts from a new finder, no setting carries over into the next
 * case.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DuplicateFileFinderLib.Tests
{
    public class RuleTests : TempFolder
    {
        /// <summary>
        /// Every file is named f, so a File Name scan lists all the files that pass the filter.
        /// </summary>
        private string[] Passing(Action<Filter> set)
        {
            var finder = Finder("");
            set(finder.Filter);
            // A name group needs at least two files named f, which every case below provides, and
            // the ordinal sort lets the result be compared as a fixed array.
            return finder.MatchFileName(MatchTypeFileName.SameFileNames)
                .Select(n => Relative(n.FileName)).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void Filter_LeavesOutWhatItsSettingsExclude()
        {
            File.SetLastWriteTime(Write("f.txt", new string('t', 10)), new DateTime(2020, 1, 1));
            File.SetLastWriteTime(Write("sub/f.txt", new string('s', 10)), new DateTime(2020, 6, 1));
            Write("f.jpg", new string('j', 100));
            Write("f.gif", new string('g', 120));
            Write("f.png", new string('p', 200));
            Write("f.dll", "library");
            Write(".hidden/f.txt", "hidden");

            // With default settings, the .dll file and the file under the dot-named folder are
            // left out.
            Assert.Equal(new[] { "f.gif", "f.jpg", "f.png", "f.txt", "sub/f.txt" }, Passing(f => { }));
            Assert.Equal(new[] { "f.jpg", "f.png" }, Passing(f => f.SelectedMask = ".jpg;.png"));
            Assert.Equal(new[] { "f.gif", "f.jpg", "f.txt", "sub/f.txt" }, Passing(f => f.ExcludeMask = ".png"));
            Assert.Equal(new[] { "f.gif", "f.jpg", "f.png", "f.txt" }, Passing(f => f.IncludeSubFolders = false));
            Assert.Equal(new[] { "f.gif", "f.jpg", "f.png", "f.txt" }, Passing(f => f.ExclusionPaths.Add(Path.Combine(Root, "sub"))));
            Assert.Equal(new[] { "f.gif", "f.jpg" }, Passing(f =>
            {
                f.FileSizeRange.Enabled = true;
                // Of the files that pass by default, only f.jpg (100 bytes) and f.gif (120) fall
                // within 50..150, while f.png (200) and the 10-byte text files do not.
                f.FileSizeRange.StartSize = 50;
                f.FileSizeRange.EndSize = 150;
            }));
            Assert.Equal(new[] { "f.txt", "sub/f.txt" }, Passing(f =>
            {
                f.DateRange.Enabled = true;
                f.DateRange.StartDate = new DateTime(2019, 1, 1);
                f.DateRange.EndDate = new DateTime(2021, 1, 1);
            }));
            Assert.Equal(new[] { ".hidden/f.txt", "f.gif", "f.jpg", "f.png", "f.txt", "sub/f.txt" }, Passing(f => f.IncludeHiddenFilesAndFolders = true));
            Assert.Equal(new[] { "f.dll", "f.gif", "f.jpg", "f.png", "f.txt", "sub/f.txt" }, Passing(f => f.ProtectSystemFiles = false));
        }

        [Fact]
        public void Compute_GivesSimilarityInPercent()
        {
            Assert.Equal(100, Helpers.Compute("Yesterday", "Yesterday"));
            Assert.Equal(58, Helpers.Compute("kitten", "sitting"));
            // Empty and null input both score 0, so two empty strings do not count as alike.
            Assert.Equal(0, Helpers.Compute("", ""));
            Assert.Equal(0, Helpers.Compute(null, "Yesterday"));
        }

        [Fact]
        public void FormatFileSize_StepsUpPast1024UpToGB()
        {
            Assert.Equal("1024 bytes", 1024L.FormatFileSize());
            // 1536 bytes shows as 1 KB, so the fraction is dropped, and 2048 GB stays in GB
            // because no larger unit follows.
            Assert.Equal("1 KB", 1536L.FormatFileSize());
            Assert.Equal("2048 GB", (2048L << 30).FormatFileSize());
        }
    }
}
