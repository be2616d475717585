/*
 * Installs a Portal.csproj.user file from the working directory into a branch-specific folder
 * under a base path. An existing target is made writable, backed up to a _TEMP copy, blanked and
 * overwritten. The backup is deleted on success and restored on failure, before waiting for Enter
 * and rethrowing.
 */
using System;
using System.IO;

namespace Orxe2Setup
{
    public class FileHandlingPortalCsproj
    {
        public string Path { get; set; }

        public string LucenePath { get; set; }

        public string EnvironmentToPoint { get; set; }
        public string BranchNumber { get; set; }

        public FileHandlingPortalCsproj(string basePathOfFile, string branchNumber)
        {
            // Backslashes become the platform separator; e.g. base /home and branch 5 give
            // /home/AppDev/Code/ORXe/5/ORXe2.0/02. UI/Portal/Portal.csproj.user.
            Path = (basePathOfFile + "\\AppDev\\Code\\ORXe\\" + branchNumber + "\\ORXe2.0\\02. UI\\Portal\\Portal.csproj.user").Replace('\\', System.IO.Path.DirectorySeparatorChar);
            

        }

        public void HandleFile()
        {
            Console.WriteLine("Adding File Portal.csproj.user to : " + Path);
            if (File.Exists(Path))
            {
                FileInfo fi = new FileInfo(Path);
                // Cleared first so that blanking and the overwriting copy can write to the file.
                fi.IsReadOnly = false;
                CopyTheFileAndBlankIt(Path);

                try
                {
                    File.ReadAllLines(Path);

                    Console.WriteLine("Rewriting Done!!!");
                    File.Copy("Portal.csproj.user", Path, true);
                    File.Delete(Path + "_TEMP");
                }
                catch (Exception)
                {
                   
                    File.Delete(Path);
                    File.Copy(Path + "_TEMP", Path);
                    File.Delete(Path + "_TEMP");
                    Console.ReadLine();
                    throw;
                }
                
            }
            else
            {
                try
                {
                    File.Copy("Portal.csproj.user", Path);
                }
                catch (System.Exception)
                {
                    Console.WriteLine("Handle it Manually");
                    Console.ReadLine();
                    throw;
                }        
            }
        }

        public void WriteToFile(string line)
        {
            // AppendText creates the file if absent, and the using block closes it after each
            // line.
            using (StreamWriter w = File.AppendText(Path))
            {
                w.WriteLine(line);
            }

        }

        public void CopyTheFileAndBlankIt(string filePath)
        {
            // Without overwrite, this throws if a _TEMP file remains from an earlier run, before
            // the original is blanked.
            File.Copy(filePath, filePath + "_TEMP");
            File.WriteAllText(filePath, "");
        }

    }
}
