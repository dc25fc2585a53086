/*
 * Lets a player holding a closed-bolt gun move their grip onto its bolt with a button, and hands
 * the grip back once the bolt has moved off and returned forward. Update runs two states. While
 * idle it watches input and makes the handoff, and while active it waits for the bolt to leave and
 * then reach the forward position again. The active flag and a cooldown timer are shared with
 * LateUpdate, which smooths the gun's rotation during the bolt work and for a short time after.
 * Releasing both gun and bolt resets all state.
 */
using UnityEngine;
using FistVR;

public class ClosedBoltQBFixed : MonoBehaviour
{
    public ClosedBoltWeapon ClosedBoltWeapon;

    [Header("Straight Pull Settings")]
    public bool QuickboltOnlyOnStraightPull = false;

    [Header("Stabilization Settings")]
    public bool StabilizeGunWhileQuickbolting = true;
    public float StabilizationSpeed = 5f;
    public float PostQuickboltStabilizeTime = 0.25f;
    private Quaternion _lastStableRotation;

    [Header("Quickbolt Hold Settings")]
    public float PullBackThreshold = -0.15f;

    private bool _isQuickboltingActive = false;
    private bool _hasBoltBeenOpened = false;
    private float _cooldownTimer = 0f;

    public void Update()
    {
        if (this.ClosedBoltWeapon == null || this.ClosedBoltWeapon.Bolt == null) return;

        FVRViveHand weaponHand = this.ClosedBoltWeapon.m_hand;
        // Neither gun nor bolt is held, so any pending quickbolt and stabilization is dropped and
        // the next grab starts clean.
        if (weaponHand == null && this.ClosedBoltWeapon.Bolt.m_hand == null)
        {
            _isQuickboltingActive = false;
            _hasBoltBeenOpened = false;
            _cooldownTimer = 0f;
            return;
        }

        // The timer counts down only on frames where a hand holds the gun or bolt, because the
        // reset above zeroes it otherwise.
        if (_cooldownTimer > 0f)
        {
            _cooldownTimer -= Time.deltaTime;
        }

        if (!_isQuickboltingActive)
        {
            if (weaponHand != null && GM.Options.QuickbeltOptions.BoltActionModeSetting == QuickbeltOptions.BoltActionMode.Quickbolting)
            {
                // A bolt with almost no rearward speed counts as straight pull.
                bool isStraightPull = Mathf.Abs(this.ClosedBoltWeapon.Bolt.Speed_Rearward) <= 0.01f;
                if (!QuickboltOnlyOnStraightPull || isStraightPull)
                {
                    bool triggerQuickbolt = false;
                    if (weaponHand.IsInStreamlinedMode)
                    {
                        if (weaponHand.OtherHand != null)
                        {
                            // In streamlined mode the off hand's BY button triggers. A button that
                            // is still held also counts if the gun hand is pulling back past the
                            // threshold.
                            if (weaponHand.OtherHand.Input.BYButtonDown ||
                                (weaponHand.OtherHand.Input.BYButtonPressed && weaponHand.Input.VelLinearLocal.z < this.PullBackThreshold))
                            {
                                triggerQuickbolt = true;
                            }
                        }
                    }
                    else
                    {
                        if (weaponHand.Input.TouchpadEastDown ||
                            (weaponHand.Input.TouchpadPressed && weaponHand.Input.VelLinearLocal.z < this.PullBackThreshold))
                        {
                            triggerQuickbolt = true;
                        }
                    }

                    if (triggerQuickbolt)
                    {
                        weaponHand.Buzz(weaponHand.Buzzer.Buzz_BeginInteraction);
                        weaponHand.HandMadeGrabReleaseSound();

                        // The gun is released before the bolt begins interaction, so the hand ends
                        // up holding only the bolt.
                        weaponHand.EndInteractionIfHeld(this.ClosedBoltWeapon);
                        this.ClosedBoltWeapon.EndInteraction(weaponHand);

                        this.ClosedBoltWeapon.Bolt.BeginInteraction(weaponHand);

                        weaponHand.ForceSetInteractable(this.ClosedBoltWeapon.Bolt);

                        _isQuickboltingActive = true;
                        _hasBoltBeenOpened = false;
                        _cooldownTimer = 0f;
                        // Snapshots the current rotation so LateUpdate's smoothing starts from
                        // where the gun is now.
                        _lastStableRotation = this.ClosedBoltWeapon.transform.rotation;
                    }
                }
            }
        }
        else
        {
            // The bolt starts forward, so this flag stops the grip from returning until the bolt
            // has moved away at least once.
            if (this.ClosedBoltWeapon.Bolt.CurPos != ClosedBolt.BoltPos.Forward)
            {
                _hasBoltBeenOpened = true;
            }

            if (_hasBoltBeenOpened && this.ClosedBoltWeapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                FVRViveHand boltHand = this.ClosedBoltWeapon.Bolt.m_hand;
                // If no hand holds the bolt any more, the state still resets and the cooldown
                // still starts.
                if (boltHand != null)
                {
                    boltHand.Buzz(boltHand.Buzzer.Buzz_BeginInteraction);

                    this.ClosedBoltWeapon.Bolt.EndInteraction(boltHand);

                    this.ClosedBoltWeapon.BeginInteraction(boltHand);

                    boltHand.ForceSetInteractable(this.ClosedBoltWeapon);
                }

                _isQuickboltingActive = false;
                _hasBoltBeenOpened = false;

                // Keeps stabilization running for PostQuickboltStabilizeTime seconds after the
                // grip returns.
                _cooldownTimer = PostQuickboltStabilizeTime;
            }
        }
    }

    public void LateUpdate()
    {
        bool isActiveOrStabilizing = (_isQuickboltingActive || _cooldownTimer > 0f);

        if (isActiveOrStabilizing && StabilizeGunWhileQuickbolting && this.ClosedBoltWeapon != null)
        {
            // Each frame moves the stored rotation a fraction deltaTime*StabilizationSpeed toward
            // the live one. At 90 fps with speed 5, that is about 0.056 of the remaining angle.
            _lastStableRotation = Quaternion.Slerp(_lastStableRotation, this.ClosedBoltWeapon.transform.rotation, Time.deltaTime * StabilizationSpeed);
            this.ClosedBoltWeapon.transform.rotation = _lastStableRotation;
        }
    }
}
