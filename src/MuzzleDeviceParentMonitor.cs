/*
 * Stops the attachment mount this muzzle device sits under from parenting to it. Each frame, while
 * DisableParentBehavior is set, it finds the nearest FVRFireArmAttachmentMount among its parents
 * if none is cached or the device has left the cached one, and when that mount's ParentToThis
 * flag is on, it clears the flag while holding the device's world position and rotation fixed.
 */
using FistVR;
using UnityEngine;

public class MuzzleDeviceParentMonitor : MuzzleDevice
{
    private FVRFireArmAttachmentMount monitoredAttachmentMount; // The FVRFireArmAttachmentMount we're monitoring

    public bool DisableParentBehavior = true;

    public override void Start()
    {
        base.Start();
        FindAttachmentMount();
    }


    private void Update()
    {
        // Check if parenting behavior is disabled
        if (!DisableParentBehavior) return;

        // If we don't have a monitored mount, or the device has left it, try to find one
        if (monitoredAttachmentMount == null || !transform.IsChildOf(monitoredAttachmentMount.transform))
        {
            // The lookup repeats every frame until a mount turns up in the parent chain.
            FindAttachmentMount();
        }

        // If we have a monitored mount, check if it is parented to the weapon
        if (monitoredAttachmentMount != null && monitoredAttachmentMount.ParentToThis)
        {
            KeepObjectInPlaceWhileParented();
        }
    }

    private void FindAttachmentMount()
    {
        // Checks for any FVRFireArmAttachmentMount in the parent hierarchy
        monitoredAttachmentMount = GetComponentInParent<FVRFireArmAttachmentMount>();
    }

    private void KeepObjectInPlaceWhileParented()
    {
        if (monitoredAttachmentMount != null)
        {
            Vector3 desiredPosition = transform.position;
            Quaternion desiredRotation = transform.rotation;
            // The pose is read before the flag is cleared and written back after, so the device
            // stays exactly where it was.
            monitoredAttachmentMount.ParentToThis = false;
            transform.position = desiredPosition;
            transform.rotation = desiredRotation;
        }
    }
}
