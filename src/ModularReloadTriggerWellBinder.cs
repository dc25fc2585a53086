/*
 * Links a reload trigger well to the firearm above it in the hierarchy while this component is
 * enabled. When the link is to an FVRFireArm, it also applies the enabled overrides for round
 * type, recoil, magazine mount, magazine type and audio set. On disable it writes a snapshot of
 * the originals back and clears the well's references. Awake must find the well on the same
 * object, or binding and unbinding do nothing.
 */
using FistVR;
using UnityEngine;
using ModularWorkshop;

/// <summary>
/// Binds an FVRFireArmReloadTriggerWell to its parent firearm or attachment.
/// While bound to a firearm, the configured overrides (round type, recoil profile,
/// magazine mounting positions, magazine type and audio set) are applied to it and restored on unbind.
/// </summary>
public class ModularReloadTriggerWellBinder : MonoBehaviour
{
    [Header("Bind Settings")]
    [Tooltip("If true, assigns AFireArm (Attachable Firearm). If false, assigns FireArm.")]
    public bool UseAttachableFireArm = false;

    [Header("Round Type")]
    public bool ChangesFireArmRoundType = false;
    public FireArmRoundType CustomRoundType;

    [Header("Recoil Profile")]
    public bool ChangesRecoilProfile = false;
    public FVRFireArmRecoilProfile CustomRecoilProfile;
    public FVRFireArmRecoilProfile CustomRecoilProfileStocked;

    [Header("Magazine Mounting")]
    public bool ChangesMagazineMountPoint = false;
    public Transform CustomMagMountPoint;
    public Transform CustomMagEjectPoint;

    [Header("Magazine Type")]
    public bool ChangesMagazineType = false;
    public FireArmMagazineType CustomMagazineType;

    [Header("Audio Set")]
    public bool ChangesAudioSet = false;
    public FVRFirearmAudioSet CustomAudioSet;

    private FVRFireArmReloadTriggerWell _well;
    private FVRFireArm _boundFireArm;

    // Original states to restore on Unbind
    private bool _hasOriginals = false;
    private FireArmRoundType _origRoundType;
    private FVRFireArmRecoilProfile _origRecoilProfile;
    private FVRFireArmRecoilProfile _origRecoilProfileStocked;
    private bool _origUsesStockedRecoilProfile;
    private Transform _origMagazineMountPos;
    private Transform _origMagazineEjectPos;
    private FireArmMagazineType _origMagazineType;
    private FVRFirearmAudioSet _origAudioSet;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so the well is cached before the first bind.
        _well = GetComponent<FVRFireArmReloadTriggerWell>();
        if (_well == null)
        {
            ModularWorkshopManager.LogWarning(this, "No FVRFireArmReloadTriggerWell found!");
        }
    }

    private void OnEnable()
    {
        BindToParentFirearm();
    }

    private void OnDisable()
    {
        Unbind();
    }

    private void BindToParentFirearm()
    {
        if (_well == null) return;

        // The attachable path only sets AFireArm. No overrides are applied and _boundFireArm stays
        // null, so Unbind just clears the references.
        if (UseAttachableFireArm)
        {
            AttachableFirearm afa = GetComponentInParent<AttachableFirearm>();
            if (afa == null)
            {
                ModularWorkshopManager.LogWarning(this, "Parent AttachableFirearm not found!");
                return;
            }

            _well.AFireArm = afa;
        }
        else
        {
            // GetComponentInParent also checks this GameObject before walking up to its parents.
            FVRFireArm fa = GetComponentInParent<FVRFireArm>();
            if (fa == null)
            {
                ModularWorkshopManager.LogWarning(this, "Parent FVRFireArm not found!");
                return;
            }

            _well.FireArm = fa;
            ApplyOverrides(fa);
        }
    }

    private void Unbind()
    {
        if (_well == null) return;

        if (_boundFireArm != null)
        {
            RestoreOverrides(_boundFireArm);
            _boundFireArm = null;
        }

        // Both references are cleared whichever mode was used to bind.
        _well.FireArm = null;
        _well.AFireArm = null;
    }

    private void ApplyOverrides(FVRFireArm firearm)
    {
        if (firearm == null) return;

        // All eight values are snapshotted whatever the Changes flags say. The snapshot is taken
        // once per bind cycle, because _hasOriginals is cleared only by RestoreOverrides, so a
        // second apply without a restore keeps the first snapshot.
        if (!_hasOriginals)
        {
            _origRoundType = firearm.RoundType;
            _origRecoilProfile = firearm.RecoilProfile;
            _origRecoilProfileStocked = firearm.RecoilProfileStocked;
            _origUsesStockedRecoilProfile = firearm.UsesStockedRecoilProfile;
            _origMagazineMountPos = firearm.MagazineMountPos;
            _origMagazineEjectPos = firearm.MagazineEjectPos;
            _origMagazineType = firearm.MagazineType;
            _origAudioSet = firearm.AudioClipSet;
            _hasOriginals = true;
        }

        _boundFireArm = firearm;

        if (ChangesFireArmRoundType)
        {
            firearm.RoundType = CustomRoundType;
        }

        if (ChangesRecoilProfile)
        {
            // Example: with a stocked profile assigned, the firearm uses both profiles. With that
            // field left null, stocked recoil is switched off, even if the firearm had it on
            // before.
            firearm.RecoilProfile = CustomRecoilProfile;
            if (CustomRecoilProfileStocked != null)
            {
                firearm.UsesStockedRecoilProfile = true;
                firearm.RecoilProfileStocked = CustomRecoilProfileStocked;
            }
            else
            {
                firearm.UsesStockedRecoilProfile = false;
            }
        }

        if (ChangesMagazineMountPoint)
        {
            // Both points are assigned as given, including null if either field is left empty.
            firearm.MagazineMountPos = CustomMagMountPoint;
            firearm.MagazineEjectPos = CustomMagEjectPoint;
        }

        if (ChangesMagazineType)
        {
            firearm.MagazineType = CustomMagazineType;
        }

        if (ChangesAudioSet)
        {
            firearm.AudioClipSet = CustomAudioSet;
        }
    }

    private void RestoreOverrides(FVRFireArm firearm)
    {
        // Every snapshot field is written back, including ones no flag changed. Any change other
        // code made to those fields while bound is therefore replaced by the snapshot values.
        if (firearm == null || !_hasOriginals) return;

        firearm.RoundType = _origRoundType;
        firearm.RecoilProfile = _origRecoilProfile;
        firearm.RecoilProfileStocked = _origRecoilProfileStocked;
        firearm.UsesStockedRecoilProfile = _origUsesStockedRecoilProfile;
        firearm.MagazineMountPos = _origMagazineMountPos;
        firearm.MagazineEjectPos = _origMagazineEjectPos;
        firearm.MagazineType = _origMagazineType;
        firearm.AudioClipSet = _origAudioSet;

        // Cleared so the next bind takes a fresh snapshot of the firearm's state at that time.
        _hasOriginals = false;
    }
}
