/*
 * Tests for receiver-level helpers: the audio set enforcer, the magazine addon state snapshot, the
 * modular mesh toggle, the reload trigger well binder and the muzzle device parent monitor. Most
 * tests configure components on an inactive tree, then wake it so the components run their
 * start-up logic. Each test then either changes a field and steps one frame, or enables and
 * disables a component, and checks that the receiver's fields were applied or put back.
 */
using FistVR;
using ModularWorkshop;
using UnityEngine;
using Xunit;

public class ReceiverJobTests
{
    [Fact]
    public void AudioEnforcerKeepsInitialHandlingSoundsAndActiveMagazineSounds()
    {
        GameObject go = Host.Make("Rifle");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        var initialBolt = new AudioEvent();
        gun.AudioClipSet = new FVRFirearmAudioSet { BoltRelease = initialBolt };
        go.AddComponent<AudioConsistencyEnforcer>();
        go.SetActive(true);

        // The swapped set has its own BoltRelease and a MagazineIn. After a frame the enforcer
        // must put the original BoltRelease back into it while keeping the new MagazineIn.
        var swapped = new FVRFirearmAudioSet { BoltRelease = new AudioEvent(), MagazineIn = new AudioEvent() };
        AudioEvent swappedMagIn = swapped.MagazineIn;
        gun.AudioClipSet = swapped;
        Host.Frames(1);

        Assert.Same(initialBolt, swapped.BoltRelease);
        Assert.Same(swappedMagIn, swapped.MagazineIn);
    }

    [Fact]
    public void AudioEnforcerTakesFirstSetWhenNoneAtAwake()
    {
        // There is no audio set when the object wakes, so the enforcer has nothing to keep yet.
        GameObject go = Host.Make("Rifle");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        go.AddComponent<AudioConsistencyEnforcer>();
        go.SetActive(true);

        var initialBolt = new AudioEvent();
        gun.AudioClipSet = new FVRFirearmAudioSet { BoltRelease = initialBolt };
        // This frame lets the enforcer take the first set it sees as the one to keep. The later
        // swap then gets that set's BoltRelease.
        Host.Frames(1);
        var swapped = new FVRFirearmAudioSet { BoltRelease = new AudioEvent() };
        gun.AudioClipSet = swapped;
        Host.Frames(1);

        Assert.Same(initialBolt, swapped.BoltRelease);
    }

    [Fact]
    public void StateTrackerSnapshotsReceiver()
    {
        GameObject go = Host.Make("Receiver");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        var mag = Host.Make("Mag").AddComponent<FVRFireArmMagazine>();
        gun.UsesMagazines = true;
        gun.RoundType = (FireArmRoundType)3;
        gun.MagazineMountPos = go.transform;
        gun.Magazine = mag;
        gun.AudioClipSet = new FVRFirearmAudioSet { MagazineIn = new AudioEvent() };
        // The object is never activated. The snapshot comes only from the direct
        // CacheReceiverOriginalStates call, which copies each receiver field into the tracker.
        var tracker = go.AddComponent<FirearmMagazineAddonStateTracker>();

        tracker.CacheReceiverOriginalStates(gun);

        Assert.True(tracker.OriginalUsesMagazines);
        Assert.Equal((FireArmRoundType)3, tracker.OriginalRoundType);
        Assert.Same(go.transform, tracker.OriginalMagazineMountPos);
        Assert.Same(mag, tracker.OriginalReceiverMagazine);
        Assert.Same(gun.AudioClipSet.MagazineIn, tracker.OriginalMagazineInAudio);
    }

    [Fact]
    public void MeshToggleHidesNamedPartsAndRestoresOnlyThose()
    {
        GameObject gun = Host.Make("Gun");
        FVRFireArm fireArm = gun.AddComponent<FVRFireArm>();
        GameObject handguard = Host.Make("Handguard", gun);
        GameObject stock = Host.Make("Stock", gun);
        stock.SetActive(false);
        Renderer rail = Host.Make("Rail", handguard).AddComponent<Renderer>();
        GameObject part = Host.Make("Part", gun);
        part.AddComponent<ModularWeaponPart>();
        var addon = part.AddComponent<ModularMeshToggleAddon>();
        // "Missing" matches no child, so it must be skipped without error. Stock starts inactive,
        // which tests that a restore brings back only what the addon itself hid.
        addon.GameObjectsToDeactivate = new[] { "Handguard", "Stock", "Missing" };
        // Rail is hidden by disabling its Renderer, not by deactivating its object.
        addon.MeshesToHideOnly = new[] { "Rail" };
        gun.SetActive(true);

        // FireArm is set through the interface, which is the path that applies and removes the
        // toggle.
        IPartFireArmRequirement requirement = addon;
        requirement.FireArm = fireArm;
        Assert.False(handguard.activeSelf);
        Assert.False(rail.enabled);

        // Clearing FireArm restores Handguard and Rail, while Stock stays inactive because it was
        // inactive before.
        requirement.FireArm = null;
        Assert.True(handguard.activeSelf);
        Assert.True(rail.enabled);
        Assert.False(stock.activeSelf);
    }

