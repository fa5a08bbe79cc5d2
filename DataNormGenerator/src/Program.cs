/*
 * Starts the Windows Forms main window only if five required files exist; otherwise it shows a
 * hint to unpack everything into one folder. Any exception that escapes the window's message loop
 * is shown with its message and stack trace, and then the program ends.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DataNormGenerator
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (CheckFiles())
            {
                Application.EnableVisualStyles();
                // Must run before any window is created, which is why it comes before the form is
                // constructed.
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    Application.Run(new FrmDNGenerator());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Der Fehler \"" + ex.Message + "\"\r\n" + "ist in folgender Routine aufgetreten:\r\n" + ex.StackTrace, "Laufzeitfehler");
                }
            }
            else
            {
                MessageBox.Show("Bitte entpacken Sie alle Dateien in einen Ordner\r" + "und starten die DataNormGenerator.exe von dort.", "DataNormGenerator", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private static bool CheckFiles()
        {
            // The names are relative, so they are looked up in the current working directory, not
            // necessarily the folder holding the executable.
            string[] array = "DalroTo.dll;Dorvolia.dll;DATENRSA.XML;DATENRSA.XSD;SelectionInfo.xsd".Split(';');
            foreach (string path in array)
            {
                if (!File.Exists(path))
                {
                    // Stops at the first missing file.
                    return false;
                }
            }
            return true;
        }
    }
}
