/*
 * Tests three groups of the configuration tool's utilities: translation lookup, deep cloning of
 * serializable command objects, and reading the process configuration section and the assembly
 * cache. The last test starts Mono tools in child processes. Environment variables point each
 * child at a temporary assembly cache, so the library is loaded where only part of the SDK is
 * installed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.HWConfigurationTool.Utils.Configuration;
using Tobii.Cx.HWConfigurationTool.Utils.LocalizedResources;
using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;
using Xunit;

namespace Tobii.Cx.HWConfigurationTool.Utils.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void KeysGiveTheirEnglishText()
        {
            Assert.Equal("Audio", LocalizedResourceManager.GetTranslation("Audio_Title"));
            Assert.Equal("Keystroke:", LocalizedResourceManager.GetTranslation("CommandDescription_InputKeystroke"));
            Assert.Equal("Left button", LocalizedResourceManager.GetTranslation("MouseButton_Left"));
        }

        [Fact]
        public void ACultureWithoutATableGivesEnglish()
        {
            // The UI culture belongs to the thread, so it is restored in finally even when the
            // assertion fails, and later tests on this thread keep their culture.
            var before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
                Assert.Equal("Audio", LocalizedResourceManager.GetTranslation("Audio_Title"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void AnUnknownKeyGivesTheKey()
        {
            // A missing key falls back to the key itself rather than to null or an empty string.
            Assert.Equal("No_Such_Key", LocalizedResourceManager.GetTranslation("No_Such_Key"));
        }
    }

    public class CloneTests
    {
        /// <summary>Shaped like the button commands: [Serializable], abstract base, a nested value.</summary>
        [Serializable]
        public abstract class TestCommand
        {
            public bool PlaySound { get; set; }
        }

        [Serializable]
        public class TestKey
        {
            public int Key { get; set; }
        }

        [Serializable]
        public class TestKeystrokeCommand : TestCommand
        {
            public TestKey Keystroke { get; set; }
        }

        [Fact]
        public void CloneGivesAnEqualButSeparateCommand()
        {
            var command = new TestKeystrokeCommand { PlaySound = true, Keystroke = new TestKey { Key = 116 } };

            // The clone is cast to the abstract base, but it must still come back as the derived
            // type, with its own copy of the nested TestKey rather than a shared reference.
            var copy = (TestCommand)MiscUtils.Clone(command);

            var keystrokeCopy = Assert.IsType<TestKeystrokeCommand>(copy);
            Assert.NotSame(command, keystrokeCopy);
            Assert.NotSame(command.Keystroke, keystrokeCopy.Keystroke);
            Assert.True(keystrokeCopy.PlaySound);
            Assert.Equal(116, keystrokeCopy.Keystroke.Key);
            // A null source gives null rather than throwing.
            Assert.Null(MiscUtils.Clone(null));
        }
    }

    public class ConfigurationAndCacheTests
    {
        [Fact]
        public void TheProcessSectionIsReadFromTheConfigurationFile()
        {
            // The names come back in the order the configured section lists them.
            var names = ProcessConfigurationHelper.GetCollectionInProcessSection("CEyeRestartOverrideProcesses")
                .Cast<ProcessElement>().Select(p => p.ProcessName);

            Assert.Equal(new[] { "FirstProgram", "SecondProgram" }, names);
            // An unknown section gives an empty collection, not null or an exception.
            Assert.Empty(ProcessConfigurationHelper.GetCollectionInProcessSection("NoSuchSection"));
        }

        [Fact]
        public void AnAssemblyOutsideTheCacheIsNotFound()
        {
            // Loadable from the program's folder, but not installed in the cache.
            Assert.Throws<FileNotFoundException>(() => AssemblyCache.QueryAssemblyInfo("Tobii.Cx.Common"));
        }

        /// <summary>
        /// With the SDK's core in the cache but not its client, the loader gives the dummy: both
        /// proxies need the client. Run in a process of its own, whose cache holds the core alone.
        /// </summary>
        [Fact]
        public void WithoutTheSdkClientTheLoaderGivesTheDummy()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string core = Path.GetFullPath(Path.Combine(folder, "../../../../stubs/TecSdk1/Tobii.TecSDK.Core/bin/Debug/Tobii.TecSDK.Core.dll"));
            // The folder name holds a new GUID on every run, so the cache never holds anything
            // from an earlier run; finally deletes it.
            string cache = Path.Combine(Path.GetTempPath(), "TecSdkCoreOnly" + Guid.NewGuid().ToString("N"));
            try
            {
                // gacutil installs only the core assembly, into the lib folder under the temporary
                // cache root.
                Run("gacutil", "-i \"" + core + "\" -root \"" + Path.Combine(cache, "lib") + "\"", cache, folder);
                // The csharp shell loads the utilities in a child process whose cache holds the
                // core alone, and prints the object that TecSdkHelper.TecSdk returns.
                string printed = Run("csharp", "-r:Tobii.Cx.HWConfigurationTool.Utils.dll -r:Tobii.Cx.TecSDK.Common.dll -e \"print(Tobii.Cx.HWConfigurationTool.Utils.TecSDK.TecSdkHelper.TecSdk)\"", cache, folder);

                Assert.Equal("Tobii.Cx.TecSDK.Common.TecSdkDummy", printed.Trim());
            }
            finally
            {
                Directory.Delete(cache, true);
            }
        }

        private static string Run(string program, string arguments, string cache, string folder)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder };
            // MONO_GAC_PREFIX makes the child search the temporary cache, and MONO_PATH lets it
            // find the program's assemblies in the test folder.
            start.EnvironmentVariables["MONO_GAC_PREFIX"] = cache;
            start.EnvironmentVariables["MONO_PATH"] = folder;
            using (var process = Process.Start(start))
            {
                // The output is read to the end before WaitForExit, because a child that fills the
                // redirected pipe would block while the parent waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
