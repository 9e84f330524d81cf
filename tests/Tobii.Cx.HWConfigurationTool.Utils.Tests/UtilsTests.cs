using System;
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

            var copy = (TestCommand)MiscUtils.Clone(command);

            var keystrokeCopy = Assert.IsType<TestKeystrokeCommand>(copy);
            Assert.NotSame(command, keystrokeCopy);
            Assert.NotSame(command.Keystroke, keystrokeCopy.Keystroke);
            Assert.True(keystrokeCopy.PlaySound);
            Assert.Equal(116, keystrokeCopy.Keystroke.Key);
            Assert.Null(MiscUtils.Clone(null));
        }
    }

    public class ConfigurationAndCacheTests
    {
        [Fact]
        public void TheProcessSectionIsReadFromTheConfigurationFile()
        {
            var names = ProcessConfigurationHelper.GetCollectionInProcessSection("CEyeRestartOverrideProcesses")
                .Cast<ProcessElement>().Select(p => p.ProcessName);

            Assert.Equal(new[] { "FirstProgram", "SecondProgram" }, names);
            Assert.Empty(ProcessConfigurationHelper.GetCollectionInProcessSection("NoSuchSection"));
        }

        [Fact]
        public void AnAssemblyOutsideTheCacheIsNotFound()
        {
            // Loadable from the program's folder, but not installed in the cache.
            Assert.Throws<FileNotFoundException>(() => AssemblyCache.QueryAssemblyInfo("Tobii.Cx.Common"));
        }
    }
}
