/*
 * Edits the header text stored in the shared export options and appends #include lines for chosen
 * header files. If no home directory is set, adding a header also sets it to that header's folder
 * and writes a two-line comment noting this into the text. All edits are assigned through
 * HeaderFileContents, so one change notification is raised per addition.
 */
using System;
using System.IO;
using JaldeBex.General;
using JaldeBex.Wpf.General;
using System.Windows.Forms;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using System.Text;

namespace JaldeBex.Wpf.ViewModel
{
    public class HeaderFilePage : ViewModelBase
    {
        private ViewModelExportOptions _exportOptions;

        public HeaderFilePage(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
        }

        public string HeaderFileContents
        { 
            get { return _exportOptions.SourceHeaderFileContents; }
            set
            {
                if (_exportOptions.SourceHeaderFileContents != value)
                {
                    _exportOptions.SourceHeaderFileContents = value;
                    OnPropertyChanged("HeaderFileContents");
                }
            }
        }

        public void AddHeaderFile(string path)
        {            
            string homeDirectoryNote = string.Empty;

            // Runs only while HomeDirectory is null or empty, so only the first header added in
            // that state sets it.
            if (string.IsNullOrEmpty(_exportOptions.HomeDirectory))
            {
                _exportOptions.HomeDirectory = Path.GetDirectoryName(path);
                // The {1} placeholder puts a newline between the two parts, so the note becomes
                // two // comment lines.
                homeDirectoryNote = string.Format("// the main file directory has been set to {1}// '{0}' in the directories page", _exportOptions.HomeDirectory, Environment.NewLine);
            }

            // build the include statement
            StringBuilder buildingNewContents = new StringBuilder(_exportOptions.SourceHeaderFileContents);

            // Makes the include start on its own line. If the text is shorter than a newline or
            // does not already end with one, a line break is appended. Empty contents therefore
            // gain a leading blank line.
            if (buildingNewContents.Length < Environment.NewLine.Length ||
                buildingNewContents.ToString(buildingNewContents.Length - Environment.NewLine.Length, Environment.NewLine.Length) != Environment.NewLine)
            {
                buildingNewContents.AppendLine();
            }

            if (!string.IsNullOrEmpty(homeDirectoryNote))
            {
                buildingNewContents.AppendLine(homeDirectoryNote);
            }

            // Only the file name is written, without its directory, and no trailing newline
            // follows it.
            buildingNewContents.AppendFormat("#include \"{0}\"", Path.GetFileName(path));

            // assign the contents
            HeaderFileContents = buildingNewContents.ToString();
        }

        public void AddHeaderFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select header file";
            dlg.Filter = "Header files (*.h)|*.h|All files (*.*)|*.*||";            

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                AddHeaderFile(dlg.FileName);
            }
        }

        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("HeaderFileContents");
        }
    }
}
