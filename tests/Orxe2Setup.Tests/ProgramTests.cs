/*
 * Tests run the program's entry point against a temporary directory tree and check how it rewrites
 * build and config files there. Each test writes input files at fixed relative paths and then
 * calls Run. Run passes the temporary root as the first argument, followed by a version, a port
 * and an optional environment. The test then compares the resulting files line by line or byte for
 * byte, or checks the captured console output.
 */
using System;
using System.IO;
using Xunit;

namespace Orxe2Setup
{
    // One class: the tests share the console, so they run one at a time.
    public class ProgramTests : IDisposable
    {
        const string Portal = "AppDev/Code/ORXe/12.3/ORXe2.0/02. UI/Portal/";
        const string Targets = Portal + "Build/Grunt.targets";
        const string WebConfig = Portal + "Web.Config";
        const string SsoWebConfig = "AppDev/Code/Standalone/SSO Simulator/SSO Simulator/Web.Config";
        const string GruntfileJs = "AppDev/Code/ORXe/12.3/ORXe2.0/Grunt/Gruntfile.js";
        const string CsprojUser = Portal + "Portal.csproj.user";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own fresh directory,
        /// and Dispose deletes it with everything in it.
        /// </summary>
        readonly string basePath = Directory.CreateTempSubdirectory("orxe2").FullName;

        public void Dispose() => Directory.Delete(basePath, true);

        void Write(string file, params string[] lines)
        {
            // The relative paths nest several folders deep, so the parent folders must exist
            // before the file can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(basePath, file)));
            File.WriteAllLines(Path.Combine(basePath, file), lines);
        }

        string[] Read(string file) => File.ReadAllLines(Path.Combine(basePath, file));

        string Run(params string[] rest)
        {
            var output = new StringWriter();
            // Empty input makes any console read end at once instead of waiting for a user.
            Console.SetIn(new StringReader(""));
            Console.SetOut(output);
            // For example, Run("12.3", "44300", "T2") yields the arguments [basePath, "12.3",
            // "44300", "T2"].
            var args = new string[rest.Length + 1];
            args[0] = basePath;
            rest.CopyTo(args, 1);
            // The argument array is wrapped in an object array so that reflection passes it as the
            // single string[] parameter of the entry point.
            typeof(FileHandlingOfWebConfig).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return output.ToString();
        }

        [Fact]
        public void GruntTargetsLosesTheBodyOfEveryTarget()
        {
            Write(Targets, "<Project>", "  <Target Name=\"Grunt\">", "    <Exec Command=\"grunt\" />", "  </Target>", "  <Keep />", "</Project>");
            Run("12.3", "44300");
            // Only the Exec line inside the Target is dropped; the Target's own tags and the lines
            // outside it stay.
            Assert.Equal(new[] { "<Project>", "  <Target Name=\"Grunt\">", "  </Target>", "  <Keep />", "</Project>" }, Read(Targets));
        }

        [Fact]
        public void PortalWebConfigPointsAtTheEnvironmentTheIndexAndTheLocalServer()
        {
            var host = "https://t3-core.backend-host.example/api";
            Write(WebConfig, "<appSettings>", $"<add key=\"Api\" value=\"{host}\" />",
                "<add key=\"IndexPath\" value=\"D:\\x\\AutoSuggestIndex\\Hotels\" />",
                "<add key=\"AirlineIndexPath\" value=\"D:\\x\\AutoSuggestIndex\" />", "</appSettings>",
                "<cmtemplar>", host, "</cmtemplar>", "<client>", host, "</client>", host,
                "<connectionStrings>",
                "<add name=\"TemplarDb\" connectionString=\"Data Source=DEVSQL07;Initial Catalog=txTEMPLAR;Integrated Security=True\" providerName=\"System.Data.SqlClient\" />",
                "</connectionStrings>");
            Run("12.3", "44300", "T2");
            // The second run works on already rewritten content, so this also checks that
            // repeating the setup gives the same file.
            Run("12.3", "44300", "T2");
            var lucenePath = Path.Combine(basePath, Portal + "AutoSuggestIndex");
            var moved = "https://T2-core.backend-host.example/api";
            // The environment "t3" becomes "T2" inside Api, cmtemplar and client, but the bare
            // host line after client is left alone. Index paths are rebased onto the Portal's
            // AutoSuggestIndex folder, keeping the part after it. The connection string is
            // replaced whole.
            Assert.Equal(new[] { "<appSettings>", $"<add key=\"Api\" value=\"{moved}\" />",
                $"<add key=\"IndexPath\" value=\"{lucenePath}\\Hotels\" />",
                $"<add key=\"AirlineIndexPath\" value=\"{lucenePath}\" />", "</appSettings>",
                "<cmtemplar>", moved, "</cmtemplar>", "<client>", moved, "</client>", host,
                "<connectionStrings>",
                "<add name=\"TemplarDb\" connectionString=\"Data Source=.;initial catalog=txTEMPLARRESPONSIVE;User Id=sa;password=CHANGE_ME\" providerName=\"System.Data.SqlClient\"/>",
                "</connectionStrings>" }, Read(WebConfig));
        }

