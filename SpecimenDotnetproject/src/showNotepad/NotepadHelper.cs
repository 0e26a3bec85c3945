using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace showNotepad
{
    public static class NotepadHelper
    {
        /// <summary>
        /// A null message or title falls back to sample text.
        /// </summary>
        public static void ShowMessage(string message =null,string title=null)
        {   
            
            string sampleMessage;
            string caption;

            if (message == null)
            {
                sampleMessage = "Notepad started by clicking button in C#.";
            }
            else sampleMessage = message;

            if (title == null)
            {
                caption = "Caption: Notepad message box.";
            }
            else caption = title;


            // Create a file name for it.
            string fileName;
            fileName = Path.GetTempFileName();
            // Write the sample text to the temporary file.
            StreamWriter writer = File.CreateText(fileName);
            writer.WriteLine(sampleMessage);
            writer.WriteLine(caption);
            // Close before launching so the text is flushed and the file is not held open while
            // the viewer reads it.
            writer.Close();

            // UseShellExecute lets the shell open the file with its associated program.
            // WaitForExit blocks this thread until that process exits, and the file is deleted
            // afterwards even if the start failed.
            try {
                // Start Notepad and wait for it to finish.
                // Mono hands no file to xdg-open (it tries to run it), so xdg-open is started itself there.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", $"\"{fileName}\"") { UseShellExecute = false } : new ProcessStartInfo(fileName) { WindowStyle = ProcessWindowStyle.Maximized, UseShellExecute = true }).WaitForExit();
            }
            catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
         
            // When Notepad is closed, continue execution.

            File.Delete(fileName);
        }

    }
}
