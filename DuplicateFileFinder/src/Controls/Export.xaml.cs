/*
 * Writes the duplicate-search results shown in a DataGrid to an HTML, XML or delimited text file
 * chosen through a save dialog. The constructor keeps the grid and the row type. The button
 * handler picks a format from radio buttons and defers the export to the dispatcher. Each Save
 * method asks for a path, gathers rows from GetFileItems or GetFolderItems depending on whether
 * the stored type is the file model, and writes the whole output in one go. The row getters read a
 * second radio group to export all grid rows, only rows marked through their Selected flag, or
 * only rows highlighted in the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using DuplicateFileFinder;
using DuplicateFileFinderLib;
using System.Windows.Threading;


namespace DuplicateFileFinder.Controls
{
    /// <summary>
    /// Interaction logic for Export.xaml
    /// </summary>
    public partial class Export : UserControl
    {
        DataGrid _grid;
        /// <summary>
        /// Any type other than ResultFileModel is treated as folder results by every Save method.
        /// </summary>
        Type _restype;
        public Export(Type restype, DataGrid grid)
        {
            InitializeComponent();

            _grid = grid;
            _restype = restype;
        }

        /// <summary>
        /// HTML is the fallback when neither the XML nor the text option is checked.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Queued at background priority, so the click handler returns before the save dialog
            // opens and the file is written.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                byte type=0; //html
                if(r2xml.IsChecked.Value){
                    type=1; // xml
                }else if (r2txt.IsChecked.Value)
                {
                    type = 2; // txt
                }

                if(type==0){
                    SaveAsHTML();
                }else if (type==1)
                {
                    SaveAsXml();
                }else{
                    SaveAsTXT(txtseperator.Text);
                }
                // This is set even when the save dialog was cancelled, because the Save methods
                // then return without writing anything.
                this.label1.Content = "Export completed.";
                System.Media.SystemSounds.Beep.Play();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// As an iterator, this reads the radio buttons only when enumeration starts, not when it
        /// is called. Mode 0 (neither filter checked) yields every grid row. For example, with 5
        /// rows, 2 marked and 1 highlighted, modes 0, 1 and 2 yield 5, 2 and 1 rows.
        /// </summary>
        public IEnumerable<ResultFileModel> GetFileItems(){
            byte res = 0;

            if (r1markedfiles.IsChecked.Value)
            {
                res = 1; //only marked
            }else if(r1selectedfiles.IsChecked.Value){
                res = 2; // only selected
            }

            // SelectedItems and Items are different collection types, so the value is held as
            // dynamic to let one loop walk either of them.
            dynamic coll = res == 2 ? (dynamic)_grid.SelectedItems : _grid.Items;

            foreach (dynamic rec in coll)
            {
                // The dynamic conversion fails at runtime for a row of any other type, so this
                // must only run when the grid holds file rows.
                ResultFileModel item = rec;
                if (res == 0 || res == 2)
                {
                    yield return item;
                }
                else if (res == 1)
                {
                    // Selected is the row's own mark, which is separate from being highlighted in
                    // the grid.
                    if (item.Selected)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering as GetFileItems, but each row is converted to the folder model.
        /// </summary>
        public IEnumerable<ResultFolderModel> GetFolderItems()
        {
            byte res = 0;

            if (r1markedfiles.IsChecked.Value)
            {
                res = 1; //only marked
            }
            else if (r1selectedfiles.IsChecked.Value)
            {
                res = 2; // only selected
            }

            dynamic coll = res == 2 ? (dynamic)_grid.SelectedItems : _grid.Items;

            foreach (dynamic rec in coll)
            {
                ResultFolderModel item = rec;
                if (res == 0 || res == 2)
                {
                    yield return item;
                }
                else if (res == 1)
                {
                    if (item.Selected)
                    {
                        yield return item;
                    }
                }
            }
        }

        public void SaveAsXml(){
            System.Windows.Forms.SaveFileDialog dialog=new System.Windows.Forms.SaveFileDialog();
            // With AddExtension false, a name typed without an extension is saved exactly as
            // typed, and DefaultExt is not appended.
            dialog.AddExtension = false;
            dialog.DefaultExt = ".xml";
            dialog.Filter = "Xml Document (*.xml)|*.xml";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (_restype==typeof(ResultFileModel))
                {
                    // Enumerated into a list because the serializer is built for
                    // List<ResultFileModel>, and the runtime type must match it.
                    var results = GetFileItems().ToList();


                    var serializer = new XmlSerializer(typeof(List<ResultFileModel>));
                    // This constructor replaces any existing file at the chosen path.
                    using (TextWriter writer = new StreamWriter(dialog.FileName))
                    {
                        serializer.Serialize(writer, results);
                    }
                }
                else
                {
                    var results = GetFolderItems().ToList();


                    var serializer = new XmlSerializer(typeof(List<ResultFolderModel>));
                    using (TextWriter writer = new StreamWriter(dialog.FileName))
                    {
                        serializer.Serialize(writer, results);
                    }
                }
            }
        }

        public void SaveAsHTML()
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.AddExtension = false;
            dialog.DefaultExt = ".html";
            dialog.Filter = "HTML Document (*.html)|*.html";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StringBuilder strb = new StringBuilder();
                if (_restype == typeof(ResultFileModel))
                {
                    // The whole page is built in memory and written once at the end, so nothing is
                    // saved until every row has been appended.
                    strb.Append(@"
<html>
<head><title>Duplicate File Results</title>
<meta http-equiv='Content-Type' content='text/html' charset='utf-8'>
<style>
table th, table td{
border: 1px solid #000;
width:20px; 
}


</style>
</head>
<body>
<table>
<thead><tr><th>Grup</th><th>FileName</th><th>FormatSize</th><th>ModifiedDate</th></tr></thead>
<tbody>");
                    var files = GetFileItems();
                    // Ordering by Grup puts the members of each duplicate group next to each
                    // other. OrderBy is stable, so rows inside a group keep their grid order.
                    foreach (ResultFileModel item in files.OrderBy(n => n.Grup))
                    {
                        strb.Append("<tr>");
                        strb.Append("<td>");strb.Append(item.Grup);strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.FileName); strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.FormatSize); strb.Append("</td>");
                        // The "o" round-trip pattern writes an ISO 8601 timestamp that can be
                        // parsed back without loss.
                        strb.Append("<td>"); strb.Append(item.ModifiedDate.ToString("o")); strb.Append("</td>");
                        strb.Append("</tr>");
                    }



                    strb.Append("</tbody></table></body>");
                    strb.Append("</html>");

                }
                else
                {
                    // Same layout as the file table, with an added FileCount column.
                    strb.Append(@"
<html>
<head><title>Duplicate Folder Results</title>
<meta http-equiv='Content-Type' content='text/html' charset='utf-8'>
<style>
table th, table td{
border: 1px solid #000;
width:20px; 
}


</style>
</head>
<body>
<table>
<thead><tr><th>Grup</th><th>FolderName</th><th>FileCount</th><th>FormatSize</th><th>ModifiedDate</th></tr></thead>
<tbody>");
                    var files = GetFolderItems();
                    foreach (ResultFolderModel item in files.OrderBy(n => n.Grup))
                    {
                        strb.Append("<tr>");
                        strb.Append("<td>"); strb.Append(item.Grup); strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.FolderName); strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.FileCount); strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.FormatSize); strb.Append("</td>");
                        strb.Append("<td>"); strb.Append(item.ModifiedDate.ToString("o")); strb.Append("</td>");
                        strb.Append("</tr>");
                    }



                    strb.Append("</tbody></table></body>");
                    strb.Append("</html>");

                }

                // The UTF-8 encoding here matches the charset in the page's meta tag, and false
                // overwrites rather than appends.
                using (StreamWriter outfile = new StreamWriter(dialog.FileName,false,Encoding.UTF8))
                {
                    outfile.Write(strb.ToString());
                }
            }
        }

        /// <summary>
        /// The separator comes from the txtseperator text box. It is used only between data fields,
        /// while the header row always uses double tabs.
        /// </summary>
        public void SaveAsTXT(string seperator)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.AddExtension = false;
            dialog.DefaultExt = ".txt";
            dialog.Filter = "Text Document (*.txt)|*.txt";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StringBuilder strb = new StringBuilder();

                if (_restype == typeof(ResultFileModel))
                {

                    strb.Append("Grup\t\tFileName\t\tExtension\t\tSize\t\tModifiedDate\r\n");

                    var files = GetFileItems();
                    foreach (ResultFileModel item in files.OrderBy(n => n.Grup))
                    {
                        strb.Append(item.Grup); strb.Append(seperator);
                        strb.Append(item.FileName); strb.Append(seperator);
                        strb.Append(item.Ext); strb.Append(seperator);
                        // The raw Size is written here instead of the FormatSize text used in
                        // HTML, so the column stays numeric for other tools.
                        strb.Append(item.Size); strb.Append(seperator);
                        strb.Append(item.ModifiedDate.ToString("o"));
                        // Each record ends with CRLF whatever separator is chosen, so a separator
                        // containing a line break would split records.
                        strb.Append("\r\n");
                    }
                }else{
                    strb.Append("Grup\t\tFolderName\t\tFileCount\t\tSize\t\tModifiedDate\r\n");

                    var files = GetFolderItems();
                    foreach (ResultFolderModel item in files.OrderBy(n => n.Grup))
                    {
                        strb.Append(item.Grup); strb.Append(seperator);
                        strb.Append(item.FolderName); strb.Append(seperator);
                        strb.Append(item.FileCount); strb.Append(seperator);
                        strb.Append(item.Size); strb.Append(seperator);
                        strb.Append(item.ModifiedDate.ToString("o"));
                        strb.Append("\r\n");
                    }
                }

                // The output is written with the UTF-8 encoding and overwrites any existing file,
                // as the HTML export does.
                using (StreamWriter outfile = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
                {
                    outfile.Write(strb.ToString());
                }
            }
        }

   }
}
