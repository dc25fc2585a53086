/*
 * Keeps a copy of a firearm receiver's magazine, clip, top cover, round type, belt, bolt and
 * magazine audio settings, plus the magazine seated in it, in public fields so they can be read
 * back later. CacheReceiverOriginalStates fills these in one call from the FVRFireArm passed in.
 * It does not set the addon count, the grab trigger list, the two fallback positions, the delinker
 * fields or the release state.
 */
using FistVR;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Caches original mounting properties and grab triggers on a firearm receiver.
/// </summary>
public class FirearmMagazineAddonStateTracker : MonoBehaviour
{
    public int ActiveAddonCount = 0;
    public List<GameObject> DisabledReceiverGrabTriggers = new List<GameObject>();

    public bool OriginalUsesMagazines;
    public FireArmMagazineType OriginalMagazineType;
    public Transform OriginalMagazineMountPos;
    public Transform OriginalMagazineEjectPos;

    public bool OriginalUsesClips;
    public FireArmClipType OriginalClipType;
    public Transform OriginalClipMountPos;
    public Transform OriginalClipEjectPos;
    public GameObject OriginalClipTrigger;

    public bool OriginalUsesTopCover;
    public bool OriginalIsTopCoverUp;

    public FireArmRoundType OriginalRoundType;

    public bool OriginalUsesBelts;
    public FVRFirearmBeltDisplayData OriginalBeltDD;
    public Transform OriginalMagazineMountPosFallback;
    public Transform OriginalMagazineEjectPosFallback;
    public Transform OriginalBeltBoxMountPos;
    public Transform OriginalBeltBoxEjectPos;

    public bool OriginalRequiresBoltBack;

    public bool OrigUsesDelinker;
    public ParticleSystem OrigDelinkerSystem;

    public bool OrigMagReleaseState;

    public AudioEvent OriginalMagazineInAudio;
    public AudioEvent OriginalMagazineOutAudio;

    public FVRFireArmMagazine OriginalReceiverMagazine;

    /// <summary>
    /// Saves the original mounting properties of the receiver.
    /// </summary>
    /// <param name="value">The firearm receiver.</param>
    public void CacheReceiverOriginalStates(FVRFireArm value)
    {
        // Values are read as they stand at call time, so this must run before anything changes the
        // receiver. Transform, GameObject and magazine fields hold references to the live scene
        // objects, not copies.
        OriginalUsesMagazines = value.UsesMagazines;
        OriginalMagazineType = value.MagazineType;
        OriginalMagazineMountPos = value.MagazineMountPos;
        OriginalMagazineEjectPos = value.MagazineEjectPos;

        OriginalUsesClips = value.UsesClips;
        OriginalClipType = value.ClipType;
        OriginalClipMountPos = value.ClipMountPos;
        OriginalClipEjectPos = value.ClipEjectPos;
        OriginalClipTrigger = value.ClipTrigger;

        OriginalUsesTopCover = value.UsesTopCover;
        OriginalIsTopCoverUp = value.IsTopCoverUp;

        OriginalRoundType = value.RoundType;

        OriginalUsesBelts = value.UsesBelts;
        OriginalBeltDD = value.BeltDD;
        OriginalBeltBoxMountPos = value.BeltBoxMountPos;
        OriginalBeltBoxEjectPos = value.BeltBoxEjectPos;

        OriginalRequiresBoltBack = value.RequiresBoltBackToSeatBelt;

        // With no audio set on the receiver, the two magazine audio fields keep whatever they held
        // before, which is null on a fresh component.
        if(value.AudioClipSet != null)
        {
            OriginalMagazineInAudio = value.AudioClipSet.MagazineIn;
            OriginalMagazineOutAudio = value.AudioClipSet.MagazineOut;
        }

        // Stores the magazine seated at call time, or null if the receiver is empty.
        OriginalReceiverMagazine = value.Magazine;
    }
}
