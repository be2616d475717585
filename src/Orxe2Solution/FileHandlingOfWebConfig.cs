/*
 * Retargets a branch's Portal Web.Config to a chosen environment and a local database. HandleFile
 * backs the file up to _TEMP, blanks it and hands all lines to ChangeSettings. ChangeSettings
 * tracks each section with its own flag. Lines inside cmtemplar, appSettings or client go through
 * AlterSettingsLines, lines inside connectionStrings go through AlterConnectionStringLines, and
 * all others are copied. Each path appends exactly one line through WriteToFile. On any exception
 * the backup is copied back over the file and the exception is rethrown; on success the backup is
 * deleted.
 */
using System;
using System.IO;

namespace Orxe2Setup
{
    public class FileHandlingOfWebConfig
    {
        public string Path { get; set; }
        /// <summary>
        /// Folder that the IndexPath and AirlineIndexPath settings are redirected to, built from
        /// the same base path and branch as Path.
        /// </summary>
        public string LucenePath { get; set; }
        /// <summary>
        /// Host prefix placed before the backend host suffix in matching settings; Program supplies
        /// T1 when none is given.
        /// </summary>
        public string EnvironmentToPoint { get; set; }
        public string BranchNumber { get; set; }
        public FileHandlingOfWebConfig(string basePathOfFile, string branchNumber, string environmentToPoint)
        {
            Path = $@"{basePathOfFile}\AppDev\Code\ORXe\{branchNumber}\ORXe2.0\02. UI\Portal\Web.Config".Replace('\\', System.IO.Path.DirectorySeparatorChar);
            EnvironmentToPoint = environmentToPoint;
            BranchNumber = branchNumber;
            LucenePath = $@"{basePathOfFile}\AppDev\Code\ORXe\{branchNumber}\ORXe2.0\02. UI\Portal\AutoSuggestIndex".Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        public void HandleFile()
        {
            Console.WriteLine($"File Present - {File.Exists(Path)}");
            if (File.Exists(Path))
            {
                FileInfo fileInfo = new FileInfo(Path);
                fileInfo.IsReadOnly = false;
                try
                {
                    Console.WriteLine($"Making required changes in {BranchNumber}'s Web.Config file. Please wait...");
                    string[] lines = File.ReadAllLines(Path);
                    CopyTheFileAndBlankIt(Path);
                    ChangeSettings(lines);
                    Console.WriteLine("Rewriting Done!!!");
                    File.Delete(Path + "_TEMP");
                    Console.ReadLine();
                }
                catch (Exception e)
                {
                    File.Delete(Path);
                    File.Copy(Path + "_TEMP", Path);
                    File.Delete(Path + "_TEMP");
                    throw e;
                }
            }
            else
            {
                Console.WriteLine("Error: File not found. please enter correct path.!!!");
                Console.ReadLine();
            }
        }

        public void ChangeSettings(string[] lines)
        {
            try
            {
                // Each flag turns on after its exact opening tag line (trimmed, any case) and off
                // after the matching closing tag. The checks run after the line is written, so the
                // tag lines themselves are copied unchanged.
                bool isLoadingAppSettings = false;
                bool isLoadingCmtemplarSettings = false;
                bool isLoadingClientSettings = false;
                bool isLoadingConnectionStrings = false;
                foreach (string line in lines)
                {
                    // The three settings sections share one rewrite rule; connection strings have
                    // their own.
                    if (isLoadingAppSettings || isLoadingCmtemplarSettings || isLoadingClientSettings)
                    {
                        AlterSettingsLines(line);
                    }
                    else if (isLoadingConnectionStrings)
                    {
                        AlterConnectionStringLines(line);
                    }
                    else
                    {
                        WriteToFile(line);
                    }
                    if (line.Trim().ToLower().Equals("<cmtemplar>"))
                    {
                        isLoadingCmtemplarSettings = true;
                    }
                    if (line.Trim().ToLower().Equals("</cmtemplar>") && isLoadingCmtemplarSettings)
                    {
                        isLoadingCmtemplarSettings = false;
                    }
                    if (line.Trim().ToLower().Equals("<connectionstrings>"))
                    {
                        isLoadingConnectionStrings = true;
                    }
                    if (line.Trim().ToLower().Equals("</connectionstrings>") && isLoadingConnectionStrings)
                    {
                        isLoadingConnectionStrings = false;
                    }
                    if (line.Trim().ToLower().Equals("<appsettings>"))
                    {
                        isLoadingAppSettings = true;
                    }
                    if (line.Trim().ToLower().Equals("</appsettings>") && isLoadingAppSettings)
                    {
                        isLoadingAppSettings = false;
                    }
                    if (line.Trim().ToLower().Equals("<client>"))
                    {
                        isLoadingClientSettings = true;
                    }
                    if (line.Trim().ToLower().Equals("</client>") && isLoadingClientSettings)
                    {
                        isLoadingClientSettings = false;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void AlterSettingsLines(string line)
        {
            if (line.Trim().Contains("-core.backend-host.example"))
            {
                string[] temp = line.Split("-core.backend-host.example");
                string resultString = temp[0].Split("https://")[0] + "https://" + EnvironmentToPoint + "-core.backend-host.example" + temp[1];
                WriteToFile(resultString);
            }
            else if (line.Trim().Contains("<add key=\"IndexPath\"") || line.Trim().Contains("<add key=\"AirlineIndexPath\""))
            {
                // Keeps the text before value=" and everything after the word AutoSuggestIndex in
                // the old value, putting LucenePath in between. E.g.
                // value="D:\old\AutoSuggestIndex\Air" /> becomes value="<LucenePath>\Air" />. A
                // value without AutoSuggestIndex throws and triggers HandleFile's restore.
                string[] temp = line.Split("value=\"");
                var resultString = temp[0] + "value=\"" + LucenePath + temp[1].Split("AutoSuggestIndex")[1];
                WriteToFile(resultString);
            }
            else
            {
                WriteToFile(line);
            }
        }

        public void AlterConnectionStringLines(string line)
        {
            if (line.Contains("Data Source"))
            {
                // Trimming removes the indentation from rewritten lines, while copied lines keep
                // theirs.
                string[] temp = line.Trim().Split("Data Source");
                // The text after Data Source needs at least two semicolons, otherwise temp2 has
                // fewer than three slots and the assignments below throw. Splitting into at most
                // three pieces puts the whole remainder in temp2[2], which is then discarded.
                string[] temp2 = temp[1].Split(";", 3);
                temp2[0] = "=.";
                temp2[1] = "initial catalog=txTEMPLARRESPONSIVE;User Id=sa;password=CHANGE_ME\" providerName=\"System.Data.SqlClient\"/>";
                temp2[2] = "";
                // E.g. connectionString="Data Source=srv;Initial Catalog=x;User Id=u;... becomes
                // connectionString="Data Source=.;" followed by the fixed catalog, credentials and
                // provider text.
                var result = temp[0] + "Data Source" + string.Join(";", temp2);
                // Joining with an empty last slot leaves a trailing semicolon, which TrimEnd
                // removes.
                WriteToFile(result.TrimEnd(';'));
            }
            else
            {
                WriteToFile(line);
            }
        }

        public void WriteToFile(string line)
        {
            using (StreamWriter sw = File.AppendText(Path))
            {
                sw.WriteLine(line);
            }
        }

        /// <summary>
        /// Same backup step as the other handlers: copy to _TEMP first, then truncate to zero
        /// length.
        /// </summary>
        public void CopyTheFileAndBlankIt(string filePath)
        {
            File.Copy(filePath, filePath + "_TEMP");
            File.WriteAllText(filePath, "");
        }
    }
}
