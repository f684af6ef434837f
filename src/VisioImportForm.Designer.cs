namespace SELVANO.SELVANOSuite.VisioImporter
{
    partial class VisioImportForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.StartImportButton = new System.Windows.Forms.Button();
            this.ConfigurationFileSelection = new System.Windows.Forms.OpenFileDialog();
            this.SelectConfigurationFileButton = new System.Windows.Forms.Button();
            this.SelectVisioFilesButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SelectedConfigurationFileLabel = new System.Windows.Forms.Label();
            this.SelectedVisioFilesLabel = new System.Windows.Forms.Label();
            this.VisioFilesSelection = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // StartImportButton
            // 
            this.StartImportButton.Enabled = false;
            this.StartImportButton.Location = new System.Drawing.Point(21, 118);
            this.StartImportButton.Name = "StartImportButton";
            this.StartImportButton.Size = new System.Drawing.Size(142, 27);
            this.StartImportButton.TabIndex = 0;
            this.StartImportButton.Text = "3. Start import";
            this.StartImportButton.UseVisualStyleBackColor = true;
            this.StartImportButton.Click += new System.EventHandler(this.StartImport_Click);
            // 
            // ConfigurationFileSelection
            // 
            this.ConfigurationFileSelection.DefaultExt = "xml";
            this.ConfigurationFileSelection.Filter = "Configuration file|*.xml";
            this.ConfigurationFileSelection.FileOk += new System.ComponentModel.CancelEventHandler(this.SelectConfigurationFile_FileOk);
            // 
            // SelectConfigurationFileButton
            // 
            this.SelectConfigurationFileButton.Location = new System.Drawing.Point(21, 22);
            this.SelectConfigurationFileButton.Name = "SelectConfigurationFileButton";
            this.SelectConfigurationFileButton.Size = new System.Drawing.Size(142, 27);
            this.SelectConfigurationFileButton.TabIndex = 1;
            this.SelectConfigurationFileButton.Text = "1. Select xml configuration";
            this.SelectConfigurationFileButton.UseVisualStyleBackColor = true;
            this.SelectConfigurationFileButton.Click += new System.EventHandler(this.SelectConfigurationFileButton_Click);
            // 
            // SelectVisioFilesButton
            // 
            this.SelectVisioFilesButton.Location = new System.Drawing.Point(21, 70);
            this.SelectVisioFilesButton.Name = "SelectVisioFilesButton";
            this.SelectVisioFilesButton.Size = new System.Drawing.Size(142, 27);
            this.SelectVisioFilesButton.TabIndex = 2;
            this.SelectVisioFilesButton.Text = "2. Select Visio files";
            this.SelectVisioFilesButton.UseVisualStyleBackColor = true;
            this.SelectVisioFilesButton.Click += new System.EventHandler(this.SelectVisioFile_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(20, 167);
            this.StatusLabel.MaximumSize = new System.Drawing.Size(900, 0);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 13);
            this.StatusLabel.TabIndex = 3;
            // 
            // SelectedConfigurationFileLabel
            // 
            this.SelectedConfigurationFileLabel.AutoSize = true;
            this.SelectedConfigurationFileLabel.Location = new System.Drawing.Point(170, 28);
            this.SelectedConfigurationFileLabel.Name = "SelectedConfigurationFileLabel";
            this.SelectedConfigurationFileLabel.Size = new System.Drawing.Size(0, 13);
            this.SelectedConfigurationFileLabel.TabIndex = 4;
            // 
            // SelectedVisioFilesLabel
            // 
            this.SelectedVisioFilesLabel.AutoSize = true;
            this.SelectedVisioFilesLabel.Location = new System.Drawing.Point(170, 76);
            this.SelectedVisioFilesLabel.Name = "SelectedVisioFilesLabel";
            this.SelectedVisioFilesLabel.Size = new System.Drawing.Size(0, 13);
            this.SelectedVisioFilesLabel.TabIndex = 5;
            // 
            // VisioFilesSelection
            // 
            this.VisioFilesSelection.DefaultExt = "vsdx";
            this.VisioFilesSelection.Filter = "Visio documents|*.vsdx";
            this.VisioFilesSelection.Multiselect = true;
            this.VisioFilesSelection.FileOk += new System.ComponentModel.CancelEventHandler(this.VisioFilesSelection_FileOk);
            // 
            // VisioImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(672, 261);
            this.Controls.Add(this.SelectedVisioFilesLabel);
            this.Controls.Add(this.SelectedConfigurationFileLabel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.SelectVisioFilesButton);
            this.Controls.Add(this.SelectConfigurationFileButton);
            this.Controls.Add(this.StartImportButton);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "VisioImportForm";
            this.Text = "Import Microsoft Visio .vsdx files to SELVANO EnterpriseAchitect/SELVANO ProcessDesigner";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button StartImportButton;
        private System.Windows.Forms.OpenFileDialog ConfigurationFileSelection;
        private System.Windows.Forms.Button SelectConfigurationFileButton;
        private System.Windows.Forms.Button SelectVisioFilesButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Label SelectedConfigurationFileLabel;
        private System.Windows.Forms.Label SelectedVisioFilesLabel;
        private System.Windows.Forms.OpenFileDialog VisioFilesSelection;
    }
}
