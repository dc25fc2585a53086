/*
 * Makes a button on a lever-action firearm work as a magazine release. A simple interaction, or a
 * trigger, touchpad or A/X press while a hand interacts with it, ejects the loaded magazine and
 * puts it straight into that hand. While any of those inputs is held and the hand still interacts
 * with it, the button geometry sits in its pressed pose, and it returns to the unpressed pose on
 * release.
 */
using FistVR;
using UnityEngine;

public class LeverActionMagRelease : FVRInteractiveObject
{
    public LeverActionFirearm LeverActionWeapon;
    public Transform MagazineReleaseButton;
    public Vector3 MagReleaseUnpressed = Vector3.zero;
    public Vector3 MagReleasePressed = new Vector3(0, -5, 0);
    public FVRPhysicalObject.InterpStyle MagReleaseInterp = FVRPhysicalObject.InterpStyle.Translate;
    private bool isHeldDown = false;

    // Called when the object is hand-interacted with
    
    public override void SimpleInteraction(FVRViveHand hand)
    {
        TryReleaseMag(hand);
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        // trigger is true only on the frame an input goes down, so one press ejects once, while
        // held stays true for as long as an input is held and the hand still interacts with this,
        // which it no longer does once a release has put the magazine in it.
        bool trigger = hand.Input.TriggerDown || hand.Input.TouchpadDown || hand.Input.AXButtonDown;

        if (trigger)
        {
            TryReleaseMag(hand);
        }

        bool held = hand.CurrentInteractable == this && (hand.Input.TriggerPressed || hand.Input.TouchpadPressed || hand.Input.AXButtonPressed);

        if (MagazineReleaseButton != null)
        {
            // isHeldDown limits the pose writes to one when the button is pressed and one when it
            // is released.
            if (held && !isHeldDown)
            {
                SetAnimatedComponent(MagazineReleaseButton, MagReleasePressed, MagReleaseInterp);
                isHeldDown = true;
            }
            else if (!held && isHeldDown)
            {
                SetAnimatedComponent(MagazineReleaseButton, MagReleaseUnpressed, MagReleaseInterp);
                isHeldDown = false;
            }
        }
    }
    private void TryReleaseMag(FVRViveHand hand)
    {
        if (LeverActionWeapon != null && LeverActionWeapon.Magazine != null)
        {
            // The magazine is kept in a local so it can be handed to the hand after EjectMag runs.
            FVRFireArmMagazine mag = LeverActionWeapon.Magazine;
            LeverActionWeapon.EjectMag(false);

            if (hand != null)
            {
                hand.ForceSetInteractable(mag);
                mag.BeginInteraction(hand);
            }
        }
     
    }

    private void SetAnimatedComponent(Transform t, Vector3 value, FVRPhysicalObject.InterpStyle interp)
    {
        // Any other InterpStyle leaves the transform unchanged.
        if (interp == FVRPhysicalObject.InterpStyle.Translate) t.localPosition = value;
        else if (interp == FVRPhysicalObject.InterpStyle.Rotation) t.localEulerAngles = value;
    }
}
