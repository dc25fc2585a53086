/*
 * Stand-in for the ModularWorkshop mod library, which no registry serves: only the members src/
 * uses. The library sets IPartFireArmRequirement.FireArm on a part's components when the part is
 * attached to a firearm and sets it to null when the part is removed.
 */
using UnityEngine;

namespace ModularWorkshop
{
    public interface IPartFireArmRequirement
    {
        FistVR.FVRFireArm FireArm { get; set; }
    }

    public class ModularWeaponPart : MonoBehaviour { }

    public static class ModularWorkshopManager
    {
        public static void LogWarning(MonoBehaviour origin, string message)
        {
            Debug.LogWarning("[ModularWorkshop] " + origin.name + ": " + message);
        }
    }
}
