// Stand-in for the phone's vibration (MoreMountains.NiceVibrations): it prints each haptic
// instead of vibrating. HapticTypes is the project's own, in src/.
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager
    {
        /// <summary>Prints "haptic type".</summary>
        public static void Haptic(HapticTypes type) => Engine.Print("haptic " + type);
    }
}
