/*
 * Empties a bolt-action rifle's internal magazine one cartridge at a time, spawning each removed
 * round at a dump point with inherited and random velocity. A tap on the interactable button or a
 * controller shortcut on the rifle's grip hand passes the same gates: bolt at Rear, chamber empty
 * when blocking is on, and at least one round left. In burst mode one accepted press starts a
 * coroutine that keeps ejecting on a timer until the magazine empties or a gate fails. In hold
 * mode a button tap ejects one round, and a held controller input ejects another every
 * HoldInterval. Each frame also eases the button mesh back from its pressed offset.
 */
using System.Collections;
using UnityEngine;
using FistVR;

/// <summary>
/// Allows for the magazine to dump cartridges out of the feedport.
/// </summary>
public class BoltActionInternalMagDump : FVRInteractiveObject
{
    public enum DumpStyle
    {
        BurstFountain,
        HoldToDump
    }

    /// <summary>
    /// Each option names two bindings: the touchpad direction is used on touchpad controllers, the
    /// face button in streamlined mode, as chosen in UpdateControllerInput.
    /// </summary>
    public enum ControllerInputOption
    {
        None,
        TouchpadUpOrAX,
        TouchpadDownOrBY
    }

    [Header("Rifle & Interaction References")]
    [Tooltip("Reference to the BoltActionRifle this dumper is attached to. Auto-populated from parent if left empty.")]
    public BoltActionRifle Rifle;

    [Tooltip("Ejection point and upward direction where dumped cartridges emerge. Defaults to Rifle.EjectionPos if left empty.")]
    public Transform DumpPoint;

    [Tooltip("Optional 3D visual mesh for the push button that visibly moves when clicked.")]
    public Transform ButtonVisual;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Local movement vector applied to ButtonVisual when pressed in.")]
    public Vector3 ButtonPressedLocalOffset = new Vector3(0f, 0f, -0.002f);

    [Tooltip("Speed at which ButtonVisual returns to its resting position after being pressed.")]
    public float ButtonReturnSpeed = 12f;

    [Header("Audio")]
    [Tooltip("Optional handling AudioEvent played once when the spool latch is first tripped.")]
    public AudioEvent SpoolReleaseSound;

    [Tooltip("Optional handling AudioEvent played as each individual cartridge is popped free.")]
    public AudioEvent RoundPopSound;

    [Header("Chamber Safety Rule")]
    [Tooltip("If true, dumps are completely impossible while a round is seated in the chamber.")]
    public bool BlockDumpIfChamberFull = true;

    [Header("Dump Behavior")]
    [Tooltip("BurstFountain dumps all remaining rounds in a rapid sequence upon tapping the button. HoldToDump continuously spits rounds while the button or input is held.")]
    public DumpStyle Mode = DumpStyle.BurstFountain;

    [Tooltip("Delay in seconds between successive rounds popping out during BurstFountain mode.")]
    public float BurstInterval = 0.06f;

    [Tooltip("Delay in seconds between successive rounds popping out during HoldToDump mode.")]
    public float HoldInterval = 0.08f;

    [Header("Ejection Physics")]
    [Tooltip("Upward ejection velocity in meters per second applied along DumpPoint's +Y axis.")]
    public float EjectionSpeed = 2.4f;

    [Tooltip("Maximum random directional cone spread in degrees applied to each dumped cartridge.")]
    public float EjectionSpreadDegrees = 7f;

    [Tooltip("Random angular velocity magnitude applied to dumped cartridges for realistic mid-air tumble.")]
    public float TumbleMagnitude = 18f;

    [Header("Controller Shortcut")]
    [Tooltip("Optional controller input binding allowing the firing hand to trigger the dump while gripping the rifle with the bolt at Rear.")]
    public ControllerInputOption ControllerInput = ControllerInputOption.TouchpadUpOrAX;

    /// <summary>
    /// True while BurstDumpRoutine runs; stops a second press from starting a parallel burst.
    /// </summary>
    private bool m_isDumpingBurst = false;
    private bool m_isPhysicalButtonDepressed = false;
    /// <summary>
    /// Set to 1 on an accepted press and counted down to 0 as the visual returns; used directly as
    /// the lerp factor.
    /// </summary>
    private float m_buttonDepressProgress = 0f;
    /// <summary>
    /// Seconds until the next hold-mode round; only decremented while the controller shortcut is
    /// held.
    /// </summary>
    private float m_holdTimer = 0f;
    private bool m_isControllerHeld = false;

    public override void Awake()
    {
        base.Awake();
        IsSimpleInteract = true;

        // If the rifle is still missing after the parent lookup, the error is logged and every
        // dump path returns early on its null check.
        if (Rifle == null)
        {
            Rifle = GetComponentInParent<BoltActionRifle>();
        }

        if (Rifle == null)
        {
            Debug.LogError("[BoltActionInternalMagDump] Missing BoltActionRifle reference on " + gameObject.name + ".");
        }
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        if (hand != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }
        TriggerDumpFromButton();
    }

