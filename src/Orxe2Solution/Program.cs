/*
 * Console entry point that runs the setup rewrites in a fixed order: Grunt.targets, the Portal
 * Web.Config, the SSO simulator Web.Config, Gruntfile.js, then the Portal.csproj.user step. The
 * arguments are the base path, branch, port and an optional environment. Each handler pauses for
 * Enter on its own. An exception from any step skips the remaining steps and is reported here with
 * its message and stack trace.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Orxe2Setup
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {

                // With fewer than three arguments, these indexes throw IndexOutOfRangeException,
                // which the catch below reports.
                var basePathOfFile = args[0].Trim();
                var branchNumber = args[1].Trim();
                var portNumber = args[2].Trim();
                // A missing or empty fourth argument selects T1; a whitespace-only one is trimmed
                // to an empty string and used as it is.
                var environmentToPoint = args.Length < 4 || args[3] == null || args[3] == "" ? "T1" : args[3].Trim();
                ///Rewriting the Grunt.targets file and emptying the body of each target
                Console.WriteLine("::::::   Rewriting Grunt.targets File    ::::::");
                
                FileHandlingOfGruntTargets fileHandlingOfGruntTargets = new FileHandlingOfGruntTargets(basePathOfFile, branchNumber);
                fileHandlingOfGruntTargets.HandleFile();

                Console.WriteLine("\n");

                ///Rewriting the Web.config file inside the Portal Folder
                Console.WriteLine("::::::   Rewriting Web.config File    ::::::");
                FileHandlingOfWebConfig fileHandlingOfWebConfig = new FileHandlingOfWebConfig(basePathOfFile, branchNumber, environmentToPoint);
                fileHandlingOfWebConfig.HandleFile();

                Console.WriteLine("\n");

                ///Rewriting the Web.config file inside the SSO Simulator Folder
                Console.WriteLine("::::::   Rewriting SSO Web.config File    ::::::");
                FileHandlingOfSSOWebConfig fileHandlingOfSSOWebConfig = new FileHandlingOfSSOWebConfig(basePathOfFile, portNumber);
                // Only this handler uses the port argument; the others take the branch instead.
                fileHandlingOfSSOWebConfig.HandleFile();

                ///Rewriting the Gruntfile.js file inside the Grunt Folder
                Console.WriteLine("::::::   Rewriting GruntFile.js Web.config File    ::::::");
                FileHandlingOfGruntFileJs fileHandlingOfGruntFileJs = new FileHandlingOfGruntFileJs(basePathOfFile, branchNumber);
                fileHandlingOfGruntFileJs.HandleFile();

                Console.WriteLine("\n");

                ///Adding the Portal.csproj.user file inside the Portal Folder
                Console.WriteLine("::::::   Adding Portal.csproj.user File    ::::::");
                // Built from the same base path and branch as the other branch-scoped handlers.
                FileHandlingPortalCsproj fileHandlingPortalCsproj = new FileHandlingPortalCsproj(basePathOfFile, branchNumber);
                fileHandlingPortalCsproj.HandleFile();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Some Error Occurred. Details - {e.Message}");
                Console.WriteLine($"STACK TRACE - {e.StackTrace}");
                // Keeps the console open after the error report until a key is read.
                Console.Read();
            }
        }
    }
}
