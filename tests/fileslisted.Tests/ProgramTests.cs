/*
 * Tests the built program end to end: each test writes the program's three input lists and a
 * config file into a fresh temporary folder, runs the program there through the dotnet host, and
 * then checks its console output and the config file it rewrote. Run does the setup and launch and
 * also asserts a zero exit code, so every test fails if the program exits with an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace fileslisted.Tests
{
    public class ProgramTests
    {
        // Fills a fresh folder with the given files ("{start}" in a text stands for that folder),
        // starts the built program there, and gives back the folder and what the program printed.
        static (string start, string output) Run(Dictionary<string, string> files)
        {
            // A new temporary subfolder per call keeps the tests apart, since the program is
            // started with this folder as its working directory, where the list files are.
            string start = Directory.CreateTempSubdirectory("fileslisted").FullName;
            foreach (KeyValuePair<string, string> file in files)
            {
                string path = Path.Combine(start, file.Key);
                // This creates parent folders for nested keys such as "a/sub/y.txt"; for a
                // top-level key it is the start folder, which already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value.Replace("{start}", start));
            }

            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = start, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "fileslisted.dll"));
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit avoids a hang if the program fills the
                // redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return (start, output);
            }
        }

        [Fact]
        public void Lists_the_files_of_every_listed_folder_into_the_config_file()
        {
            // The list says "Skip.TXT" but skip.txt is still left out, so exclusion ignores case
            // here. The old upload line is replaced, and n_file counts the three files found,
            // including the one in a subfolder.
            var (start, output) = Run(new Dictionary<string, string>
            {
                ["folders_to_list.txt"] = "{start}/a\r\n{start}/b\r\n",
                ["files_not_include.txt"] = "Skip.TXT\r\n",
                ["configfile_to_write.txt"] = "config.txt",
                ["config.txt"] = "title = \"demo\"\r\nn_file = \"1\";\r\ntenfile_upload1 = \"./old.txt\"\r\n",
                ["a/x.txt"] = "x",
                ["a/skip.txt"] = "s",
                ["a/sub/y.txt"] = "y",
                ["b/z.txt"] = "z",
            });

            Assert.Equal("Files listed: v1.2\nConfig file: config.txt: Ok\n", output);
            Assert.Equal("title = \"demo\"\r\nn_file = \"3\";\r\ntenfile_upload1 = \"./a/x.txt\"\r\ntenfile_upload2 = \"./a/sub/y.txt\"\r\n"
                + "tenfile_upload3 = \"./b/z.txt\"\n", File.ReadAllText(Path.Combine(start, "config.txt")));
        }

        [Fact]
        public void Lists_the_starting_folder_when_no_listed_folder_exists()
        {
            // With the only listed folder missing, the start folder is listed instead; the three
            // list files are excluded, which leaves only config.txt.
            var (start, _) = Run(new Dictionary<string, string>
            {
                ["folders_to_list.txt"] = "{start}/missing",
                ["files_not_include.txt"] = "folders_to_list.txt\r\nfiles_not_include.txt\r\nconfigfile_to_write.txt",
                ["configfile_to_write.txt"] = "config.txt",
                ["config.txt"] = "",
            });

            Assert.Equal("n_file = \"1\";\r\ntenfile_upload1 = \"./config.txt\"\n", File.ReadAllText(Path.Combine(start, "config.txt")));
        }

        [Fact]
        public void Writes_nothing_when_the_config_file_is_not_found()
        {
            var (start, output) = Run(new Dictionary<string, string>
            {
                ["folders_to_list.txt"] = "",
                ["files_not_include.txt"] = "",
                ["configfile_to_write.txt"] = "missing.txt",
            });

            Assert.Equal("Files listed: v1.2\nConfig file: missing.txt: Not found\n", output);
            // When the config file is absent, the program does not create it.
            Assert.False(File.Exists(Path.Combine(start, "missing.txt")));
        }
    }
}
