using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using DuplicateFileFinder;
using DuplicateFileFinderLib;
using System.Windows.Threading;
namespace DuplicateFileFinder.Controls
{
    /// <summary>
    /// Interaction logic for CopyTo.xaml
    /// </summary>
    public partial class CopyTo : UserControl
    {
        DataGrid _grid;
        string _dir;
        Type _restype;
        /// <summary>
        /// dir is the target root; each copied item keeps its source path below it.
        /// </summary>
        public CopyTo(Type restype, string dir, DataGrid grid)
        {
            InitializeComponent();
            _dir = dir;
            _grid = grid;
            _restype = restype;
            // Maximum is counted as the number of checked rows, so the value reaches it exactly
            // when every checked row has been processed.
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 0;
            dynamic rec;
            foreach (object row in _grid.Items)
            {
                if (row is ResultFileModel)
                    rec = (ResultFileModel)row;
                else
                    rec = (ResultFolderModel)row;

                if (rec.Selected)
                {
                    progressBar1.Maximum += 1;
                }
            }
            progressBar1.UpdateLayout();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Started from Loaded and queued at Background priority so the control is drawn with
            // its empty bar before the copying blocks the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The last failure, if any, is shown in place of "Completed.".
                string error = null;
                foreach (dynamic row in _grid.Items)
                {
                    if(row is ResultFileModel){
                        var rec = (ResultFileModel)row;
                        if (rec.Selected)
                        {
                            // Checked entries whose source no longer exists are skipped silently
                            // but still advance the bar below.
                            if (File.Exists(rec.FileName))
                            {
                                var root = Path.GetPathRoot(rec.FileName);
                                // The drive or share root is removed so the rest of the path can
                                // nest under the target, e.g. C:\a\b.txt becomes <target>\a\b.txt.
                                // A share root such as \\server\share has no trailing separator, so
                                // the separator left in front of the rest is trimmed as well.
                                var part = rec.FileName.Substring(root.Length, rec.FileName.Length - root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                // part has no leading root, so Path.Combine appends it to _dir
                                // instead of replacing it.
                                var cpath = Path.Combine(_dir, part);

                                var dir = Path.GetDirectoryName(cpath);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                // Overwrite is true, so an earlier copy at the same target path is
                                // replaced. A file that cannot be copied, such as a locked one, is
                                // reported and the next row goes on.
                                try
                                {
                                    File.Copy(rec.FileName, cpath, true);
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                            }
                        }
                    }else{
                        var rec = (ResultFolderModel)row;
                        if (rec.Selected)
                        {
                            if (Directory.Exists(rec.FolderName))
                            {
                                var root = Path.GetPathRoot(rec.FolderName);
                                var part = rec.FolderName.Substring(root.Length, rec.FolderName.Length - root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                var cpath = Path.Combine(_dir, part);

                                var dir = Path.GetDirectoryName(cpath);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                // Folders overwrite as single files do, so copying a folder again,
                                // or a marked folder inside another marked one, replaces the
                                // earlier copies.
                                try
                                {
                                    DirectoryCopy(rec.FolderName, cpath, true);
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                            }
                        }
                    }
                    // The bar advances for every checked row, including those skipped because the
                    // source was missing.
                    if (row.Selected)
                    {
                        progressBar1.Value += 1;
                    }
                    // Lets the bar repaint between rows; without it, nothing is shown until the
                    // whole loop ends, because the loop holds the UI thread.
                    Helper.Refresh(this); // if there are thousangds of files, use this, otherwise dont, it takes time
                }
                this.label1.Content = error ?? "Completed.";
                System.Media.SystemSounds.Beep.Play();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Recursive copy; if copySubDirs is false, only the top-level files are copied.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            System.IO.DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            // GetDirectories runs before the Exists check, so a missing source throws from here
            // with the framework's exception rather than the message below.
            System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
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

            // Get the file contents of the directory to copy.
            System.IO.FileInfo[] files = dir.GetFiles();
            foreach (System.IO.FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                string temppath = Path.Combine(destDirName, file.Name);

                // Copy the file, replacing an earlier copy.
                file.CopyTo(temppath, true);
            }

            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {
                foreach (System.IO.DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
