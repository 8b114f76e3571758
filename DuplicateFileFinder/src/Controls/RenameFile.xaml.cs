/*
 * Renames the selected rows of a result grid by adding user-entered text before or after each
 * name. The constructor counts the selected rows into the progress bar's Maximum and sets a
 * preview of the new name. The radio handlers reset the added text, and the text-change handler
 * rebuilds the preview. The button queues one pass over the grid: files are moved to the new name,
 * folders are copied under the new name and then deleted, and the bar advances for each selected
 * row. The last error, or "Completed.", is shown at the end.
 */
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
    /// Interaction logic for RenameFile.xaml
    /// </summary>
    public partial class RenameFile
    {
        /// <summary>
        /// Each row in Items is either a ResultFileModel or a ResultFolderModel and is cast by its
        /// runtime type.
        /// </summary>
        DataGrid _grid;
        /// <summary>
        /// Chooses whether the preview shows the file pattern or the folder pattern.
        /// </summary>
        private Type _restype;

        public RenameFile(Type restype, DataGrid grid)
        {
            InitializeComponent();

            _grid = grid;
            _restype = restype;

            progressBar1.Minimum = 0;
            progressBar1.Maximum = 0;
            // Only selected rows are counted, so 3 selected out of 10 rows gives a Maximum of 3,
            // matching the increments made during the pass.
            foreach (var el in _grid.Items)
            {
                // Declaring the variable as dynamic lets Selected be read from either model type
                // through one variable.
                dynamic iitem;
                if (el is DuplicateFileFinderLib.ResultFileModel)
                    iitem = (DuplicateFileFinderLib.ResultFileModel)el;
                else
                    iitem = (DuplicateFileFinderLib.ResultFolderModel)el;

                if (iitem.Selected)
                    progressBar1.Maximum += 1;
            }

            // Sets the preview shown before anything is typed; it matches the prefix text set when
            // the prefix option is checked.
            if (restype == typeof(DuplicateFileFinderLib.ResultFileModel))
            {
                txtpostfix.Text = "Duplicate_FileName.Ext";
            }
            else
            {
                txtpostfix.Text = "Duplicate_FolderName";
            }

            this.progressBar1.UpdateLayout();
        }


        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // If the text is empty, nothing is queued and the button stays enabled.
            if (!string.IsNullOrEmpty(txtprefix.Text))
            {
                // The work is queued at Background priority, so the click handler returns first;
                // Helper.Refresh is called after each row.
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
                                var newfilename = string.Empty;
                                if (prefix.IsChecked == true)
                                {
                                    // With affix Duplicate_, ShortName report and InFolder
                                    // C:\docs, the path is C:\docs\Duplicate_report followed by
                                    // Ext.
                                    newfilename = string.Format("{0}\\{1}{2}{3}", item.InFolder, txtprefix.Text, item.ShortName, item.Ext);
                                }
                                else
                                {
                                    newfilename = string.Format("{0}\\{1}{2}{3}", item.InFolder, item.ShortName, txtprefix.Text, item.Ext);
                                }
                                try
                                {
                                    // File.Move throws if the new name already exists; the file
                                    // then keeps its name and the message is recorded.
                                    File.Move(item.FileName, newfilename);
                                    File.Delete(item.FileName);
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
                                var newfilename = string.Empty;
                                // The new name is built in the parent folder, so the renamed
                                // folder stays beside where the old one was.
                                var di = new DirectoryInfo(item.FolderName);

                                var parent = di.Parent;
                                if (prefix.IsChecked == true)
                                {
                                    // With ShortName photos, a parent of C:\data and affix
                                    // Duplicate_, the result is C:\data\Duplicate_photos.
                                    newfilename = string.Format("{0}\\{1}{2}", parent.FullName, txtprefix.Text, item.ShortName);
                                }
                                else
                                {
                                    newfilename = string.Format("{0}\\{1}{2}", parent.FullName, item.ShortName, txtprefix.Text);
                                }
                                try
                                {
                                    // Rename by copy then delete; a failure can leave both folders
                                    // in place, and it is reported.
                                    DirectoryCopy(item.FolderName, newfilename, true);
                                    Directory.Delete(item.FolderName, true);
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                            }
                        }

                        // Only selected rows advance the bar, as only they are counted in its
                        // Maximum.
                        if (el.Selected)
                        {
                            progressBar1.Value += 1;
                        }
                        Helper.Refresh(this);

                    }

                    label1.Content = error ?? "Completed.";
                    // The button is disabled afterwards, so a second click cannot start another
                    // pass over the same rows.
                    button1.IsEnabled = false;
                    SystemSounds.Beep.Play();
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Copies recursively, building the same tree under destDirName. CopyTo with overwrite
        /// false throws when a destination file exists. That exception reaches the caller's catch
        /// before the source is deleted.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);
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
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                // Each subfolder is copied under its own name by recursing with the same flag.
                foreach (var subdir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Setting the text also fires txtprefix_TextChanged, which updates the preview. The null
        /// check covers the case where the handler runs while the XAML is still loading.
        /// </summary>
        private void prefix_Checked(object sender, RoutedEventArgs e)
        {
            if (txtprefix != null)
            {
                txtprefix.Text = "Duplicate_";
            }
        }

        /// <summary>
        /// Sets the default suffix text, which in turn refreshes the preview through
        /// txtprefix_TextChanged.
        /// </summary>
        private void postfix_Checked(object sender, RoutedEventArgs e)
        {
            if (postfix != null)
            {
                txtprefix.Text = "_Duplicate";
            }
        }

        /// <summary>
        /// Places the typed text where the checked option says. For example, with postfix checked
        /// and the text _Duplicate on files, the preview shows FileName_Duplicate.Ext.
        /// </summary>
        private void txtprefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The controls may not exist yet while the XAML is loading.
            if (txtpostfix != null)
            {
                if (postfix.IsChecked == true)
                {
                    if (_restype == typeof(DuplicateFileFinderLib.ResultFileModel))
                    {
                        txtpostfix.Text = string.Format("FileName{0}.Ext", txtprefix.Text);
                    }
                    else
                    {
                        txtpostfix.Text = string.Format("FolderName{0}", txtprefix.Text);
                    }
                }
                else
                {
                    if (_restype == typeof(DuplicateFileFinderLib.ResultFileModel))
                    {
                        txtpostfix.Text = string.Format("{0}FileName.Ext", txtprefix.Text);
                    }
                    else
                    {
                        txtpostfix.Text = string.Format("{0}FolderName", txtprefix.Text);
                    }
                }
            }
        }
    }
}
