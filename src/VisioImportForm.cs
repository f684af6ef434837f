using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// User interface for Visio Importer
    /// </summary>
    public partial class VisioImportForm : Form
    {
        string configurationFile = "";
        List<string> visioFiles = new List<string>();
        bool testMode = false;

        /// <summary>
        /// Constructor function for user interface
        /// </summary>
        public VisioImportForm()
        {
            InitializeComponent();

            // testMode is always false here, so the fixed paths below are never loaded.
            if (testMode)
            {
                this.configurationFile = @"C:\Users\testuser\Desktop\BPMNconfiguration_working.xml";
                this.visioFiles.Add(@"C:\Users\testuser\Desktop\b.vsdx");
            }

            // Files are sorted by their path string, and that order decides the order in which
            // they are imported.
            this.visioFiles.Sort();
            this.updateStatus();
        }

        /// <summary>
        /// Function for updating user interface's status and it's controls.
        /// </summary>
        private void updateStatus()
        {
            string statusMessage = "";
            if (this.configurationFile == "" && visioFiles.Count == 0)
            {
                statusMessage = "Select configuration file and Visio files";
            }
            else if (this.configurationFile != "" && visioFiles.Count == 0)
            {
                statusMessage = "Select Visio File(s)";
            }
            else if (this.configurationFile == "" && visioFiles.Count > 0)
            {
                statusMessage = "Select configuration file";
            }
            else
            {
                statusMessage = "Ready to start import";
            }

            this.StatusLabel.Text = "Status: " + statusMessage;

            // The button is only ever enabled here and never disabled again.
            if (!String.IsNullOrEmpty(this.configurationFile) && visioFiles.Count > 0)
            {
                StartImportButton.Enabled = true;
            }

            // update selected files
            this.SelectedConfigurationFileLabel.Text = this.configurationFile;
            this.SelectedVisioFilesLabel.Text = String.Join("\r\n", this.visioFiles);
        }

        /// <summary>
        /// Function that opens configuration file selection dialog.
        /// </summary>
        /// <param name="sender">Not in use</param>
        /// <param name="e">Not in use</param>
        private void SelectConfigurationFileButton_Click(object sender, EventArgs e)
        {
            this.ConfigurationFileSelection.ShowDialog();
        }

        /// <summary>
        /// Function that opens Visio files selection dialog.
        /// </summary>
        /// <param name="sender">Not in use</param>
        /// <param name="e">Not in use</param>
        private void SelectVisioFile_Click(object sender, EventArgs e)
        {
            this.VisioFilesSelection.ShowDialog();
        }

        /// <summary>
        /// Function that is called when configuration file is selected from the dialog.
        /// </summary>
        /// <param name="sender">Not in use</param>
        /// <param name="e">Not in use</param>
        private void SelectConfigurationFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.configurationFile = this.ConfigurationFileSelection.FileName;
            this.updateStatus();
        }

        /// <summary>
        /// Function that is called when Visio files are selected from the dialog.
        /// </summary>
        /// <param name="sender">Not in use</param>
        /// <param name="e">Not in use</param>
        private void VisioFilesSelection_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A new selection replaces the earlier list completely instead of adding to it.
            this.visioFiles = new List<string>();
            for (int i = 0; i < this.VisioFilesSelection.FileNames.Length; i++)
            {
                this.visioFiles.Add(this.VisioFilesSelection.FileNames[i]);
            }
            this.visioFiles.Sort();
            this.updateStatus();
        }

        /// <summary>
        /// Function that is called when import is started
        /// </summary>
        /// <param name="sender">Not in use</param>
        /// <param name="e">Not in use</param>
        private void StartImport_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.configurationFile))
            {
                MessageBox.Show("Configuration file is not defined.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            StatusLabel.Text = "Status: Import in progress";
            string configuration = null;
            // Every file is read fully into memory before the import begins, so a read error stops
            // the run before anything changes.
            List<byte[]> visioFiles = new List<byte[]>();
            try
            {
                configuration = File.ReadAllText(this.configurationFile);

                // open file as streams
                foreach (string path in this.visioFiles)
                {
                    visioFiles.Add(this.readFile(path));
                }
            }
            catch (Exception exception)
            {
                StatusLabel.Text = "Status: Error in reading files. " + exception.Message;
                MessageBox.Show("Error in reading files. " + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            VisioImporter visioImporter;

            try
            {
                // initialize visio importer result
                visioImporter = new VisioImporter(configuration, visioFiles);
            }
            catch (Exception exception)
            {
                StatusLabel.Text = "Status: Error occurred. " + exception.Message;
                MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            try
            {
                // start import
                visioImporter.processImport();
            } catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                StatusLabel.Text = "Status: Error occurred. " + exception.Message;
                return;
            }

            // output finished status
            StatusLabel.Text = "Status: Import completed" + (((FileLogger)visioImporter.context.getLogger()).errorWritten ? " Errors are logged." : "");

            MessageBox.Show("Import completed.", "Import completed." + (((FileLogger)visioImporter.context.getLogger()).errorWritten ? " NOTE! There are errors logged." : ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Function for reading a file to a byte array
        /// </summary>
        /// <param name="path">Path of the file that will be imported as MemoryStream</param>
        private byte[] readFile(string path)
        {
            byte[] fileBytes = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // FileShare.ReadWrite allows a file that is still open in another program to be
                // read.
                FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // copy stream data to memorystream
                fileStream.CopyTo(memoryStream);

                fileStream.Close();
                fileStream.Dispose();

                fileBytes = memoryStream.ToArray();
            }
            return fileBytes;
        }
    }
}
