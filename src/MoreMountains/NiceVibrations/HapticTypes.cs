/*
 * Seven named kinds of haptic feedback: selection, three outcomes and three impact strengths.
 */
namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact
    }
}
