/*
 * Empties the body of every MSBuild Target in a branch's Grunt.targets file but keeps the opening
 * and closing Target lines. It uses the same backup-and-rewrite flow as the other handlers. It
 * reads all lines, copies the file to _TEMP and blanks it, then appends the kept lines through
 * WriteToFile. Finally it deletes the backup, or restores it on failure. A single flag,
 * isInsideTarget, records whether the current line sits between an opening and a closing tag.
 */
using System;
using System.IO;

namespace Orxe2Setup
{
    public class FileHandlingOfGruntTargets
    {
        public string Path { get; set; }
        public FileHandlingOfGruntTargets(string basePathOfFile, string branchNumber)
        {
            Path = $@"{basePathOfFile}\AppDev\Code\ORXe\{branchNumber}\ORXe2.0\02. UI\Portal\Build\Grunt.targets".Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        public void HandleFile()
        {
            // Set on a line containing <Target and cleared on a line containing </Target>; while
            // it is true, other lines are dropped.
            bool isInsideTarget = false;
            Console.WriteLine($"File Present - {File.Exists(Path)}");
            if (File.Exists(Path))
            {
                FileInfo fileInfo = new FileInfo(Path);
                fileInfo.IsReadOnly = false;
                try
                {
                    Console.WriteLine("Making required changes in Grunt.target file. Please wait...");
                    string[] lines = File.ReadAllLines(Path);
                    CopyTheFileAndBlankIt(Path);
                    for (int i = 0; i < lines.Length; i++)
                    {                     
                        // Matched by substring, so the opening line is kept whole; a self-closing
                        // <Target .../> also sets the flag, and lines after it are dropped until
                        // the next </Target>.
                        if (lines[i].Contains("<Target"))
                        {
                            isInsideTarget = true;
                            WriteToFile(lines[i]);
                        }
                        else if (lines[i].Contains("</Target>") && isInsideTarget)
                        {
                            isInsideTarget = false;                          
                            WriteToFile(lines[i]);
                        }
                        else if (!isInsideTarget)
                        {                           
                            WriteToFile(lines[i]);
                        }
                    }
                    Console.WriteLine("Rewriting Done!!!");
                    File.Delete(Path + "_TEMP");
                    Console.ReadLine();
                }
                catch (Exception e)
                {
                    // Puts the backed-up original back over the partly written file before
                    // rethrowing to Program.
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
        /// <summary>
        /// The backup must exist before blanking; it is the only copy of the original content until
        /// the rewrite finishes.
        /// </summary>
        public void CopyTheFileAndBlankIt(string filePath)
        {
            File.Copy(filePath, filePath + "_TEMP");
            File.WriteAllText(filePath, "");
        }
    }
}
