/*
 * Lets the user pick a file path with the open-file dialog and writes it into the given text box.
 * If the box already names an existing file, or a drive root that FileHelper.DriveExists accepts,
 * the dialog starts in that folder.
 */
using Microsoft.Win32;
using Service.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;

namespace SharedUI.Helpers
{
    public static class FileBrowserHelper
    {
        public static void OpenFileBrowser(TextBox textBox)
        {
            // With both checks off, the user can confirm a name that does not exist yet.
            var dialog = new OpenFileDialog()
            {
                CheckFileExists = false,
                CheckPathExists = false
            };

            if (textBox.Text != null && textBox.Text != string.Empty)
            {
                try
                {
                    var fileInfo = new FileInfo(textBox.Text);
                    // A root such as C:\ has a null Directory, so the path itself becomes the
                    // start folder.
                    if (fileInfo.Exists && fileInfo.Directory != null)
                        dialog.InitialDirectory = fileInfo.Directory.ToString();
                    else if (fileInfo.Directory == null && FileHelper.DriveExists(fileInfo.ToString()))
                        dialog.InitialDirectory = fileInfo.ToString();
                    else
                        throw new Exception("File name invalid.");
                }
                catch (Exception e)
                {
                    // A bad path is only traced, and the dialog still opens at its default folder.
                    Trace.WriteLine($"File Browse - Initial directory not found: {e.Message}");
                }
            }

            // If the dialog is cancelled, the text box keeps its old text.
            if (dialog.ShowDialog().GetValueOrDefault())
                textBox.Text = dialog.FileName;
        }
    }
}
