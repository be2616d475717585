using System;
using System.IO;

namespace Orxe2Setup
{
    public class FileHandlingOfSSOWebConfig
    {
        public string Path { get; set; }
        /// <summary>
        /// The port text is inserted into the URL as given, with no check that it is numeric.
        /// </summary>
        public string PortNumber { get; set; }
        public FileHandlingOfSSOWebConfig(string basePathOfFile, string portNumber)
        {
            Path = $@"{basePathOfFile}\AppDev\Code\Standalone\SSO Simulator\SSO Simulator\Web.Config".Replace('\\', System.IO.Path.DirectorySeparatorChar);
            PortNumber = portNumber;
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
                    // Turns on after a line that is exactly <appSettings> and off after
                    // </appSettings>, both compared trimmed and lower-cased, so the tags must
                    // stand on their own lines.
                    bool isLoadingAppSettings = false;                   
                    Console.WriteLine("Making required changes in SSO Web.Config file. Please wait...");
                    string[] lines = File.ReadAllLines(Path);
                    CopyTheFileAndBlankIt(Path);
                    foreach (string line in lines)
                    {
                        // The flag is updated only after the line is written, so the opening tag
                        // line itself is never treated as a setting.
                        if (isLoadingAppSettings)
                        {
                            if (line.Trim().Contains("BookingToolBaseUrl"))
                            {
                                string[] temp = line.Split(" ");
                                temp[temp.Length - 1] = $"value=\"https://localhost:{PortNumber}/\"/>";
                                WriteToFile(string.Join(' ',temp));
                            }
                            else
                            {
                                WriteToFile(line);
                            }
                        }
                        else
                        {
                            WriteToFile(line);
                        }
                        // Runs for every line, after the write, whether or not the line was
                        // rewritten.
                        if (line.Trim().ToLower().Equals("<appsettings>"))
                        {
                            isLoadingAppSettings = true;
                        }
                        if (line.Trim().ToLower().Equals("</appsettings>") && isLoadingAppSettings)
                        {
                            isLoadingAppSettings = false;
                        }
                    }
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

        public void WriteToFile(string line)
        {
            using (StreamWriter sw = File.AppendText(Path))
            {
                sw.WriteLine(line);
            }
        }

        public void CopyTheFileAndBlankIt(string filePath)
        {
            File.Copy(filePath, filePath + "_TEMP");
            File.WriteAllText(filePath, "");
        }
    }
}
