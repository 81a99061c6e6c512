/*
 * Builds a numbered list of file paths and writes it to the end of a config file. It reads three
 * settings files from the working directory: folders to scan, file names to leave out, and the
 * config file path. It scans the existing folders recursively, or the working directory if none
 * exists, and drops excluded names. It turns paths under the working directory into relative,
 * forward-slash entries. The old block starting at "n_file = " is then replaced by the new count
 * and entries. Console Quick Edit is turned off first through Win32 calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace fileslisted
{
    class Program
    {


        /// <summary>
        /// Blocks on MainAsync because Main is synchronous. The result of DisableQuickEdit is
        /// ignored, so a console-mode failure does not stop the listing.
        /// </summary>
        static void Main(string[] args)
        {
            DisableQuickEdit();
            MainAsync(args).GetAwaiter().GetResult();
        }

       


        static async Task MainAsync(string[] args)
        {
            bool have_folder = false;
            List<string> allfiles = new List<string>();
            string s_to_write = "";

            List<string> files_to_list = new List<string>();
            List<string> file_lines = new List<string>();

            string current_folder = Directory.GetCurrentDirectory();
            Console.WriteLine("Files listed: v1.2");


            string folder_s = "";
            // All three settings files must exist in the working directory; StreamReader throws on
            // a missing one before anything is written.
            using (StreamReader sr = new StreamReader("folders_to_list.txt"))
            {
                folder_s = sr.ReadToEnd();
            }




            string files_s = "";
            using (StreamReader sr = new StreamReader("files_not_include.txt"))
            {
                files_s = sr.ReadToEnd();
            }

            string configfile_s = "";
            using (StreamReader sr = new StreamReader("configfile_to_write.txt"))
            {
                configfile_s = sr.ReadToEnd();
            }

            // Entries are split on CRLF only, one folder or file name per line.
            string[] folders = Regex.Split(folder_s, "\r\n");
            string[] files_not_include = Regex.Split(files_s, "\r\n");
            for (int i = 0; i < folders.Length; i++)
            {
                if (Directory.Exists(folders[i]))
                {
                    allfiles.AddRange(Directory.GetFiles(folders[i], "*", SearchOption.AllDirectories));
                    have_folder = true;
                }
            }
            // If no listed folder exists, or the list is empty, the whole working directory tree
            // is scanned instead.
            if (!have_folder)
            {
                allfiles.AddRange(Directory.GetFiles(Directory.GetCurrentDirectory(), "*", SearchOption.AllDirectories));
            }



            Dictionary<string, int> files_not_include_dic = new Dictionary<string, int>();

            for (int i = 0; i < files_not_include.Length; i++)
            {
                // Names are trimmed and lowercased so the later file-name check ignores case and
                // surrounding spaces. Blank lines and repeats are skipped, since Dictionary.Add
                // throws on a duplicate key.
                if (!string.IsNullOrEmpty(files_not_include[i].Trim()) && !files_not_include_dic.ContainsKey(files_not_include[i].Trim().ToLower()))
                {
                    files_not_include_dic.Add(files_not_include[i].Trim().ToLower(), 1);
                }
                

            }



            // When the config file is missing, files_to_list stays empty, no lines are built and
            // the config file is never touched.
            if (File.Exists(configfile_s.Trim()))
            {
                Console.WriteLine("Config file: " + configfile_s.Trim() + ": Ok");
                for (int i = 0; i < allfiles.Count; i++)
                {
                    string filename = Path.GetFileName(allfiles[i]);
                    if (!files_not_include_dic.ContainsKey(filename.ToLower().Trim()))
                    {
                        files_to_list.Add(allfiles[i]);
                    }


                }
            }
            else
            {
                Console.WriteLine("Config file: " + configfile_s.Trim() + ": Not found");
            }



            for (int i = 0; i < files_to_list.Count; i++)
            {
                // Only files under the working directory are kept. For example, with C:\app as the
                // folder, C:\app\data\a.txt becomes "\data\a.txt", then "/data/a.txt", then
                // "./data/a.txt".
                if (files_to_list[i].StartsWith(current_folder))
                {
                    string file_line = files_to_list[i].Remove(0, current_folder.Length);
                    file_line = file_line.Replace("\\", "/");
                    file_line = "." + file_line;
                    // Numbering comes from file_lines.Count + 1, so skipped files leave no gaps:
                    // tenfile_upload1, tenfile_upload2, and so on.
                    file_line = "tenfile_upload" + (file_lines.Count + 1) + " = " + "\"" + file_line + "\"";
                    file_lines.Add(file_line);
                }

            }


            if (file_lines.Count > 0)
            {
                // The header carries the entry count, for example n_file = "2"; followed by one
                // entry per line.
                s_to_write = "n_file = \"" + file_lines.Count + "\";\r\n";

                for (int i = 0; i < file_lines.Count; i++)
                {
                    using (File.AppendText(configfile_s.Trim()))
                    {
                        s_to_write += file_lines[i];
                    }
                    s_to_write += "\r\n";
                }


                string content_to_file = "";
                using (StreamReader sr = new StreamReader(configfile_s.Trim()))
                {
                    content_to_file = sr.ReadToEnd();
                }
                // Everything from the first "n_file = " to the end of the file is dropped,
                // including any text after the old block. This makes a rerun replace the earlier
                // generated list rather than add a second one.
                int n_file_index = content_to_file.IndexOf("n_file = ");
                if (n_file_index != -1)
                {
                    content_to_file = content_to_file.Remove(n_file_index, content_to_file.Length - n_file_index);
                }
                content_to_file = content_to_file.Trim();
                content_to_file += "\r\n" + s_to_write.Trim();

                using (StreamWriter sw = File.CreateText(configfile_s.Trim()))
                {
                    sw.WriteLine(content_to_file.Trim());
                }

            }

        }


        /// <summary>
        /// Quick Edit flag in the console input mode; DisableQuickEdit clears only this bit and
        /// keeps the other mode bits.
        /// </summary>
        private const uint ENABLE_QUICK_EDIT = 0x0040;


        // STD_INPUT_HANDLE (DWORD): -10 is the standard input device.
        private const int STD_INPUT_HANDLE = -10;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll")]
        static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);



        /// <summary>
        /// Reads the current input mode, clears the Quick Edit bit and writes the mode back. It
        /// returns false if either call fails, and the mode is not set when the read fails.
        /// </summary>
        internal static bool DisableQuickEdit()
        {

            IntPtr consoleHandle = GetStdHandle(STD_INPUT_HANDLE);

            // get current console mode
            uint consoleMode;
            if (!GetConsoleMode(consoleHandle, out consoleMode))
            {
                // ERROR: Unable to get console mode.
                return false;
            }

            // Clear the quick edit bit in the mode flags
            consoleMode &= ~ENABLE_QUICK_EDIT;

            // set the new mode
            if (!SetConsoleMode(consoleHandle, consoleMode))
            {
                // ERROR: Unable to set console mode
                return false;
            }

            return true;
        }
    }
}
