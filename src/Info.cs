/*
 * Wraps a local file or folder for the local list. Files get a right-aligned grouped size and a
 * timestamp; folders get empty strings. An empty Length marks a folder both in ToString and in
 * MainWindow.
 */
using System.IO;

namespace AdamDsk
{
    internal class Info
    {

        public string Name { get; set; }
        public string Length { get; set; }
        public string Date { get; set; }


        public Info(FileInfo fi)
        {
            Name = fi.Name;
            // Pads to 11 characters with group separators from the current culture; 1234567
            // becomes "  1,234,567" under a comma culture.
            Length = string.Format("{0,11:N0}", fi.Length);
            Date = fi.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss");
        }

        public Info(DirectoryInfo di)
        {
            Name = di.Name;
            // The empty Length is how MainWindow tells a folder from a file.
            Length = "";
            Date = "";
        }

        public override string ToString()
        {
            // Folders show only their name; files show size, date and name in fixed-width columns.
            return Length == string.Empty ? Name : string.Format("{0,11} {1,18} {2}", Length, Date, Name);
        }
    }
}
