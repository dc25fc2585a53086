/*
 * Lets a hand grab a firearm's secondary magazine slot and pull out the magazine in it. The grab
 * is allowed only while that slot holds a magazine and its eject delay is not positive. On grab,
 * the magazine and the hand position are recorded. Each update then does one of two things: a
 * release input ejects the main magazine and the secondary one, or moving the hand YankDistance
 * away ejects only the secondary one. Either path ends this interaction, ejects the slot and
 * forces the hand onto the ejected magazine. The interaction also ends if the slot's magazine
 * changes.
 */
using UnityEngine;
using FistVR;

public class ForeMagRelease : FVRInteractiveObject
{
    public enum StreamlinedInputType
    {
        /// <summary>
        /// Any accepts the BY button, the AX button or a touchpad/thumbstick press.
        /// </summary>
        Any,
        BYButton,
        AXButton,
        ThumbstickClick
    }

    [Header("Firearm Configuration")]
    [Tooltip("The firearm possessing the secondary magazine slot. If unassigned, attempts to find FVRFireArm in parent transforms.")]
    public FVRFireArm FireArm;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// Index into FireArm.SecondaryMagazineSlots. IsInteractable refuses the grab when it is
    /// outside the array.
    /// </summary>
    [Tooltip("Index of the secondary magazine slot to grab from (typically 0 for front magwell).")]
    public int SecondaryGrabSlot = 0;

    [Header("Extraction Settings")]
    [Tooltip("Distance in meters the hand must travel from the initial grab point to yank out the front magazine without dropping the main magazine.")]
    public float YankDistance = 0.05f;

    [Tooltip("Input button required in Streamlined mode to trigger the dual-release (drops main mag and extracts front mag).")]
    public StreamlinedInputType StreamlinedInput = StreamlinedInputType.Any;

    /// <summary>
    /// Set when the grab begins and cleared in EndInteraction. Each update compares it with the
    /// slot's current magazine.
    /// </summary>
    private FVRFireArmMagazine m_grabbedMag;
    private Vector3 m_initialHandPos;

    public override void Start()
    {
        base.Start();
        if (FireArm == null)
        {
            // Searches this GameObject first, then its parents.
            FireArm = GetComponentInParent<FVRFireArm>();
        }

        if (FireArm == null)
        {
            Debug.LogError("[ForeMagRelease] FireArm reference could not be found on " + gameObject.name);
        }
        else if (FireArm.SecondaryMagazineSlots == null || SecondaryGrabSlot >= FireArm.SecondaryMagazineSlots.Length)
        {
            // Start only logs the problem. IsInteractable repeats the checks, so a bad setup just
            // makes the handle ungrabbable.
            Debug.LogError("[ForeMagRelease] Invalid SecondaryGrabSlot index " + SecondaryGrabSlot + " for FireArm on " + gameObject.name);
        }
    }

    public override bool IsInteractable()
    {
        if (FireArm == null || FireArm.SecondaryMagazineSlots == null)
        {
            return false;
        }

        if (SecondaryGrabSlot < 0 || SecondaryGrabSlot >= FireArm.SecondaryMagazineSlots.Length)
        {
            return false;
        }

        FVRFireArm.SecondaryMagazineSlot slot = FireArm.SecondaryMagazineSlots[SecondaryGrabSlot];
        // A positive eject delay on the slot blocks the grab, as does an empty slot.
        return slot.Magazine != null && slot.m_ejectDelay <= 0f && base.IsInteractable();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        // Guards the slot lookup below. When it returns early, m_grabbedMag stays null and the
        // first update ends the interaction.
        if (FireArm == null || SecondaryGrabSlot >= FireArm.SecondaryMagazineSlots.Length)
        {
            return;
        }

        m_grabbedMag = FireArm.SecondaryMagazineSlots[SecondaryGrabSlot].Magazine;
        // Hand position at grab time, used as the origin for the yank distance.
        m_initialHandPos = hand.Input.Pos;

        hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);

