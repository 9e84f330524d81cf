// Stand-in for the eye-tracker client SDK version 1, which cannot be had here: interaction modes.
namespace Tobii.TecSDK.Core.Interaction
{
    public enum InteractionMode
    {
        None,
        Intelligent,
        Continuous
    }
}
