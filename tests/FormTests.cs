/*
 * Drives the import form without showing it or its dialogs. Private fields are read and private
 * FileOk handlers are invoked by reflection, and file choices are put straight into the dialogs.
 * The test checks that the status text, the labels and the start button follow the two choices
 * made in order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SELVANO.SELVANOSuite.VisioImporter.Tests
{
    public class FormTests
    {
        internal static T Field<T>(object owner, string name)
        {
            // Throws NullReferenceException when no private instance field has the name, so a
            // renamed form control fails the test here.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static void Call(object owner, string handler, EventArgs e)
        {
            // The handler receives the form itself as its sender.
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, e });
        }

        /// <summary>
        /// Picks files in a file dialog as its OK does: the dialog's own list of chosen names.
        /// </summary>
        internal static void Choose(FileDialog dialog, params string[] paths)
        {
            dialog.FileName = paths[0];
            typeof(FileDialog).GetField("fileNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, paths);
        }

        [Fact]
        public void ChoosingConfigurationAndVisioFilesReadiesTheImport()
        {
            using (VisioImportForm form = new VisioImportForm())
            {
                Label status = Field<Label>(form, "StatusLabel");
                Button start = Field<Button>(form, "StartImportButton");
                Assert.Equal("Import Microsoft Visio .vsdx files to SELVANO EnterpriseAchitect/SELVANO ProcessDesigner", form.Text);
                Assert.Equal("Status: Select configuration file and Visio files", status.Text);
                Assert.False(start.Enabled);

                Choose(Field<OpenFileDialog>(form, "ConfigurationFileSelection"), "/data/configuration.xml");
                Call(form, "SelectConfigurationFile_FileOk", new CancelEventArgs());
                Assert.Equal("Status: Select Visio File(s)", status.Text);
                Assert.Equal("/data/configuration.xml", Field<Label>(form, "SelectedConfigurationFileLabel").Text);
                Assert.False(start.Enabled);

                // The files are chosen as b then a; the label is asserted to list them as a, b,
                // joined with CRLF.
                Choose(Field<OpenFileDialog>(form, "VisioFilesSelection"), "/data/b.vsdx", "/data/a.vsdx");
                Call(form, "VisioFilesSelection_FileOk", new CancelEventArgs());
                Assert.Equal("Status: Ready to start import", status.Text);
                Assert.Equal("/data/a.vsdx\r\n/data/b.vsdx", Field<Label>(form, "SelectedVisioFilesLabel").Text);
                // Start is enabled only once both a configuration file and Visio files are chosen.
                Assert.True(start.Enabled);
            }
        }
    }
}
