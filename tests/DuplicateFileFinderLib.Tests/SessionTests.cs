/*
 * Checks that settings and saved results come back from disk as they went in. The settings case
 * points the app's base directory at the temporary folder, so Options.Load and Options.Save use
 * user_settings.bin there, and then restores the previous value. The session case saves a scan's
 * file rows, and then a folder scan's rows, to one .duplicate file and reads each back field by
 * field.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The settings test points the program's folder at its own temporary folder for a while.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuplicateFileFinderLib.Tests
{
    public class SessionTests : TempFolder
    {
        [Fact]
        public void Settings_ComeBackAsSavedAndFallBackToDefaults()
        {
            // The previous value, possibly null, is kept so that the finally block can restore it
            // even when an assert fails.
            object baseDirectory = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);
            try
            {
                // No settings file exists yet, so Load returns the defaults, including engine 1.
                Assert.Equal(1, Options.Load().SelectedEngine);

                var saved = new Options()
                {
                    SelectedEngine = 4,
                    IncludeSubFolders = false,
                    FilterFileMask = ".mp3;.wav",
                    IsEnabledSizeRange = true,
                    StartSizeRange = 5,
                    EndSizeMaskIndex = 2,
                    StartDateTimeRange = new DateTime(2021, 3, 4)
                };
                saved.SelectedPaths.Add("/music");
                saved.ExcludedPaths.Add("/music/old");
                Options.Save(saved);
                var loaded = Options.Load();

                Assert.Equal(4, loaded.SelectedEngine);
                Assert.False(loaded.IncludeSubFolders);
                Assert.Equal(".mp3;.wav", loaded.FilterFileMask);
                Assert.True(loaded.IsEnabledSizeRange);
                Assert.Equal(5L, loaded.StartSizeRange);
                Assert.Equal(2, loaded.EndSizeMaskIndex);
                Assert.Equal(new DateTime(2021, 3, 4), loaded.StartDateTimeRange);
                Assert.Equal(new[] { "/music" }, loaded.SelectedPaths);
                Assert.Equal(new[] { "/music/old" }, loaded.ExcludedPaths);

                // An unreadable settings file makes Load fall back to the defaults instead of
                // throwing.
                File.WriteAllText(Path.Combine(Root, "user_settings.bin"), "not settings");
                loaded = Options.Load();

                Assert.Equal(1, loaded.SelectedEngine);
                Assert.Equal(".*", loaded.FilterFileMask);
                Assert.Empty(loaded.SelectedPaths);
            }
            finally
            {
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
            }
        }

        [Fact]
        public void Session_KeepsFilesWithMarksAndGroupsAndFolders()
        {
            Write("a/x.txt", "same text");
            Write("b/x.txt", "same text");
            Write("a/y.txt", "more text");
            Write("b/y.txt", "more text");
            var files = Finder("").MatchContentBytebyByte(MatchTypeByteByte.None).ToList();
            // Flipping every mark gives Selected values that the scan did not produce, and the
            // round trip must keep them.
            files.ForEach(n => n.Selected = !n.Selected);
            string path = Path.Combine(Root, "files.duplicate");

            SaveModel.Save(new SaveModel() { Files = files }, path);
            var model = SaveModel.Load(path);

            // Two pairs of equal files give four rows, and a model saved without folders loads
            // with an empty, non-null folder list.
            Assert.Equal(4, model.Files.Count);
            Assert.Equal(files.Select(n => new { n.FileName, n.Selected, n.OSelected, n.Grup, n.Size }),
                model.Files.Select(n => new { n.FileName, n.Selected, n.OSelected, n.Grup, n.Size }));
            Assert.Empty(model.Folders);

            var folders = Finder("a", "b").MatchFolders(FolderMatchType.None).ToList();
            SaveModel.Save(new SaveModel() { Folders = folders }, path);
            model = SaveModel.Load(path);

            Assert.Empty(model.Files);
            // Folders a and b hold the same two files, so they form one group of two.
            Assert.Equal(2, model.Folders.Count);
            Assert.Equal(folders.Select(n => new { n.FolderName, n.Selected, n.Grup, n.FileCount, n.Size }),
                model.Folders.Select(n => new { n.FolderName, n.Selected, n.Grup, n.FileCount, n.Size }));

            // A missing file loads as an empty model instead of throwing.
            model = SaveModel.Load(Path.Combine(Root, "missing.duplicate"));

            Assert.Empty(model.Files);
            Assert.Empty(model.Folders);
        }
    }
}