        if (EnableDebugLogging)
        {
            Debug.Log("[ForeMagRelease] Grabbed secondary magazine trigger for slot " + SecondaryGrabSlot);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (m_grabbedMag == null || FireArm == null)
        {
            // A missing magazine or firearm ends the grab right away instead of leaving the hand
            // holding an empty handle.
            EndInteraction(hand);
            return;
        }

        // Check if magazine has already left the slot
        if (FireArm.SecondaryMagazineSlots[SecondaryGrabSlot].Magazine != m_grabbedMag)
        {
            // The magazine left the slot some other way, so the grab is ended without ejecting
            // anything.
            EndInteraction(hand);
            return;
        }

        // Live polling for dual-release input (downward touchpad press or assigned button)
        if (IsDualReleaseButtonPressed(hand))
        {
            // The release input is checked before distance, so a press in the same frame the hand
            // crosses YankDistance takes the dual path.
            ExecuteDualRelease(hand);
            return;
        }

        // Check for solo yank distance
        float distance = Vector3.Distance(hand.Input.Pos, m_initialHandPos);
        // Example: a grab at (0, 0, 0) with the hand now at (0, 0.03, 0.04) gives a distance of
        // 0.05, which meets the default and yanks.
        if (distance >= YankDistance)
        {
            ExecuteSoloYank(hand);
        }
    }

    private bool IsDualReleaseButtonPressed(FVRViveHand hand)
    {
        if (!hand.IsInStreamlinedMode)
        {
            // Standard VR: Touchpad Down press
            Vector2 touchpadAxes = hand.Input.TouchpadAxes;
            // The press must point within 45° of straight down and lie more than 0.2 from the
            // centre. Axes (0.1, -0.5) give about 11° and 0.51, so they pass. Axes (0, -0.1) fail
            // on magnitude.
            return hand.Input.TouchpadDown && Vector2.Angle(touchpadAxes, Vector2.down) < 45f && touchpadAxes.magnitude > 0.2f;
        }
        else
        {
            // Streamlined Mode: Check user-assigned preference
            switch (StreamlinedInput)
            {
                case StreamlinedInputType.BYButton:
                    return hand.Input.BYButtonDown;
                case StreamlinedInputType.AXButton:
                    return hand.Input.AXButtonDown;
                case StreamlinedInputType.ThumbstickClick:
                    // The thumbstick click is read through TouchpadDown.
                    return hand.Input.TouchpadDown;
                default:
                    return hand.Input.BYButtonDown || hand.Input.AXButtonDown || hand.Input.TouchpadDown;
            }
        }
    }

    private void ExecuteDualRelease(FVRViveHand hand)
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[ForeMagRelease] Dual release triggered. Dropping main magazine and extracting secondary magazine.");
        }

        // Release main magazine (as loose physical magazine)
        if (FireArm.Magazine != null)
        {
            // Runs only when a main magazine is seated.
            FireArm.EjectMag(false);
        }

        // Extract secondary magazine from slot
        FVRFireArmMagazine mag = m_grabbedMag;
        // The magazine is held in a local first because EndInteraction clears m_grabbedMag. The
        // handle also lets go of the hand before the hand is moved to the magazine.
        EndInteraction(hand);

        FireArm.EjectSecondaryMagFromSlot(SecondaryGrabSlot, false);

        // Seamless hand transfer to the extracted magazine
        hand.ForceSetInteractable(mag);
        // ForceSetInteractable followed by BeginInteraction leaves the hand holding the ejected
        // magazine, with no release and re-grab in between.
        mag.BeginInteraction(hand);

        hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
    }

    private void ExecuteSoloYank(FVRViveHand hand)
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[ForeMagRelease] Solo retention yank triggered. Extracting secondary magazine only.");
        }

        FVRFireArmMagazine mag = m_grabbedMag;
        // Same order as the dual release, but the main magazine stays in place.
        EndInteraction(hand);

        FireArm.EjectSecondaryMagFromSlot(SecondaryGrabSlot, false);

        // Seamless hand transfer to the extracted magazine
        hand.ForceSetInteractable(mag);
        mag.BeginInteraction(hand);

        hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        // Clearing the magazine means any later update ends the interaction at once unless a new
        // grab sets it again.
        m_grabbedMag = null;
    }
}
