using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DuplicateFileFinder;

namespace DuplicateFileFinder.Controls
{
    /// <summary>
    /// Interaction logic for MoveTo.xaml
    /// </summary>
    public partial class MoveTo
    {
        /// <summary>
        /// Grid the panel reads its rows from; each row is either a ResultFileModel or a
        /// ResultFolderModel.
        /// </summary>
        DataGrid _grid;
        string _dir;
        private Type _restype;

        public MoveTo(Type restype, string dir, DataGrid grid)
        {
            InitializeComponent();

            _dir = dir;
            _grid = grid;
            _restype = restype;

            // The bar counts selected rows only, so an empty or unselected grid leaves Maximum at
            // zero.
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 0;
            foreach (var el in _grid.Items)
            {
                // dynamic lets one Selected check serve both row types, which share no base shown
                // here.
                dynamic iitem;
                if (el is DuplicateFileFinderLib.ResultFileModel)
                    iitem = (DuplicateFileFinderLib.ResultFileModel)el;
                else
                    iitem = (DuplicateFileFinderLib.ResultFolderModel)el;

                if (iitem.Selected)
                    progressBar1.Maximum += 1;
            }

            this.progressBar1.UpdateLayout();
        }


        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority defers the work until after the panel has rendered, so the bar
            // and label are visible while files move.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The last failure, if any, is shown in place of "Completed.".
                string error = null;
                foreach (dynamic el in _grid.Items)
                {
                    if (el is DuplicateFileFinderLib.ResultFileModel)
                    {
                        var item = (DuplicateFileFinderLib.ResultFileModel)el;
                        if (item.Selected && File.Exists(item.FileName))
                        {
                            // Stripping the root keeps the source path below the target, e.g.
                            // C:\a\b.txt with target D:\dup gives D:\dup\a\b.txt. A share root such
                            // as \\server\share has no trailing separator, so the separator left in
                            // front of the rest is trimmed as well.
                            var dirinfo = Path.GetPathRoot(item.FileName);
                            var fol = item.FileName.Substring(dirinfo.Length, item.FileName.Length - dirinfo.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            var newdir = Path.Combine(_dir, fol);
                            var dir = Path.GetDirectoryName(newdir);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            // A file that cannot be moved, such as one whose destination already
                            // exists or a locked one, stays where it is and is reported; the
                            // next row goes on.
                            try
                            {
                                File.Move(item.FileName, newdir);
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                    }
                    else
                    {
                        var item = (DuplicateFileFinderLib.ResultFolderModel)el;
                        if (item.Selected && Directory.Exists(item.FolderName))
                        {
                            var dirinfo = Path.GetPathRoot(item.FolderName);
                            var fol = item.FolderName.Substring(dirinfo.Length, item.FolderName.Length - dirinfo.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            var newdir = Path.Combine(_dir, fol);
                            var dir = Path.GetDirectoryName(newdir);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            try
                            {
                                // Folders are copied and then deleted instead of moved, so moving
                                // to another volume works; if the copy fails part way, the source
                                // stays, partial copies remain at the target, and the failure is
                                // reported.
                                DirectoryCopy(item.FolderName, newdir, true);
                                Directory.Delete(item.FolderName, true);
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                    }

                    // Only selected rows advance the bar, so Value reaches the Maximum counted in
                    // the constructor when the last of them is done.
                    if (el.Selected)
                    {
                        progressBar1.Value += 1;
                    }
                    // Lets the bar and label repaint between items, because the loop holds the UI
                    // thread.
                    Helper.Refresh(this);
                

                }

                label1.Content = error ?? "Completed.";
                SystemSounds.Beep.Play();
            }), DispatcherPriority.Background);
        }


        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);
            // Subdirectories are listed before the Exists check, so a missing source throws from
            // this call rather than from the check below.
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var tempPath = Path.Combine(destDirName, file.Name);
                // overwrite false: an existing file at the target throws instead of being
                // replaced.
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }
    }
}