    /// <summary>
    /// A grab is turned into a tap: the dump is triggered and the hand is released at once, so the
    /// button is never held.
    /// </summary>
    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        SimpleInteraction(hand);
        ForceBreakInteraction();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        UpdateButtonVisualAnimation();
        UpdateControllerInput();
    }

    private void TriggerDumpFromButton()
    {
        if (Rifle == null || Rifle.Magazine == null)
        {
            return;
        }

        if (Rifle.CurBoltHandleState != BoltActionRifle_Handle.BoltActionHandleState.Rear)
        {
            if (EnableDebugLogging) Debug.Log("[BoltActionInternalMagDump] Dump rejected: bolt is not at Rear.");
            return;
        }

        if (BlockDumpIfChamberFull && Rifle.Chamber != null && Rifle.Chamber.IsFull)
        {
            if (EnableDebugLogging) Debug.Log("[BoltActionInternalMagDump] Dump rejected: a round is in the chamber.");
            return;
        }

        if (!Rifle.Magazine.HasARound())
        {
            if (EnableDebugLogging) Debug.Log("[BoltActionInternalMagDump] Dump rejected: internal magazine is empty.");
            return;
        }

        // The button jumps fully in only after all gates pass, so rejected presses give no
        // animation or sound.
        m_isPhysicalButtonDepressed = true;
        m_buttonDepressProgress = 1f;

        if (SpoolReleaseSound != null)
        {
            Vector3 pos = DumpPoint != null ? DumpPoint.position : transform.position;
            Rifle.PlayAudioAsHandling(SpoolReleaseSound, pos);
        }

        // Burst mode ignores presses while a burst is running; hold mode ejects one round per
        // press and primes the timer, so a still-held shortcut waits a full HoldInterval before
        // the next round.
        if (Mode == DumpStyle.BurstFountain)
        {
            if (!m_isDumpingBurst)
            {
                StartCoroutine(BurstDumpRoutine());
            }
        }
        else
        {
            EjectSingleRound();
            m_holdTimer = HoldInterval;
        }
    }

    private void UpdateControllerInput()
    {
        // Only the hand holding the rifle by its main grip drives the shortcut; when the rifle is
        // unheld, alt-held or gated, the held flag is cleared so hold mode stops.
        if (ControllerInput == ControllerInputOption.None || Rifle == null || !Rifle.IsHeld || Rifle.IsAltHeld || Rifle.m_hand == null)
        {
            m_isControllerHeld = false;
            return;
        }

        if (Rifle.CurBoltHandleState != BoltActionRifle_Handle.BoltActionHandleState.Rear)
        {
            m_isControllerHeld = false;
            return;
        }

        if (BlockDumpIfChamberFull && Rifle.Chamber != null && Rifle.Chamber.IsFull)
        {
            m_isControllerHeld = false;
            return;
        }

        FVRViveHand hand = Rifle.m_hand;
        bool isInputPressed = false;
        bool isInputDown = false;

        // Streamlined controllers read the A/X or B/Y face button directly; others need the
        // touchpad pressed toward the matching direction.
        if (hand.IsInStreamlinedMode)
        {
            if (ControllerInput == ControllerInputOption.TouchpadUpOrAX)
            {
                isInputPressed = hand.Input.AXButtonPressed;
                isInputDown = hand.Input.AXButtonDown;
            }
            else if (ControllerInput == ControllerInputOption.TouchpadDownOrBY)
            {
                isInputPressed = hand.Input.BYButtonPressed;
                isInputDown = hand.Input.BYButtonDown;
            }
        }
        else
        {
            Vector2 axes = hand.Input.TouchpadAxes;
            // Thumb must be more than 0.3 from centre and within 45 degrees of straight up or
            // down; e.g. axes (0.2, 0.5) is 21.8 degrees off up and qualifies, while (0.5, 0.2) is
            // 68.2 degrees off and does not.
            if (axes.magnitude > 0.3f)
            {
                if (ControllerInput == ControllerInputOption.TouchpadUpOrAX && Vector2.Angle(axes, Vector2.up) <= 45f)
                {
                    isInputPressed = hand.Input.TouchpadPressed;
                    isInputDown = hand.Input.TouchpadDown;
                }
                else if (ControllerInput == ControllerInputOption.TouchpadDownOrBY && Vector2.Angle(axes, Vector2.down) <= 45f)
                {
                    isInputPressed = hand.Input.TouchpadPressed;
                    isInputDown = hand.Input.TouchpadDown;
                }
            }
        }

        // Burst mode reacts only on the down edge and sends the shortcut through the same gates as
        // the button.
        if (Mode == DumpStyle.BurstFountain)
        {
            if (isInputDown)
            {
                TriggerDumpFromButton();
            }
        }
        else
        {
            // This path never calls TriggerDumpFromButton, so no release sound or button animation
            // plays; the timer carries over between presses, so the first round comes after
            // whatever time remained, immediately on the very first press since the timer starts
            // at 0.
            m_isControllerHeld = isInputPressed;
            if (m_isControllerHeld && Rifle.Magazine != null && Rifle.Magazine.HasARound())
            {
                m_holdTimer -= Time.deltaTime;
                if (m_holdTimer <= 0f)
                {
                    m_holdTimer = HoldInterval;
                    EjectSingleRound();
                }
            }
        }
    }

    private void EjectSingleRound()
    {
        if (Rifle == null || Rifle.Magazine == null || !Rifle.Magazine.HasARound())
        {
            return;
        }

        // Spawn point falls back from DumpPoint to the rifle's ejection position, then to the
        // rifle's own transform.
        Transform ejPoint = DumpPoint != null ? DumpPoint : (Rifle.EjectionPos != null ? Rifle.EjectionPos : Rifle.transform);
        Vector3 spawnPos = ejPoint.position;
        Quaternion spawnRot = ejPoint.rotation;

        // The returned prefab is what gets instantiated; a null result leaves nothing spawned.
        GameObject prefab = Rifle.Magazine.RemoveRound(false);
        if (prefab == null)
        {
            return;
        }

        GameObject roundGO = UnityEngine.Object.Instantiate(prefab, spawnPos, spawnRot);
        FVRFireArmRound roundComp = roundGO.GetComponent<FVRFireArmRound>();
        if (roundComp != null)
        {
            roundComp.SetIFF(GM.CurrentPlayerBody.GetPlayerIFF());
        }

        Rigidbody rb = roundGO.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Adds the rifle body's velocity and the player's filtered movement so rounds leave
            // relative to a moving gun rather than the world.
            Vector3 parentVel = Vector3.zero;
            if (Rifle.RootRigidbody != null)
            {
                parentVel += Rifle.RootRigidbody.velocity;
            }
            if (GM.CurrentMovementManager != null)
            {
                parentVel += GM.CurrentMovementManager.GetFilteredVel();
            }

            Vector3 spreadDir = ejPoint.up;
            if (EjectionSpreadDegrees > 0f)
            {
                // Tilts +Y by two random angles, each within plus or minus the spread; at 7
                // degrees the direction can lean up to 7 degrees about right and 7 about forward.
                Quaternion rand = Quaternion.AngleAxis(UnityEngine.Random.Range(-EjectionSpreadDegrees, EjectionSpreadDegrees), ejPoint.right) *
                                  Quaternion.AngleAxis(UnityEngine.Random.Range(-EjectionSpreadDegrees, EjectionSpreadDegrees), ejPoint.forward);
                spreadDir = rand * spreadDir;
            }

            // Direction is normalized before scaling, so 2.4 adds exactly 2.4 m/s relative to the
            // rifle whatever the tilt.
            rb.velocity = parentVel + (spreadDir.normalized * EjectionSpeed);
            rb.angularVelocity = UnityEngine.Random.onUnitSphere * TumbleMagnitude;
        }

        if (RoundPopSound != null)
        {
            Rifle.PlayAudioAsHandling(RoundPopSound, spawnPos);
        }
        else
        {
            // Without a custom pop sound, the rifle's own magazine-eject-round event plays
            // instead.
            Rifle.PlayAudioEvent(FirearmAudioEventType.MagazineEjectRound, 1f);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[BoltActionInternalMagDump] Dumped cartridge. Remaining in magazine: " + Rifle.Magazine.m_numRounds);
        }
    }

    private void UpdateButtonVisualAnimation()
    {
        if (ButtonVisual == null)
        {
            return;
        }

        if (m_isPhysicalButtonDepressed)
        {
            m_buttonDepressProgress -= Time.deltaTime * ButtonReturnSpeed;
            if (m_buttonDepressProgress <= 0f)
            {
                m_buttonDepressProgress = 0f;
                m_isPhysicalButtonDepressed = false;
            }
        }

        // Progress 1 gives the full offset, 0.5 half of it, 0 the local origin.
        ButtonVisual.localPosition = Vector3.Lerp(Vector3.zero, ButtonPressedLocalOffset, m_buttonDepressProgress);
    }

    private IEnumerator BurstDumpRoutine()
    {
        m_isDumpingBurst = true;
        // Gates are re-checked before every round, so moving the bolt out of Rear or chambering a
        // round mid-burst stops it.
        while (Rifle != null && Rifle.Magazine != null && Rifle.Magazine.HasARound())
        {
            if (Rifle.CurBoltHandleState != BoltActionRifle_Handle.BoltActionHandleState.Rear)
            {
                if (EnableDebugLogging) Debug.Log("[BoltActionInternalMagDump] Burst halted: bolt moved out of Rear.");
                break;
            }

            if (BlockDumpIfChamberFull && Rifle.Chamber != null && Rifle.Chamber.IsFull)
            {
                if (EnableDebugLogging) Debug.Log("[BoltActionInternalMagDump] Burst halted: round detected in chamber.");
                break;
            }

            EjectSingleRound();
            if (BurstInterval > 0f)
            {
                yield return new WaitForSeconds(BurstInterval);
            }
            else
            {
                yield return null;
            }
        }
        // Cleared after both a normal end and a break, so the next press can start a new burst.
        m_isDumpingBurst = false;
    }
}
