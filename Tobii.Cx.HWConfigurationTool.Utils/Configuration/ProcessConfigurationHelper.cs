using System.Configuration;

namespace Tobii.Cx.HWConfigurationTool.Utils.Configuration
{
    /// <summary>
    /// A configuration section listing process names, for example:
    /// <code>
    /// &lt;configSections&gt;
    ///   &lt;section name="CEyeRestartOverrideProcesses" type="Tobii.Cx.HWConfigurationTool.Utils.Configuration.ProcessSection, Tobii.Cx.HWConfigurationTool.Utils" /&gt;
    /// &lt;/configSections&gt;
    /// &lt;CEyeRestartOverrideProcesses&gt;
    ///   &lt;add processName="SomeProgram" /&gt;
    /// &lt;/CEyeRestartOverrideProcesses&gt;
    /// </code>
    /// </summary>
    public class ProcessSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ProcessCollection Processes
        {
            get { return (ProcessCollection)base[""]; }
        }
    }

    public class ProcessCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ProcessElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ProcessElement)element).ProcessName;
        }
    }

    public class ProcessElement : ConfigurationElement
    {
        /// <summary>
        /// As Process.GetProcessesByName takes it: without path or ".exe".
        /// </summary>
        [ConfigurationProperty("processName", IsKey = true, IsRequired = true)]
        public string ProcessName
        {
            get { return (string)base["processName"]; }
        }
    }

    public static class ProcessConfigurationHelper
    {
        /// <summary>
        /// The processes of the named section of the application's configuration file; an empty
        /// collection when the file has no such section.
        /// </summary>
        public static ProcessCollection GetCollectionInProcessSection(string sectionName)
        {
            var section = ConfigurationManager.GetSection(sectionName) as ProcessSection;
            return section != null ? section.Processes : new ProcessCollection();
        }
    }
}