        [Fact]
        public void SsoWebConfigPointsTheBookingToolAtLocalhost()
        {
            var old = "<add key=\"BookingToolBaseUrl\" value=\"https://old.example/\"/>";
            Write(SsoWebConfig, "<appSettings>", old, "</appSettings>", old);
            Run("12.3", "44300");
            // The port comes from the second argument, and the copy of the line after the
            // appSettings block is left unchanged.
            Assert.Equal(new[] { "<appSettings>", "<add key=\"BookingToolBaseUrl\" value=\"https://localhost:44300/\"/>", "</appSettings>", old }, Read(SsoWebConfig));
        }

        [Fact]
        public void GruntfileJsLosesAutoprefixer()
        {
            Write(GruntfileJs, "build: ['sass', 'autoprefixer', 'cssmin'],", "dev: ['autoprefixer','watch'],", "other();");
            Run("12.3", "44300");
            // The token and its comma are removed, but the space before it stays, which leaves two
            // spaces in the build list.
            Assert.Equal(new[] { "build: ['sass',  'cssmin'],", "dev: ['watch'],", "other();" }, Read(GruntfileJs));
        }

        [Fact]
        public void PortalCsprojUserIsAddedOrReplacedFromTheTemplate()
        {
            // The template is read from the test's working directory, so it must be present in the
            // test output folder.
            var template = File.ReadAllText("Portal.csproj.user");
            Directory.CreateDirectory(Path.Combine(basePath, Portal));
            // Only the folder exists here, so this first run adds the file.
            Run("12.3", "44300");
            Assert.Equal(template, File.ReadAllText(Path.Combine(basePath, CsprojUser)));

            Write(CsprojUser, "old");
            Run("12.3", "44300");
            Assert.Equal(template, File.ReadAllText(Path.Combine(basePath, CsprojUser)));
            // The replacement goes through a _TEMP file, which must not be left behind.
            Assert.False(File.Exists(Path.Combine(basePath, CsprojUser + "_TEMP")));
        }

        [Fact]
        public void MissingFileIsReportedAndTheLaterStepsStillRun()
        {
            Write(GruntfileJs, "['autoprefixer',]");
            var output = Run("12.3", "44300");
            // Only the Gruntfile exists, so the other steps report a missing file while the
            // Gruntfile is still rewritten.
            Assert.Contains("Error: File not found. please enter correct path.!!!", output);
            Assert.Equal(new[] { "[]" }, Read(GruntfileJs));
        }

        [Fact]
        public void IndexPathWithoutAutoSuggestIndexPutsWebConfigBack()
        {
            // This IndexPath contains no AutoSuggestIndex segment, so rebasing it fails.
            Write(WebConfig, "<appSettings>", "<add key=\"IndexPath\" value=\"D:\\x\" />", "</appSettings>");
            var before = File.ReadAllBytes(Path.Combine(basePath, WebConfig));
            var output = Run("12.3", "44300");
            Assert.Contains("Some Error Occurred", output);
            // After the failure the original bytes are restored and no _TEMP file is left behind.
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(basePath, WebConfig)));
            Assert.False(File.Exists(Path.Combine(basePath, WebConfig + "_TEMP")));
        }

        [Fact]
        public void EnvironmentIsT1WithoutAFourthArgument()
        {
            Write(WebConfig, "<client>", "https://t3-core.backend-host.example/", "</client>");
            // With no fourth argument, "t3" is replaced by T1.
            Run("12.3", "44300");
            Assert.Equal("https://T1-core.backend-host.example/", Read(WebConfig)[1]);
        }
    }
}