    /// <summary>
    /// Returns the gun still inactive, so a test can set binder options before the binder wakes.
    /// </summary>
    private static (FVRFireArm, GameObject, FVRFireArmReloadTriggerWell, ModularReloadTriggerWellBinder) BinderOnGun()
    {
        GameObject gun = Host.Make("Gun");
        FVRFireArm fireArm = gun.AddComponent<FVRFireArm>();
        GameObject wellGo = Host.Make("Well", gun);
        var well = wellGo.AddComponent<FVRFireArmReloadTriggerWell>();
        var binder = wellGo.AddComponent<ModularReloadTriggerWellBinder>();
        return (fireArm, gun, well, binder);
    }

    [Fact]
    public void WellBinderBindsAppliesOverridesAndRestoresOnDisable()
    {
        var (fireArm, gun, well, binder) = BinderOnGun();
        var stocked = new FVRFireArmRecoilProfile();
        fireArm.RecoilProfileStocked = stocked;
        fireArm.UsesStockedRecoilProfile = true;
        binder.ChangesFireArmRoundType = true;
        binder.CustomRoundType = (FireArmRoundType)7;
        binder.ChangesRecoilProfile = true;
        binder.CustomRecoilProfile = new FVRFireArmRecoilProfile();
        // Waking the gun binds the well to it, applies the custom round type and recoil profile,
        // and turns off the stocked profile.
        gun.SetActive(true);

        Assert.Same(fireArm, well.FireArm);
        Assert.Equal((FireArmRoundType)7, fireArm.RoundType);
        Assert.Same(binder.CustomRecoilProfile, fireArm.RecoilProfile);
        Assert.False(fireArm.UsesStockedRecoilProfile);

        // Disabling the binder unbinds the well and restores each value it changed: the round type
        // goes back to 0 and RecoilProfile back to null, as they were before, and the stocked
        // profile stays untouched.
        binder.enabled = false;
        Assert.Null(well.FireArm);
        Assert.Equal((FireArmRoundType)0, fireArm.RoundType);
        Assert.Null(fireArm.RecoilProfile);
        Assert.True(fireArm.UsesStockedRecoilProfile);
        Assert.Same(stocked, fireArm.RecoilProfileStocked);
    }

    [Fact]
    public void WellBinderAttachableBranchSetsOnlyAFireArmAndWarnsWithoutParent()
    {
        GameObject launcher = Host.Make("Launcher");
        AttachableFirearm attachable = launcher.AddComponent<AttachableFirearm>();
        GameObject wellGo = Host.Make("Well", launcher);
        var well = wellGo.AddComponent<FVRFireArmReloadTriggerWell>();
        // In attachable mode the binder fills only AFireArm. Deactivating the launcher clears it
        // again.
        wellGo.AddComponent<ModularReloadTriggerWellBinder>().UseAttachableFireArm = true;
        launcher.SetActive(true);
        Assert.Same(attachable, well.AFireArm);
        Assert.Null(well.FireArm);
        launcher.SetActive(false);
        Assert.Null(well.AFireArm);

        // On a plain FVRFireArm with attachable mode on, there is no parent AttachableFirearm. The
        // binder leaves AFireArm null and logs a warning naming the well.
        var (fireArm, gun, orphanWell, binder) = BinderOnGun();
        binder.UseAttachableFireArm = true;
        gun.SetActive(true);
        Assert.Null(orphanWell.AFireArm);
        Assert.Contains("Warning: [ModularWorkshop] Well: Parent AttachableFirearm not found!", Debug.Lines);
    }

    [Fact]
    public void MuzzleMonitorClearsParentToThisAndKeepsWorldPose()
    {
        GameObject mountGo = Host.Make("Mount");
        // The mount at (1, 2, 3) is turned 90° about y, so the device's local (0, 0, 0.5) ends up
        // at world (1.5, 2, 3).
        mountGo.transform.position = new Vector3(1f, 2f, 3f);
        mountGo.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        var mount = mountGo.AddComponent<FVRFireArmAttachmentMount>();
        mount.ParentToThis = true;
        GameObject device = Host.Make("Brake", mountGo);
        device.transform.localPosition = new Vector3(0f, 0f, 0.5f);
        device.AddComponent<MuzzleDeviceParentMonitor>();
        mountGo.SetActive(true);
        Vector3 before = device.transform.position;

        Host.Frames(1);

        Assert.False(mount.ParentToThis);
        // One frame clears ParentToThis and leaves the device's world position unchanged, x still
        // 1.5.
        Assert.Equal(0f, Vector3.Distance(before, device.transform.position), 4);
        Assert.Equal(1.5f, device.transform.position.x, 4);

        GameObject otherGo = Host.Make("OtherMount");
        var other = otherGo.AddComponent<FVRFireArmAttachmentMount>();
        other.ParentToThis = true;
        otherGo.SetActive(true);
        // After the device is moved under another mount, the next frame clears that mount's flag
        // too, so the monitor follows its current parent.
        device.transform.SetParent(otherGo.transform);
        Host.Frames(1);

        Assert.False(other.ParentToThis);
    }
}
