/*
 * Runs each kind of duplicate scan over small trees written into a temporary folder and checks
 * which files or folders end up grouped together. Each expected group is compared as a sorted,
 * space-joined list of paths, and Groups also requires each group to keep one row unmarked.
 * DuplicatefileCount is checked as the number of marked rows, which is each group's size less one.
 * Further cases cover the progress properties raised during a scan and the skipping of protected
 * folder names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace DuplicateFileFinderLib.Tests
{
    public class ScanTests : TempFolder
    {
        /// <summary>
        /// Exactly 48 ASCII characters, so each copy is a 48-byte file.
        /// </summary>
        private const string Content = "the same forty-eight bytes in every copy of it..";

        [Fact]
        public void ByteByByte_GroupsEqualContentAcrossRootsAndSplitsByName()
        {
            Write("r1/a.txt", Content);
            Write("r2/a.txt", Content);
            Write("r2/sub/b.txt", Content);
            // Same length as Content but different bytes, so equal sizes alone do not make a
            // duplicate.
            Write("r1/other.txt", new string('x', Content.Length));
            // The two empty files are not grouped, although their contents are equal.
            Write("r1/empty1.txt", "");
            Write("r2/empty2.txt", "");
            var finder = Finder("r1", "r2");

            var rows = finder.MatchContentBytebyByte(MatchTypeByteByte.None).ToList();

            Assert.Equal(new[] { "r1/a.txt r2/a.txt r2/sub/b.txt" }, Groups(rows));
            // Three copies in one group leave two marked: 3 - 1 = 2.
            Assert.Equal(2, finder.DuplicatefileCount);

            // The same finder scans again, and this time b.txt drops out because its name differs,
            // leaving a pair and a count of 1.
            rows = finder.MatchContentBytebyByte(MatchTypeByteByte.SameFileNames).ToList();

            Assert.Equal(new[] { "r1/a.txt r2/a.txt" }, Groups(rows));
            Assert.Equal(1, finder.DuplicatefileCount);
        }

        [Fact]
        public void Sha1Hash_ReadsTheWholeContent()
        {
            // The third file differs only at byte 60, which the byte by byte sample never reads.
            string text = new string('a', 100);
            Write("a.bin", text);
            Write("b/a.bin", text);
            Write("c.bin", text.Substring(0, 60) + "b" + text.Substring(61));
            Write("d.bin", text);
            Write("e/d.bin", text);
            var finder = Finder("");

            var rows = finder.MatchContentSHA1Hash(MatchTypeSha1Hash.None).ToList();

            Assert.Equal(new[] { "a.bin b/a.bin d.bin e/d.bin" }, Groups(rows));
            // One group of four with one row unmarked gives 4 - 1 = 3, and c.bin is absent because
            // its content differs.
            Assert.Equal(3, finder.DuplicatefileCount);

            // Same content under two names stays in two groups when the name must match too.
            rows = finder.MatchContentSHA1Hash(MatchTypeSha1Hash.SameFileNames).ToList();

            Assert.Equal(new[] { "a.bin b/a.bin", "d.bin e/d.bin" }, Groups(rows));
        }

        [Fact]
        public void FileName_GroupsSameNamesWhateverTheContent()
        {
            Write("x/report.txt", "one");
            Write("y/report.doc", "something else");
            Write("z/notes.txt", "one");
            var finder = Finder("");

            var rows = finder.MatchFileName(MatchTypeFileName.SameFileNames).ToList();

            // report.txt and report.doc pair up, so the extension is not part of the compared
            // name, while notes.txt stays out even though its content equals report.txt's.
            Assert.Equal(new[] { "x/report.txt y/report.doc" }, Groups(rows));
            Assert.Equal(1, finder.DuplicatefileCount);
        }

        [Fact]
        public void SameDate_GroupsByWriteTimeAndReportsIt()
        {
            // A write time after the creation time, which the rows must not report instead.
            var date = DateTime.Today.AddYears(1).AddHours(3);
            File.SetLastWriteTime(Write("a.txt", "a"), date);
            // b.txt is twice as long as a.txt, so only the write time puts them together, and
            // c.txt, one day later, stays out.
            File.SetLastWriteTime(Write("b.txt", "bb"), date);
            File.SetLastWriteTime(Write("c.txt", "c"), date.AddDays(1));

            var rows = Finder("").MatchFileName(MatchTypeFileName.SameDateTime).ToList();

            Assert.Equal(new[] { "a.txt b.txt" }, Groups(rows));
            // Every returned row, which here means a.txt and b.txt, reports the write time that
            // was set.
            Assert.All(rows, n => Assert.Equal(date, n.ModifiedDate));
        }

        [Fact]
        public void Music_GroupsSimilarTagsOrEqualContent()
        {
            string yesterday = WriteMp3("yesterday.mp3", "Yesterday", 1);
            WriteMp3("yesterdaz.mp3", "Yesterdaz", 2);
            WriteMp3("tomorrow.mp3", "Tomorrow!", 3);
            WriteMp3("something.mp3", "Something", 4);
            // An upper-case extension is still a music file.
            File.Copy(yesterday, Path.Combine(Root, "copy.MP3"));
            var finder = Finder("");

            var rows = finder.MatchMusicFiles(new MusicFilesModel()
            {
                TitleRate = new TitleRate() { Enabled = true, Rate = 80 },
                AristRate = new AristRate() { Enabled = false, Rate = 100 },
                AlbumRate = new AlbumRate() { Enabled = false, Rate = 100 }
            }).ToList();

            // At a title rate of 80, Yesterdaz joins Yesterday and its byte copy, which carries
            // the same title, while Tomorrow! and Something stay out; three rows with one unmarked
            // give a count of 2.
            Assert.Equal(new[] { "copy.MP3 yesterday.mp3 yesterdaz.mp3" }, Groups(rows));
            Assert.Equal(2, finder.DuplicatefileCount);

            rows = finder.MatchMusicFiles(new MusicFilesModel() { UseId3TagsandContentMatch = true }).ToList();

            // yesterdaz.mp3 drops out because its payload byte differs, so its tags match but its
            // content does not.
            Assert.Equal(new[] { "copy.MP3 yesterday.mp3" }, Groups(rows));
        }

        /// <summary>
        /// A few silent MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz, 417 bytes each) whose
        /// payload byte tells the files apart, then the tags set through TagLib.
        /// </summary>
        private string WriteMp3(string name, string title, byte payload)
        {
            string path = Path.Combine(Root, name);
            var data = new List<byte>();
            // Eight frames of 4 header bytes plus 413 payload bytes give 8 × 417 = 3336 bytes
            // before the tags are added.
            for (int i = 0; i < 8; i++)
            {
                data.AddRange(new byte[] { 0xFF, 0xFB, 0x90, 0x00 });
                data.AddRange(Enumerable.Repeat(payload, 413));
            }
            File.WriteAllBytes(path, data.ToArray());
            // Artist and album are the same in every file, so only the title and the payload byte
            // set the files apart.
            using (TagLib.File file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.AlbumArtists = new[] { "Artist" };
                file.Tag.Album = "Album";
                file.Save();
            }
            return path;
        }

        [Fact]
        public void Folders_GroupsFoldersHoldingTheSameFiles()
        {
            foreach (string folder in new[] { "a/Photos", "b/Photos", "c/Other" })
            {
                Write(folder + "/1.jpg", "first picture");
                Write(folder + "/2.jpg", "second picture");
            }
            // Folders without files of their own hold nothing to compare.
            Directory.CreateDirectory(Path.Combine(Root, "a/Photos/Empty"));
            Directory.CreateDirectory(Path.Combine(Root, "b/Photos/Nothing"));
            var finder = Finder("a/Photos", "b/Photos", "c/Other");

            var rows = finder.MatchFolders(FolderMatchType.None).ToList();

            // c/Other joins the two Photos folders, so under None the folder names need not match,
            // only their files.
            Assert.Equal(new[] { "a/Photos", "b/Photos", "c/Other" }, rows.Select(n => Relative(n.FolderName)).OrderBy(n => n));
            Assert.All(rows, n => Assert.Equal(1, n.Grup));
            Assert.Single(rows, n => !n.Selected);
            // Each folder counts its two files, so the empty subfolders add nothing.
            Assert.All(rows, n => Assert.Equal(2, n.FileCount));

            rows = finder.MatchFolders(FolderMatchType.FolderName).ToList();

            // Requiring the same folder name leaves c/Other out.
            Assert.Equal(new[] { "a/Photos", "b/Photos" }, rows.Select(n => Relative(n.FolderName)).OrderBy(n => n));
        }

        [Fact]
        public void Unique_ReturnsOnlyFilesOfASizeNoOtherHas()
        {
            Write("a.txt", "12345");
            Write("b.txt", "abcde");
            Write("c.txt", "unique!!");

            var rows = Finder("").MatchUniqueFiles().ToList();

            // a.txt and b.txt share a size of 5 bytes though their contents differ, so neither is
            // unique, and c.txt is the only 8-byte file.
            Assert.Equal(new[] { "c.txt" }, rows.Select(n => Relative(n.FileName)));
        }

        [Fact]
        public void Progress_ReportsCountsAndStates()
        {
            Write("a.txt", Content);
            Write("sub/a.txt", Content);
            Write("sub/b.txt", "other");
            var finder = Finder("");
            var names = new List<string>();
            var states = new List<string>();
            finder.PropertyChanged += (sender, e) =>
            {
                names.Add(e.PropertyName);
                if (e.PropertyName == "State")
                    states.Add(finder.State);
            };

            // ToList enumerates the whole result, so all progress events have been raised before
            // the asserts run.
            finder.MatchContentBytebyByte(MatchTypeByteByte.None).ToList();

            Assert.Contains("FileCount", names);
            Assert.Contains("DirectoryCount", names);
            Assert.Equal(3, finder.FileCount);
            // Two directories are counted: Root itself and sub.
            Assert.Equal(2, finder.DirectoryCount);
            // State changes exactly four times, in this order.
            Assert.Equal(new[] { "Compare process started...", "Processing Compare Started Between Files..",
                "Generating Results..", "Process Completed." }, states);
        }

        [Fact]
        public void ProtectSystemFolders_SkipsProtectedNamesOnlyWhileSet()
        {
            Write("Windows/a.txt", Content);
            Write("Windows/Photos/1.jpg", "picture");
            Write("a.txt", Content);
            Write("Photos/1.jpg", "picture");
            var finder = Finder("");

            // The flag is switched off first so that the Windows folder is scanned like any other.
            finder.Filter.ProtectSytemFolder = false;

            // The ordinal sort puts Windows/a.txt before a.txt because upper-case W comes before
            // lower-case a.
            Assert.Equal(new[] { "Photos/1.jpg Windows/Photos/1.jpg", "Windows/a.txt a.txt" },
                Groups(finder.MatchContentBytebyByte(MatchTypeByteByte.None).ToList()));
            Assert.Equal(new[] { "Photos", "Windows/Photos" },
                finder.MatchFolders(FolderMatchType.FolderName).Select(n => Relative(n.FolderName)).OrderBy(n => n));

            // The same finder is reused, and the changed flag takes effect on its next scan.
            finder.Filter.ProtectSytemFolder = true;

            // With the Windows subtree skipped, the files outside it have no partners and no other
            // folder is named Photos, so both scans come back empty.
            Assert.Empty(finder.MatchContentBytebyByte(MatchTypeByteByte.None).ToList());
            Assert.Empty(finder.MatchFolders(FolderMatchType.FolderName).ToList());
        }
    }
}
