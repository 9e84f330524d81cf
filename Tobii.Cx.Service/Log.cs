namespace Tobii.Cx.Common
{
    /// <summary>The service's name for the one log.</summary>
    internal class Log : Tobii.Cx.HWConfigurationTool.Logging.Log { }
}
