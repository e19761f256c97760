/*
 * Updates a local copy of a GitHub project from settings in Github-Settings.ini. It compares a
 * version string downloaded from the configured server URL with the locally stored one, and
 * returns early when they match. Otherwise it clears old extracted folders, downloads the
 * repository's master zip, extracts it and records the extracted top-level folder name in
 * Data.ini. It then deletes the program folder's top-level files and recursively copies the
 * extracted tree into it.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.IO.Compression;
using IniParser;
using IniParser.Model;

namespace Github_Updater
{
    class Program
    {   
        static void Main(string[] args)
        {
            string temporarydirectory = Directory.GetCurrentDirectory() + "\\"  + "Updater\\";
            string configdirectory = Directory.GetCurrentDirectory() + "\\"  + "Updater\\Configs\\";
            IniData data = new FileIniDataParser().ReadFile(configdirectory + "Github-Settings.ini");
            string githuburl = data["Github Settings"]["GithubURL"];
            string serverversionurl = data["Github Settings"]["ServerversionURL"];
            string programname = data["Github Settings"]["ProgramName"];
            string currentversion = File.ReadAllText(temporarydirectory + "\\CurrentVersion.txt");
            WebClient webclient = new WebClient();
            Console.Write("checking server version");
            Console.WriteLine();
            Console.Write(githuburl);
            string serverversion = webclient.DownloadString(serverversionurl);
            // The comparison is exact, so a trailing newline or space in either text counts as a
            // new version.
            if(serverversion == currentversion)
                {
                Console.Write("Program Is Already Up To Date");
                Console.WriteLine();
                   return;
                }
            Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\" + programname);

            // Removing old subdirectories, including ExtractedFolder, keeps the extraction below
            // from running into files left by an earlier run.
            var dir = new DirectoryInfo(temporarydirectory + "Program Files\\");
            foreach (var d in dir.GetDirectories())
            {
                d.Delete(true);
            }
            Console.Write("downloading update file");
            Console.WriteLine();
            webclient.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) => {
                Console.Write("update file downloaded");
                Console.WriteLine();
            });
            webclient.DownloadFile(new Uri(githuburl + "/archive/master.zip"), temporarydirectory + "Program Files\\UpdateFile.zip");
            Console.Write("update file downloaded");
            Console.WriteLine();
            ZipFile.ExtractToDirectory(temporarydirectory + "Program Files\\UpdateFile.zip", temporarydirectory + "Program Files\\ExtractedFolder\\");

            string SourceFilePath = temporarydirectory + "Program Files\\ExtractedFolder\\";
            string CurrentProgram = configdirectory + "Data.ini";
            var extractedfileparser = new FileIniDataParser();
            IniData extractedfiledata = extractedfileparser.ReadFile(CurrentProgram);
            // Each top-level folder overwrites the key and Data.ini is rewritten every time, so
            // the last folder listed wins; with no folders, the value already stored in Data.ini
            // is used.
            foreach (var foldername in Directory.GetDirectories(SourceFilePath))
            {
                // For example, SourceFilePath "...\ExtractedFolder\" and folder
                // "...\ExtractedFolder\repo-master" leave "repo-master".
                var extractedzipname = foldername.Remove(0, SourceFilePath.Length);
                extractedfiledata["Data"]["ExtractedZipName"] = extractedzipname;
                extractedfileparser.WriteFile(configdirectory + "Data.ini", extractedfiledata);
            }
            string ExtractedZipName = extractedfiledata["Data"]["ExtractedZipName"];
            // Only top-level files are deleted; existing subfolders stay and are overwritten file
            // by file by the copy.
            foreach (string file in Directory.GetFiles(Directory.GetCurrentDirectory() + "\\" + programname))
            {
                File.Delete(file);
            }
            DirectoryCopy(temporarydirectory + "Program Files\\ExtractedFolder\\" + ExtractedZipName,Directory.GetCurrentDirectory() + "\\" + programname);
            // The new version is saved last, so an exception earlier leaves the old version stored
            // and the next run tries again.
            File.WriteAllText(temporarydirectory + "\\CurrentVersion.txt", serverversion);
        }
        /// <summary>
        /// Recursively copies every file, overwriting existing ones, and recreates subfolders;
        /// files already in the target that are not in the source are kept.
        /// </summary>
        internal static void DirectoryCopy(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);

            foreach (string subdirectory in Directory.GetDirectories(sourceDir))
                DirectoryCopy(subdirectory, Path.Combine(targetDir, Path.GetFileName(subdirectory)));
        }
    }
}
