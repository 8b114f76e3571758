/*
 * Drives the window of a duplicate finder. The user collects root and exclusion folders, picks one
 * of five match engines by expanding its panel, and runs a scan; the results can then be marked,
 * saved, reloaded, copied, moved, renamed, exported or deleted. Settings move between the controls
 * and an Options object: they are loaded in the constructor, saved on close, and read again
 * through TakeOptions for every scan. The image opacity that selectExpander sets doubles as the
 * engine choice, because TakeOptions reads which image is at full opacity. After a scan or session
 * load, restype, the matching list (res or res2) and selectedgrid all refer to one kind of result,
 * and every marking, deletion and save handler branches on them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DuplicateFileFinder.Controls;
using DuplicateFileFinderLib;
using Microsoft.CSharp.RuntimeBinder;
using ListViewItem = System.Windows.Controls.ListViewItem;

namespace DuplicateFileFinder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// fileType and folderType are the two values restype is compared with. A scan or session
        /// load sets restype to one of them, which decides whether res with dataGrid1 or res2 with
        /// dataGrid2 is active.
        /// </summary>
        private readonly Type fileType;
        private readonly Type folderType;
        /// <summary>
        /// One finder instance serves every scan. Its Roots and ExclusionPaths are cleared and
        /// refilled each time, and its PropertyChanged event feeds the progress area.
        /// </summary>
        private readonly DuplicateFileFinderLib.DuplicateFileFinder finder;
        /// <summary>
        /// File results of the last scan or opened session. A new scan clears this list in place,
        /// and CheckGrid removes deleted rows from it.
        /// </summary>
        private List<ResultFileModel> res;
        /// <summary>
        /// Folder results, kept in their own list because their model has FolderName where files
        /// have FileName and InFolder.
        /// </summary>
        private List<ResultFolderModel> res2;
        /// <summary>
        /// The active result type. Each scan sets it (the folder type only for engine 5), as does a
        /// session load, and it is read by save, delete, the summary text and the tool dialogs.
        /// </summary>
        private Type restype;
        /// <summary>
        /// The grid bound to the active list. It is null until a scan finds results or a session
        /// loads, and every marking handler walks its Items or SelectedItems.
        /// </summary>
        private DataGrid selectedgrid;

        /// <summary>
        /// Starts on the intro view. The results view only appears after a scan finds duplicates or
        /// a session loads.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            introgrid.Visibility = Visibility.Visible;
            resultgrid.Visibility = Visibility.Hidden;

            fileType = typeof(ResultFileModel);
            folderType = typeof(ResultFolderModel);
            finder = new DuplicateFileFinderLib.DuplicateFileFinder();

            // Subscribing here lets counts and state from every later scan reach the progress tab.
            // InitializeSettings runs after this, so stored settings land in controls that already
            // exist.
            finder.PropertyChanged += finder_PropertyChanged;
            InitializeSettings();
        }

        /// <summary>
        /// Mirrors the finder's progress into the scan tab. A count change rewrites the two-number
        /// text. Each State change advances the bar by 25 as long as that stays within Maximum, so
        /// with a Maximum of 100 the bar goes 25, 50, 75, 100 and then stays at 100 for any later
        /// state.
        /// </summary>
        private void finder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FileCount" || e.PropertyName == "DirectoryCount")
            {
                // Shows files first, then directories, for example "120 / 8". Either count
                // property changing rewrites both numbers.
                txttotalfilecount.Text = string.Format("{0} / {1}", finder.FileCount, finder.DirectoryCount);
                Helper.Refresh(txttotalfilecount);
            }
            else if (e.PropertyName == "State")
            {
                if (progressBar1.Value + 25 <= progressBar1.Maximum)
                {
                    progressBar1.Value += 25;
                    Helper.Refresh(progressBar1);
                }

                txtstate.Text = finder.State;
                Helper.Refresh(txtstate);
            }
        }


        /// <summary>
        /// Checking m44 disables the six controls from m41 to m431. While m44 is checked,
        /// TakeMusicFilesModel ignores them and returns the combined tag and content model.
        /// </summary>
        private void m44_Checked(object sender, RoutedEventArgs e)
        {
            m41.IsEnabled = false;
            m42.IsEnabled = false;
            m43.IsEnabled = false;
            m411.IsEnabled = false;
            m421.IsEnabled = false;
            m431.IsEnabled = false;
        }

        /// <summary>
        /// Unchecking m44 gives all six controls back, with whatever values they held before.
        /// </summary>
        private void m44_Unchecked(object sender, RoutedEventArgs e)
        {
            m41.IsEnabled = true;
            m42.IsEnabled = true;
            m43.IsEnabled = true;
            m411.IsEnabled = true;
            m421.IsEnabled = true;
            m431.IsEnabled = true;
        }

        /// <summary>
        /// While m43 is checked, m44 can't be changed, so the two music modes are not chosen
        /// together.
        /// </summary>
        private void m43_Checked(object sender, RoutedEventArgs e)
        {
            m44.IsEnabled = false;
        }

        private void m43_Unchecked(object sender, RoutedEventArgs e)
        {
            // m44 comes back only when none of m41, m42 and m43 is still checked. IsChecked.Value
            // throws if any of them is in the indeterminate state.
            if (!m41.IsChecked.Value && !m42.IsChecked.Value && !m43.IsChecked.Value)
            {
                m44.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each Expanded handler brings its own image to full opacity and then has selectExpander
        /// collapse and dim the others. The image left at full opacity is what TakeOptions reads as
        /// the chosen engine.
        /// </summary>
        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            exim1.Opacity = 1;
            selectExpander("expander1");
        }

        private void expander2_Expanded(object sender, RoutedEventArgs e)
        {
            exim2.Opacity = 1;
            selectExpander("expander2");
        }

        private void expander3_Expanded(object sender, RoutedEventArgs e)
        {
            exim3.Opacity = 1;
            selectExpander("expander3");
        }

        private void expander4_Expanded(object sender, RoutedEventArgs e)
        {
            exim4.Opacity = 1;
            selectExpander("expander4");
        }

        private void expander5_Expanded(object sender, RoutedEventArgs e)
        {
            exim5.Opacity = 1;
            selectExpander("expander5");
        }

        /// <summary>
        /// Keeps a single engine panel open: every expander except id is collapsed and its image
        /// dimmed to 0.05. TakeOptions tests for an opacity of exactly 1, so the dimmed images drop
        /// out of the engine choice.
        /// </summary>
        private void selectExpander(string id)
        {
            if (id != "expander1")
            {
                expander1.IsExpanded = false;
                exim1.Opacity = 0.05;
            }
            if (id != "expander2")
            {
                expander2.IsExpanded = false;
                exim2.Opacity = 0.05;
            }
            if (id != "expander3")
            {
                expander3.IsExpanded = false;
                exim3.Opacity = 0.05;
            }
            if (id != "expander4")
            {
                expander4.IsExpanded = false;
                exim4.Opacity = 0.05;
            }
            if (id != "expander5")
            {
                expander5.IsExpanded = false;
                exim5.Opacity = 0.05;
            }
        }

        private void listBox1_Drop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of the dropped paths. Each one is checked on its own, so
            // valid entries are added even when others in the same drop are rejected. A drop of
            // text or other data that holds no paths adds nothing.
            var veriler = (string[]) e.Data.GetData(DataFormats.FileDrop, false) ?? new string[0];
            foreach (var veri in veriler)
            {
                // Each entry is tested against the list as it grows during the drop. Dropping C:\A
                // then C:\A\B adds C:\A and refuses C:\A\B, because its text contains C:\A. In the
                // reverse order both are added, since C:\A does not contain C:\A\B.
                if (IsValidPath(veri))
                {
                    listBox1.Items.Add(veri);
                    // The logo placeholder is hidden as soon as the list holds a root.
                    // Button_Click_1 shows it again when the list empties.
                    if (stackPanellogo.IsVisible)
                        stackPanellogo.Visibility = Visibility.Hidden;
                }
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show("path is not valid!");
                }
            }
        }

        /// <summary>
        /// Handles drops on the image exactly like drops on the list, with the same test and the
        /// same target list; only the rejection message text differs.
        /// </summary>
        private void image1_Drop(object sender, DragEventArgs e)
        {
            var veriler = (string[]) e.Data.GetData(DataFormats.FileDrop, false) ?? new string[0];
            foreach (var veri in veriler)
            {
                if (IsValidPath(veri))
                {
                    listBox1.Items.Add(veri);
                    if (stackPanellogo.IsVisible)
                        stackPanellogo.Visibility = Visibility.Hidden;
                }
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show("path is already exist or defined as subfolder");
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog shows no new-folder button, so a folder can only be chosen from those
            // that already exist.
            var dia = new System.Windows.Forms.FolderBrowserDialog();
            dia.ShowNewFolderButton = false;

            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dia.SelectedPath;
                // The same overlap and existence test as for dropped paths.
                if (IsValidPath(path))
                {
                    listBox1.Items.Add(path);
                    if (stackPanellogo.IsVisible)
                        stackPanellogo.Visibility = Visibility.Hidden;
                }
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show("path is already exist or defined as subfolder");
                }
            }
        }

        /// <summary>
        /// Removes the highlighted root, or does nothing when none is highlighted. When the last
        /// root goes, the logo placeholder returns.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {
                listBox1.Items.Remove(listBox1.SelectedItem);
                if (listBox1.Items.Count < 1)
                {
                    stackPanellogo.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// A candidate is refused when its text contains any listed path, checked as an ordinal,
        /// case-sensitive substring. Otherwise it is accepted only if the folder exists. With
        /// C:\Photos listed, C:\Photos\Trips is refused, while C:\ is accepted and then sits beside
        /// it. With an empty list only the existence check applies.
        /// </summary>
        private bool IsValidPath(string path)
        {
            foreach (string s in listBox1.Items)
            {
                if (path.Contains(s))
                {
                    return false;
                }
            }
            return Directory.Exists(path);
        }

        /// <summary>
        /// Exclusion folders are added as chosen, without the existence or overlap test that roots
        /// get. ScanBtn_Click copies them into the finder's ExclusionPaths.
        /// </summary>
        private void excludeadpath_Click(object sender, RoutedEventArgs e)
        {
            var dia = new System.Windows.Forms.FolderBrowserDialog();
            dia.ShowNewFolderButton = false;
            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var path = dia.SelectedPath;
                listBox2Exclude.Items.Add(path);
            }
        }

        private void excludedeletepath_Click(object sender, RoutedEventArgs e)
        {
            // Removes the highlighted exclusion, or nothing when none is highlighted.
            if (listBox2Exclude.SelectedIndex != -1)
            {
                listBox2Exclude.Items.Remove(listBox2Exclude.SelectedItem);
            }
        }

        /// <summary>
        /// Copies stored settings into the controls; it runs once from the constructor. Date and
        /// size bounds are applied only when their range is enabled. The size unit selectors and
        /// both path lists are always restored.
        /// </summary>
        private void InitializeSettings()
        {
            var option = Options.Load();
            f_includesubfolders.IsChecked = option.IncludeSubFolders;
            f_includehiddenfiles.IsChecked = option.IsEnabledHiddenFilesandFolders;
            f_protectsystemfiles.IsChecked = option.IsEnabledProtectedFiles;
            f_protectsystemfolders.IsChecked = option.IsEnabledProtectedFolders;
            f_daterangeisenabled.IsChecked = option.IsEnabledDateRange;
            f_filesizerangeenabled.IsChecked = option.IsEnabledSizeRange;
            f_filemaskbox.Text = option.FilterFileMask;
            f_excludemaskbox.Text = option.ExcludedFileMask;

            // SelectedEngine chooses which expander opens. A value outside 1 to 5 leaves every
            // panel closed.
            switch (option.SelectedEngine)
            {
                case 1:
                    exim1.Opacity = 1;
                    expander1.IsExpanded = true;
                    break;
                case 2:
                    exim1.Opacity = 1;
                    expander2.IsExpanded = true;
                    break;
                case 3:
                    exim1.Opacity = 1;
                    expander3.IsExpanded = true;
                    break;
                case 4:
                    exim1.Opacity = 1;
                    expander4.IsExpanded = true;
                    break;
                case 5:
                    exim1.Opacity = 1;
                    expander5.IsExpanded = true;
                    break;
            }

            if (option.IsEnabledDateRange)
            {
                // The stored dates are nullable and go into the pickers unchanged, so a missing
                // bound shows as empty.
                f_startdate.Value = option.StartDateTimeRange;
                f_enddate.Value = option.EndDateTimeRange;
            }
            if (option.IsEnabledSizeRange)
            {
                // Stored sizes are whole numbers and are widened to float? for the inputs; null
                // stays null.
                f_startsizerange.Value = option.StartSizeRange != null ? ((float?) option.StartSizeRange.Value) : null;
                f_endsizerange.Value = option.EndSizeRange != null ? ((float?) option.EndSizeRange.Value) : null;
            }
            // These indices pick the multiplier applied at scan time: index 0 multiplies the
            // entered number by 1024, and index 1 by 1024 × 1024.
            f_startsizeselect.SelectedIndex = option.StartSizeMaskIndex;
            f_endsizeselect.SelectedIndex = option.EndSizeMaskIndex;

            foreach (string path in option.SelectedPaths)
            {
                listBox1.Items.Add(path);
            }
            // The placeholder is hidden when any root was restored, matching what adding a root by
            // hand does.
            if (listBox1.Items.Count > 0)
                stackPanellogo.Visibility = Visibility.Hidden;
            foreach (string path in option.ExcludedPaths)
            {
                listBox2Exclude.Items.Add(path);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close saves the current control state, so the next start resumes with the same
            // roots, exclusions, filters and engine.
            Options.Save(TakeOptions());
        }

        /// <summary>
        /// Builds an Options snapshot from the controls. Window_Closing saves it and ScanBtn_Click
        /// configures the finder from it, so both see the same defaults. An unset check box counts
        /// as off, except the two protection boxes, which count as on.
        /// </summary>
        private Options TakeOptions()
        {
            var option = new Options();
            option.IncludeSubFolders = f_includesubfolders.IsChecked ?? false;
            option.IsEnabledHiddenFilesandFolders = f_includehiddenfiles.IsChecked ?? false;
            option.IsEnabledProtectedFiles = f_protectsystemfiles.IsChecked ?? true;
            option.IsEnabledProtectedFolders = f_protectsystemfolders.IsChecked ?? true;
            if (string.IsNullOrEmpty(f_filemaskbox.Text) || string.IsNullOrEmpty("."))
            {
                // An empty file mask is stored as .* and reaches the finder's SelectedMask in that
                // form.
                option.FilterFileMask = ".*";
            }
            else
            {
                option.FilterFileMask = f_filemaskbox.Text;
            }
            if (!string.IsNullOrEmpty(f_excludemaskbox.Text))
                option.ExcludedFileMask = f_excludemaskbox.Text;
            option.ExcludedFileMask = f_excludemaskbox.Text;
            option.IsEnabledDateRange = f_daterangeisenabled.IsChecked ?? false;
            option.IsEnabledSizeRange = f_filesizerangeenabled.IsChecked ?? false;
            // Date and size values are copied only when their range is enabled. Otherwise they
            // stay as a new Options has them, and the size unit indices do too.
            if (option.IsEnabledDateRange)
            {
                option.StartDateTimeRange = f_startdate.Value;
                option.EndDateTimeRange = f_enddate.Value;
            }
            if (option.IsEnabledSizeRange)
            {
                // The float inputs are cast to long, which drops any fraction: 2.75 is stored as
                // 2. The scan multiplies these stored whole numbers, not the typed values.
                option.StartSizeRange = f_startsizerange.Value != null ? ((long?) f_startsizerange.Value.Value) : null;
                option.EndSizeRange = f_endsizerange.Value != null ? ((long?) f_endsizerange.Value.Value) : null;
                option.StartSizeMaskIndex = (byte) f_startsizeselect.SelectedIndex;
                option.EndSizeMaskIndex = (byte) f_endsizeselect.SelectedIndex;
            }
            // The engine is the first image, tested from 1 to 5, whose opacity is exactly 1; if
            // none is, 1 is used. selectExpander normally leaves just one image at 1.
            option.SelectedEngine = (byte) (exim1.Opacity == 1
                ? 1
                : exim2.Opacity == 1
                    ? 2
                    : exim3.Opacity == 1 ? 3 : exim4.Opacity == 1 ? 4 : exim5.Opacity == 1 ? 5 : 1);
            // Both lists are copied item by item into the option's own path collections.
            foreach (string item in listBox1.Items)
            {
                option.SelectedPaths.Add(item);
            }
            foreach (string item in listBox2Exclude.Items)
            {
                option.ExcludedPaths.Add(item);
            }
            return option;
        }

        /// <summary>
        /// Runs a scan with the current controls. The tab switch and the reset of bar, counts and
        /// state happen first. The scan itself is queued on the application dispatcher with
        /// BeginInvoke, so this handler returns before the work starts.
        /// </summary>
        private void ScanBtn_Click(object sender, RoutedEventArgs e)
        {
            // At least one root is required; with none, the user is told and nothing changes.
            if (listBox1.Items.Count < 1)
            {
                MessageBox.Show("please drop folder(s)");
                return;
            }
            tabControl1.SelectedIndex = 3;
            progressBar1.Value = 0;
            txttotalfilecount.Text = "0";
            txtstate.Text = "-";
            Helper.Refresh(tabControl1);
            Helper.Refresh(progressBar1);
            Helper.Refresh(txtstate);
            Helper.Refresh(txttotalfilecount);
            // The queued body runs on the window's dispatcher thread, so the window handles no
            // other input until matching finishes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clearing in place also empties a list that a grid may still be bound to from the
                // previous scan.
                if (res != null)
                    res.Clear();
                if (res2 != null)
                    res2.Clear();
                // start is taken before the filter is configured and end after matching, so Time
                // Taken covers both.
                var start = DateTime.Now;
                var end = DateTime.Now;
                var option = TakeOptions();
                // Roots and exclusions are cleared and refilled, so nothing from a previous scan
                // carries over into this one.
                finder.Roots.Clear();
                finder.Filter.ExclusionPaths.Clear();

                foreach (string path in listBox1.Items)
                {
                    finder.Roots.Add(new DirectoryInfo(path));
                }
                foreach (string item in listBox2Exclude.Items)
                {
                    finder.Filter.ExclusionPaths.Add(item);
                }
                // Every filter value comes from the TakeOptions snapshot, not from the controls
                // directly, so it carries the same defaults as the saved settings.
                finder.Filter.IncludeHiddenFilesAndFolders = option.IsEnabledHiddenFilesandFolders;
                finder.Filter.ProtectSystemFiles = option.IsEnabledProtectedFiles;
                finder.Filter.ProtectSytemFolder = option.IsEnabledProtectedFolders;
                finder.Filter.IncludeSubFolders = option.IncludeSubFolders;
                finder.Filter.SelectedMask = option.FilterFileMask;
                finder.Filter.ExcludeMask = option.ExcludedFileMask;
                finder.Filter.DateRange.Enabled = option.IsEnabledDateRange;
                if (finder.Filter.DateRange.Enabled)
                {
                    finder.Filter.DateRange.StartDate = option.StartDateTimeRange;
                    finder.Filter.DateRange.EndDate = option.EndDateTimeRange;
                }
                else
                {
                    // A disabled date range sends null bounds instead of leaving the previous
                    // scan's dates in the filter.
                    finder.Filter.DateRange.StartDate = null;
                    finder.Filter.DateRange.EndDate = null;
                }
                finder.Filter.FileSizeRange.Enabled = option.IsEnabledSizeRange;
                if (option.IsEnabledSizeRange)
                {
                    // A size bound is scaled by 1024 to the power of its unit index plus one. For
                    // example, 5 with index 0 becomes 5 × 1024 = 5120, and 5 with index 1 becomes
                    // 5 × 1048576 = 5242880. A null bound leaves that side open.
                    finder.Filter.FileSizeRange.StartSize = option.StartSizeRange != null
                        ? ((long?) (option.StartSizeRange.Value*Math.Pow(1024, option.StartSizeMaskIndex + 1)))
                        : null;
                    finder.Filter.FileSizeRange.EndSize = option.EndSizeRange != null
                        ? ((long?) (option.EndSizeRange.Value*Math.Pow(1024, option.EndSizeMaskIndex + 1)))
                        : null;
                }
                else
                {
                    // A disabled size range clears both bounds in the same way as the date range.
                    finder.Filter.FileSizeRange.StartSize = null;
                    finder.Filter.FileSizeRange.EndSize = null;
                }

                // Engine 5 is the only folder engine. restype is set before matching so the checks
                // after it know which list to read.
                if (option.SelectedEngine == 5)
                {
                    restype = typeof (ResultFolderModel);
                }
                else
                {
                    restype = typeof (ResultFileModel);
                }
                // Each engine turns its own box group into the library's match value. Only one of
                // res and res2 is assigned per scan, and ToList takes the results all at once.
                switch (option.SelectedEngine)
                {
                    case 1:
                        //bayt ı bayt
                        res = finder.MatchContentBytebyByte(TakeMatchTypeByteByte()).ToList();
                        break;
                    case 2:
                        //file name 
                        res = finder.MatchFileName(TakeMatchTypeFileName()).ToList();
                        break;
                    case 3:
                        //sha1 hash
                        res = finder.MatchContentSHA1Hash(TakeMatchTypeSha1Hash()).ToList();
                        break;
                    case 4:
                        //music files
                        res = finder.MatchMusicFiles(TakeMusicFilesModel()).ToList();
                        break;
                    case 5:
                        //folders
                        res2 = finder.MatchFolders(TakeFolderMatchType()).ToList();
                        break;
                }

                end = DateTime.Now;


                // With no results, the message goes into the finder's State, the value that
                // finder_PropertyChanged copies into txtstate. The body then returns and the views
                // are left as they were.
                if (restype == fileType)
                {
                    if (res == null || res.Count == 0)
                    {
                        finder.State = ("There is not found duplicate files!");
                        return;
                    }
                }
                if (restype == folderType)
                {
                    if (res2 == null || res2.Count == 0)
                    {
                        finder.State = "There is not found duplicate folders!";
                        return;
                    }
                }
                var dur = end.Subtract(start);
                if (restype == fileType)
                {
                    // File results: dataGrid1 is bound and shown, dataGrid2 is hidden. The
                    // extension menu item is enabled, because m_markinextension_Click treats every
                    // row as a file.
                    selectedgrid = dataGrid1;
                    selectedgrid.ItemsSource = res;
                    // Wasted space is the sum of Size over the rows the engine marked as Selected.
                    string size = (res.Where(n => n.Selected).Select(n => n.Size).Sum()).FormatFileSize();
                    m_markinextension.IsEnabled = true;
                    dataGrid1.IsEnabled = true;
                    dataGrid1.Visibility = Visibility.Visible;
                    dataGrid2.IsEnabled = false;
                    dataGrid2.Visibility = Visibility.Hidden;
                    // Both summary texts use the finder's DuplicatefileCount, with the size of the
                    // marked rows.
                    ttduplicates.Text = string.Format("{0} | Wasted Disk Space: {1}",
                        finder.DuplicatefileCount, size);
                    selectedduplicatefiles.Text = string.Format("{0} files marked for deletion, total size: {1}", finder.DuplicatefileCount, size);
                    txtfilesscan.Text = string.Format("{0} | Time Taken: {1:c}", finder.FileCount, dur);
                    filescanlbl.Text = "File Scan: ";
                }
                else
                {
                    // Folder results: the count is the number of marked folders, and the scanned
                    // figure is the directory count rather than the file count.
                    selectedgrid = dataGrid2;
                    selectedgrid.ItemsSource = res2;
                    var duplicate = res2.Where(n => n.Selected);
                    string size = (duplicate.Select(n => n.Size).Sum()).FormatFileSize();
                    m_markinextension.IsEnabled = false;
                    dataGrid1.IsEnabled = false;
                    dataGrid1.Visibility = Visibility.Hidden;
                    dataGrid2.IsEnabled = true;
                    dataGrid2.Visibility = Visibility.Visible;
                    int ttcount = duplicate.Count();
                    ttduplicates.Text = string.Format("{0} | Wasted Disk Space: {1}",
                        ttcount, size);
                    selectedduplicatefiles.Text = string.Format("{0} folders marked for deletion, total size: {1}", ttcount, size);
                    txtfilesscan.Text = string.Format("{0} | Time Taken: {1:c}", finder.DirectoryCount, dur);
                    filescanlbl.Text = "Folder Scan: ";
                }
                // The first row is selected, then the intro view is swapped for the results view.
                selectedgrid.SelectedIndex = 0;
                introgrid.Visibility = Visibility.Hidden;
                resultgrid.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Reads m11, m12 and m13 only; ScanBtn_Click passes the result to MatchContentBytebyByte.
        /// IsChecked.Value throws if a box is in the indeterminate state.
        /// </summary>
        public MatchTypeByteByte TakeMatchTypeByteByte()
        {
            // Maps the Same Name/Extension/Date boxes to one enum value. None checked means None.
            // All three checked falls through to the member that joins all three.
            MatchTypeByteByte selectedtype;
            if (!m11.IsChecked.Value && !m12.IsChecked.Value && !m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.None;
            }
            else if (m11.IsChecked.Value && !m12.IsChecked.Value && !m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameFileNames;
            }
            else if (!m11.IsChecked.Value && m12.IsChecked.Value && !m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameFileExtensions;
            }
            else if (!m11.IsChecked.Value && !m12.IsChecked.Value && m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameDateTime;
            }
            else if (!m11.IsChecked.Value && m12.IsChecked.Value && m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameFileExtensions_SameDateTime;
            }
            else if (m11.IsChecked.Value && !m12.IsChecked.Value && m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameFileNames_SameDateTime;
            }
            else if (m11.IsChecked.Value && m12.IsChecked.Value && !m13.IsChecked.Value)
            {
                selectedtype = MatchTypeByteByte.SameFileNames_SameFileExtensions;
            }
            else
            {
                selectedtype = MatchTypeByteByte.SameFileNames_SameFileExtensions_SameDateTime;
            }
            return selectedtype;
        }

        /// <summary>
        /// Same Name alone gives the same result as nothing checked. Every combination not listed
        /// explicitly ends in the member that joins all four criteria.
        /// </summary>
        public MatchTypeFileName TakeMatchTypeFileName()
        {
            MatchTypeFileName selectedtype = MatchTypeFileName.SameFileNames;
            // Each branch tests all four boxes, so no two branches can match the same combination
            // and the order of the tests doesn't change the result.
            if (!m21.IsChecked.Value && !m22.IsChecked.Value && !m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames;
            }
            else if (m21.IsChecked.Value && !m22.IsChecked.Value && !m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames;
            }
            else if (!m21.IsChecked.Value && m22.IsChecked.Value && !m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileExtensions;
            }
            else if (!m21.IsChecked.Value && !m22.IsChecked.Value && m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameDateTime;
            }
            else if (!m21.IsChecked.Value && !m22.IsChecked.Value && !m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileSizes;
            }
            else if (m21.IsChecked.Value && !m22.IsChecked.Value && !m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileSizes;
            }
            else if (m21.IsChecked.Value && m22.IsChecked.Value && !m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileExtensions;
            }
            else if (m21.IsChecked.Value && !m22.IsChecked.Value && m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameDateTime;
            }
            else if (m21.IsChecked.Value && m22.IsChecked.Value && m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileExtensions_SameDateTime;
            }
            else if (m21.IsChecked.Value && m22.IsChecked.Value && m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileExtensions_SameDateTime_SameFileSizes;
            }
            else if (!m21.IsChecked.Value && m22.IsChecked.Value && m23.IsChecked.Value && !m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileExtensions_SameDateTime;
            }
            else if (!m21.IsChecked.Value && m22.IsChecked.Value && m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameDateTime_SameFileExtensions_SameFileSizes;
            }
            else if (!m21.IsChecked.Value && !m22.IsChecked.Value && m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameDateTime_SameFileSizes;
            }
            else if (!m21.IsChecked.Value && m22.IsChecked.Value && !m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileExtensions_SameFileSizes;
            }
            else if (m21.IsChecked.Value && !m22.IsChecked.Value && m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameDateTime_SameFileSizes;
            }
            else if (m21.IsChecked.Value && m22.IsChecked.Value && !m23.IsChecked.Value && m24.IsChecked.Value)
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileExtensions_SameFileSizes;
            }
            else
            {
                selectedtype = MatchTypeFileName.SameFileNames_SameFileExtensions_SameDateTime_SameFileSizes;
            }
            return selectedtype;
        }

        /// <summary>
        /// Same mapping as the byte-by-byte boxes, applied to the hash engine's Same Name/Extension/
        /// Date choices.
        /// </summary>
        public MatchTypeSha1Hash TakeMatchTypeSha1Hash()
        {
            MatchTypeSha1Hash selectedtype;
            // With three boxes there are eight combinations. Seven are tested by name, and the
            // eighth, all three checked, reaches the last branch.
            if (!m31.IsChecked.Value && !m32.IsChecked.Value && !m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.None;
            }
            else if (m31.IsChecked.Value && !m32.IsChecked.Value && !m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameFileNames;
            }
            else if (!m31.IsChecked.Value && m32.IsChecked.Value && !m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameFileExtensions;
            }
            else if (!m31.IsChecked.Value && !m32.IsChecked.Value && m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameDateTime;
            }
            else if (!m31.IsChecked.Value && m32.IsChecked.Value && m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameFileExtensions_SameDateTime;
            }
            else if (m31.IsChecked.Value && !m32.IsChecked.Value && m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameFileNames_SameDateTime;
            }
            else if (m31.IsChecked.Value && m32.IsChecked.Value && !m33.IsChecked.Value)
            {
                selectedtype = MatchTypeSha1Hash.SameFileNames_SameFileExtensions;
            }
            else
            {
                selectedtype = MatchTypeSha1Hash.SameFileNames_SameFileExtensions_SameDateTime;
            }
            return selectedtype;
        }

        /// <summary>
        /// When none of m41 to m43 is checked, m44 is checked here, which changes the window's
        /// state as well as the result. The returned model then requests the combined tag and
        /// content match. Otherwise each of the three rates carries its box's check state and its
        /// paired control's value, cast to byte.
        /// </summary>
        public MusicFilesModel TakeMusicFilesModel()
        {
            if (!m41.IsChecked.Value && !m42.IsChecked.Value && !m43.IsChecked.Value)
            {
                // Checking m44 makes the test below take the combined path, so the scan never gets
                // a model with all three rates disabled.
                m44.IsChecked = true;
            }
            if (m44.IsChecked.Value)
            {
                return new MusicFilesModel()
                {
                    UseId3TagsandContentMatch = true,
                };
            }
            // Each paired control's Value must be non-null, or .Value throws here even when its
            // box is unchecked.
            return new MusicFilesModel()
            {
                TitleRate = new TitleRate()
                {
                    Enabled = m41.IsChecked.Value,
                    Rate = (byte)(m411.Value.Value)
                },
                AristRate = new AristRate()
                {
                    Enabled = m42.IsChecked.Value,
                    Rate = (byte)(m421.Value.Value)
                },
                AlbumRate = new AlbumRate()
                {
                    Enabled = m43.IsChecked.Value,
                    Rate = (byte)(m431.Value.Value)
                },
                UseId3TagsandContentMatch = false
            };
        }

        /// <summary>
        /// None checked means None; both Same Folder Name and Same Folder Size checked give
        /// FolderName_FolderSize.
        /// </summary>
        public FolderMatchType TakeFolderMatchType()
        {
            FolderMatchType selectedtype;
            // m51 and m52 are the only inputs, and each of their four combinations has its own
            // branch.
            if (!m51.IsChecked.Value && !m52.IsChecked.Value)
            {
                selectedtype = FolderMatchType.None;
            }
            else if (m51.IsChecked.Value && !m52.IsChecked.Value)
            {
                selectedtype = FolderMatchType.FolderName;
            }
            else if (!m51.IsChecked.Value && m52.IsChecked.Value)
            {
                selectedtype = FolderMatchType.FolderSize;
            }
            else
            {
                selectedtype = FolderMatchType.FolderName_FolderSize;
            }
            return selectedtype;
        }

        /// <summary>
        /// Writes the marked-for-deletion summary with the noun that restype selects. Callers pass
        /// the count and total size they computed, and this method only formats them.
        /// </summary>
        private void updateselectedduplicatestext(int count, long totalsize)
        {
            if (restype == fileType)
            {
                selectedduplicatefiles.Text = string.Format("{0} files marked for deletion, total size: {1}", count,
                    totalsize.FormatFileSize());
            }
            else
            {
                selectedduplicatefiles.Text = string.Format("{0} folders marked for deletion, total size: {1}", count,
                    totalsize.FormatFileSize());
            }
        }

        private void btnnewsearch_Click(object sender, RoutedEventArgs e)
        {
            // Unbinding removes the old rows from view. res or res2 itself is kept until the next
            // scan clears it. This expects selectedgrid to have been set by a scan or session
            // load.
            selectedgrid.ItemsSource = null;
            tabControl1.SelectedIndex = 0;
            introgrid.Visibility = Visibility.Visible;
            resultgrid.Visibility = Visibility.Hidden;
        }

        private void btnnewsave_Click(object sender, RoutedEventArgs e)
        {
            var dia = new System.Windows.Forms.SaveFileDialog
            {
                AddExtension = false,
                DefaultExt = ".duplicate",
                Filter = "Duplicate Result Document (*.duplicate)|*.duplicate"
            };
            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dia.FileName;
                // Only the active list is written; the other SaveModel property is left unset. The
                // rows keep both their current marks and their original ones.
                if (restype == fileType)
                {
                    SaveModel.Save(new SaveModel() {Files = res}, path);
                }
                else
                {
                    SaveModel.Save(new SaveModel() {Folders = res2}, path);
                }
            }
        }

        private void opensession_Click(object sender, RoutedEventArgs e)
        {
            var dia = new System.Windows.Forms.OpenFileDialog
            {
                AddExtension = false,
                DefaultExt = ".duplicate",
                Filter = "Duplicate Result Document (*.duplicate)|*.duplicate"
            };
            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dia.FileName;
                SaveModel model = SaveModel.Load(path);
                // File results take priority when the document holds any. Folder results are used
                // only when there are no files, and a document with neither leaves the window
                // unchanged.
                if (model.Files.Count > 0) //file jobs found
                {
                    restype = typeof (ResultFileModel);
                    // Rows whose file no longer exists are dropped: 10 saved rows with 3 files
                    // deleted since give 7 rows. All totals below count only the rows kept.
                    res = model.Files.Where(n => File.Exists(n.FileName)).ToList();
                    selectedgrid = dataGrid1;
                    selectedgrid.ItemsSource = res;

                    introgrid.Visibility = Visibility.Hidden;
                    resultgrid.Visibility = Visibility.Visible;

                    // OSelected is the marking as it was found and Selected is the current one.
                    // Wasted space comes from the first and the deletion summary from the second,
                    // so they can differ after the user changed marks before saving.
                    var duplicates = res.Where(n => n.OSelected);
                    var duplicatesselected = res.Where(n => n.Selected);
                    string size = (duplicates.Select(n => n.Size).Sum()).FormatFileSize();
                    string sizeselected = (duplicatesselected.Select(n => n.Size).Sum()).FormatFileSize();
                    ttduplicates.Text = string.Format("{0} | Wasted Disk Space: {1}", duplicates.Count(),
                        size);
                    selectedduplicatefiles.Text = string.Format("{0} files marked for deletion, total size: {1}",
                        duplicatesselected.Count(), sizeselected);
                    // No scan duration is stored, so the time shows zero, and the count is the
                    // number of rows kept, not files scanned.
                    txtfilesscan.Text = string.Format("{0} | Time Taken: 00:00:00", res.Count);
                    filescanlbl.Text = "Files Scan";
                    m_markinextension.IsEnabled = true;
                    dataGrid1.IsEnabled = true;
                    dataGrid1.Visibility = Visibility.Visible;
                    dataGrid2.IsEnabled = false;
                    dataGrid2.Visibility = Visibility.Hidden;
                }
                else if (model.Folders.Count > 0) //folder jobs found
                {
                    restype = typeof (ResultFolderModel);
                    // Folder rows are kept only if their folder still exists, with the same effect
                    // on the totals as for files.
                    res2 = model.Folders.Where(n => Directory.Exists(n.FolderName)).ToList();

                    selectedgrid = dataGrid2;
                    selectedgrid.ItemsSource = res2;

                    introgrid.Visibility = Visibility.Hidden;
                    resultgrid.Visibility = Visibility.Visible;
                    var other = res2.Where(n => n.OSelected);
                    var selected = res2.Where(n => n.Selected);
                    string size = (other.Select(n => n.Size).Sum()).FormatFileSize();
                    string sizeselected = (selected.Select(n => n.Size).Sum()).FormatFileSize();
                    ttduplicates.Text = string.Format("{0} | Wasted Disk Space: {1}", other.Count(),
                        size);
                    selectedduplicatefiles.Text = string.Format("{0} folders marked for deletion, total size: {1}",
                        selected.Count(), sizeselected);
                    txtfilesscan.Text = string.Format("{0} | Time Taken: 00:00:00", res2.Count);
                    filescanlbl.Text = "Folders Scan";
                    m_markinextension.IsEnabled = false;
                    dataGrid1.IsEnabled = false;
                    dataGrid1.Visibility = Visibility.Hidden;
                    dataGrid2.IsEnabled = true;
                    dataGrid2.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Clears every mark in the active grid. Rows are typed dynamic so Selected and Size
        /// resolve at run time on either model; a row of any other type fails the ResultFolderModel
        /// cast.
        /// </summary>
        private void m_none_Click(object sender, RoutedEventArgs e)
        {
            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                if (item.Selected)
                {
                    item.Selected = false;
                }
            }
            // Refresh rebuilds the grid's view so the check boxes show the changed values.
            selectedgrid.Items.Refresh();
            // Every row is now unmarked, so the summary gets zero for count and size without a
            // recount.
            updateselectedduplicatestext(0, 0);
        }

        /// <summary>
        /// Flips the mark on each row and totals the rows that end up marked. With 5 rows of which
        /// 2 are marked, the other 3 become marked, and only their sizes are summed.
        /// </summary>
        private void m_invertmarking_Click(object sender, RoutedEventArgs e)
        {
            long tsize = 0;
            int count = 0;

            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                item.Selected = !item.Selected;
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            selectedgrid.Items.Refresh();
            updateselectedduplicatestext(count, tsize);
        }

        /// <summary>
        /// Resets every mark to OSelected, the marking the engine or the saved session supplied,
        /// and totals the rows that end up marked.
        /// </summary>
        private void m_markduplicates_Click(object sender, RoutedEventArgs e)
        {
            long tsize = 0;
            int count = 0;
            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                item.Selected = item.OSelected;
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            selectedgrid.Items.Refresh();
            updateselectedduplicatestext(count, tsize);
        }

        /// <summary>
        /// Marks the highlighted rows and keeps existing marks elsewhere. It then recounts across
        /// all rows, because the total includes marks outside the highlight.
        /// </summary>
        private void m_markselected_Click(object sender, RoutedEventArgs e)
        {
            foreach (var it in selectedgrid.SelectedItems)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                item.Selected = true;
            }
            selectedgrid.Items.Refresh();
            {
                long tsize = 0;
                {
                    int count = 0;
                    foreach (var it in selectedgrid.Items)
                    {
                        dynamic item;
                        if (it is ResultFileModel)
                        {
                            item = (ResultFileModel) it;
                        }
                        else
                        {
                            item = (ResultFolderModel) it;
                        }
                        if (item.Selected)
                        {
                            tsize += item.Size;
                            count++;
                        }
                    }
                    updateselectedduplicatestext(count, tsize);
                }
            }
        }

        /// <summary>
        /// Unmarks only the highlighted rows, then recounts all rows so marks elsewhere stay in the
        /// total.
        /// </summary>
        private void m_unmarkselected_Click(object sender, RoutedEventArgs e)
        {
            foreach (var it in selectedgrid.SelectedItems)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                item.Selected = false;
            }
            selectedgrid.Items.Refresh();
            {
                long tsize = 0;
                {
                    int count = 0;
                    foreach (var it in selectedgrid.Items)
                    {
                        dynamic item;
                        if (it is ResultFileModel)
                        {
                            item = (ResultFileModel) it;
                        }
                        else
                        {
                            item = (ResultFolderModel) it;
                        }
                        if (item.Selected)
                        {
                            tsize += item.Size;
                            count++;
                        }
                    }
                    updateselectedduplicatestext(count, tsize);
                }
            }
        }

        /// <summary>
        /// Marks exactly the rows in one folder and unmarks all others. The folder comes from the
        /// menu item's Tag, which dataGrid1_SelectionChanged sets from the first highlighted row.
        /// The match is exact string equality: with tag C:\A, rows in C:\A are marked and rows in
        /// C:\A\B are not.
        /// </summary>
        private void m_markin_Click(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItem) sender;
            var path = (string) menu.Tag;
            long tsize = 0;
            int count = 0;
            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                    if (item.InFolder == path)
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                else
                {
                    item = (ResultFolderModel) it;
                    if (item.FolderName == path)
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            selectedgrid.Items.Refresh();
            updateselectedduplicatestext(count, tsize);
        }

        /// <summary>
        /// Fills the context menu from the first highlighted row. The headers show a short name,
        /// while the Tags keep the full folder path or extension that the mark handlers compare
        /// with. A folder row leaves the extension item's header and Tag as they were.
        /// </summary>
        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var datagridd = (DataGrid) sender;
            if (datagridd.SelectedItems.Count > 0)
            {
                if (datagridd.SelectedItems[0] is ResultFileModel)
                {
                    var itemtag = (ResultFileModel) datagridd.SelectedItems[0];
                    // GetFileName on a folder path gives its last segment, for example Rock from
                    // C:\Music\Rock.
                    string name = Path.GetFileName(itemtag.InFolder);
                    m_markin.Header = string.Format("Mark All In \"{0}\"", name);
                    m_markinandsub.Header = string.Format("Mark All In \"{0}\" & Sub", name);

                    // All dots are removed and the rest is upper-cased, so an Ext of .mp3 shows as
                    // MP3; the Tag keeps the raw .mp3.
                    m_markinextension.Header = string.Format("Mark All Files With \"{0}\" Extension",
                        itemtag.Ext.Replace(".", "").ToUpperInvariant());
                    m_markin.Tag = itemtag.InFolder;
                    m_markinandsub.Tag = itemtag.InFolder;
                    m_markinextension.Tag = itemtag.Ext;
                }
                else
                {
                    var itemtag = (ResultFolderModel) datagridd.SelectedItems[0];
                    string name = Path.GetFileName(itemtag.FolderName);
                    m_markin.Header = string.Format("Mark All In \"{0}\"", name);
                    m_markinandsub.Header = string.Format("Mark All In \"{0}\" & Sub", name);
                    m_markin.Tag = itemtag.FolderName;
                    m_markinandsub.Tag = itemtag.FolderName;
                }
            }
        }

        /// <summary>
        /// Uses substring containment instead of equality, so tag C:\A marks rows in C:\A and
        /// C:\A\B alike. Every other row is unmarked, and the totals cover the new marks only.
        /// </summary>
        private void m_markinandsub_Click(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItem) sender;
            var path = (string) menu.Tag;
            long tsize = 0;
            int count = 0;
            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                    if (item.InFolder.Contains(path))
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                else
                {
                    item = (ResultFolderModel) it;
                    if (item.FolderName.Contains(path))
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            selectedgrid.Items.Refresh();
            updateselectedduplicatestext(count, tsize);
        }

        private void m_markinextension_Click(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItem) sender;
            var tag = (string) menu.Tag;
            long tsize = 0;
            int count = 0;

            // The loop casts every row to ResultFileModel. This menu item is disabled for folder
            // results when a scan finishes or a session opens.
            foreach (ResultFileModel item in selectedgrid.Items)
            {
                // == on strings is ordinal and case-sensitive: with tag .mp3, a row whose Ext is
                // .MP3 is unmarked.
                if (item.Ext == tag)
                {
                    item.Selected = true;
                }
                else
                {
                    item.Selected = false;
                }
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            selectedgrid.Items.Refresh();
            updateselectedduplicatestext(count, tsize);
        }

        /// <summary>
        /// Only recounts after a grid check box is clicked: no flags are changed here, and the
        /// summary is rebuilt from every row's current Selected value.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            long tsize = 0;
            int count = 0;
            foreach (var it in selectedgrid.Items)
            {
                dynamic item;
                if (it is ResultFileModel)
                {
                    item = (ResultFileModel) it;
                }
                else
                {
                    item = (ResultFolderModel) it;
                }
                if (item.Selected)
                {
                    tsize += item.Size;
                    count++;
                }
            }
            updateselectedduplicatestext(count, tsize);
        }

        /// <summary>
        /// Asks for a target folder, then hosts CopyTo in a modal window with restype, the target
        /// and the active grid. Cancelling the folder dialog opens nothing, and ShowDialog blocks
        /// until that window closes.
        /// </summary>
        private void btncopyto_Click(object sender, RoutedEventArgs e)
        {
            var dia = new System.Windows.Forms.FolderBrowserDialog();
            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var path = dia.SelectedPath;
                var window = new Window()
                {
                    Title = "Copy Duplicated Files",
                    Content = new CopyTo(restype, path, selectedgrid),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as copying, with MoveTo as the hosted content.
        /// </summary>
        private void btnmoveto_Click(object sender, RoutedEventArgs e)
        {
            var dia = new System.Windows.Forms.FolderBrowserDialog();
            if (dia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var path = dia.SelectedPath;
                var window = new Window()
                {
                    Title = "Move Duplicated Files",
                    Content = new MoveTo(restype, path, selectedgrid),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Opens RenameFile with restype and the active grid in a modal window; no folder is asked
        /// for first.
        /// </summary>
        private void btnreplace_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window()
            {
                Title = "Rename Duplicated Files",
                Content = new RenameFile(restype, selectedgrid),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Opens Export with restype and the active grid in a modal window, blocking until it
        /// closes.
        /// </summary>
        private void btnexport_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window()
            {
                Title = "Export Files",
                Content = new Export(restype, selectedgrid),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Each marked entry is deleted on its own, and a failure is skipped; the last failure is
        /// shown with the result. Only successful deletions are counted and removed from the grid.
        /// Folders are deleted recursively with all their contents.
        /// </summary>
        private void btnprocess_Click(object sender, RoutedEventArgs e)
        {
            int deletedcount = 0;
            string error = null;
            string msg = restype == fileType ? "files" : "folders";
            // Deleted rows are collected here and removed after the loop. Removing them from the
            // bound list while walking the grid's Items would change it during enumeration.
            var list = new List<object>();
            foreach (var it in selectedgrid.Items)
            {
                if (it is ResultFileModel)
                {
                    var item = (ResultFileModel) it;
                    if (item.Selected)
                    {
                        try
                        {
                            File.Delete(item.FileName);
                            deletedcount++;
                            list.Add(it);
                        }
                        catch (Exception ex)
                        {
                            // Only the latest message is kept; an earlier failure's message is
                            // overwritten by a later one.
                            error = ex.Message;
                        }
                    }
                }
                else
                {
                    var item = (ResultFolderModel) it;
                    if (item.Selected)
                    {
                        try
                        {
                            // The second argument deletes the folder with everything inside it,
                            // not just an empty folder.
                            Directory.Delete(item.FolderName, true);
                            deletedcount++;
                            list.Add(it);
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                    }
                }
            }
            // With 3 deleted and one failure, the box reads 3 marked files deleted! followed by
            // the failure message on the next line. The summary text gets the first line only.
            if (deletedcount > 0)
            {
                CheckGrid(list);
                string tmsg = string.Format("{0} marked {1} deleted!", deletedcount, msg);
                MessageBox.Show(error == null ? tmsg : tmsg + Environment.NewLine + error);
                selectedduplicatefiles.Text = tmsg;
            }
            else
            {
                // With nothing deleted, the last error is shown if there was one; otherwise the
                // no-marks message is shown.
                string tmsg = error ?? "There is no marked file or folder!";
                MessageBox.Show(tmsg);
                selectedduplicatefiles.Text = tmsg;
            }
        }

        /// <summary>
        /// Removes deleted rows from the active list. restype decides the cast, so every item must
        /// be of that type. Refresh then drops them from the grid, and the wasted-space text is not
        /// recomputed.
        /// </summary>
        private void CheckGrid(List<object> deleteditems)
        {
            foreach (var it in deleteditems)
            {
                if (restype == fileType)
                {
                    var item = (ResultFileModel)it;
                    res.Remove(item);
                }
                else
                {
                    var item = (ResultFolderModel) it;
                    res2.Remove(item);
                }
            }
            selectedgrid.Items.Refresh();
        }

        /// <summary>
        /// Process.Start is given the address directly; any exception it throws is shown in a
        /// message box instead of escaping the handler.
        /// </summary>
        private void defbrowseropen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(@"http://www.vendor.example/");
            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }
        }
    }
}
