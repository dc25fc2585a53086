/*
 * Tests for the torch and for the added suppressor sound. A torch is lit through its trigger
 * child, burns for BurnDuration seconds, deals thermal damage on collision only while lit, and is
 * destroyed DestructionDelay seconds after release. The suppressor tests put a Suppressor and a
 * SuppressorAddSound on the same object and check the log lines OnShot writes. They also check
 * that CopySuppressor takes over the other component's mounts, sensor and interface, and throws
 * when there is no other component.
 */
using System;
using FistVR;
using UnityEngine;
using Xunit;

public class TorchAndSuppressorJobTests
{
    /// <summary>
    /// The torch burns for 1 s and is destroyed 0.5 s after release. Fire starts inactive, and the
    /// wick's collider is what takes the trigger.
    /// </summary>
    private static (FVRTorch, GameObject, Collider) Torch()
    {
        GameObject go = Host.Make("Torch");
        GameObject fire = Host.Make("Fire", go);
        fire.AddComponent<AudioSource>();
        var torch = go.AddComponent<FVRTorch>();
        torch.FireGO = fire;
        torch.BurnDuration = 1f;
        torch.DestructionDelay = 0.5f;
        GameObject triggerGo = Host.Make("Wick", go);
        var trigger = triggerGo.AddComponent<TorchTrigger>();
        trigger.Torch = torch;
        trigger.collider = triggerGo.AddComponent<Collider>();
        go.SetActive(true);
        return (torch, fire, trigger.collider);
    }

    /// <summary>
    /// Builds a hand-made collision against the target's collider, with one contact at Vector3.up.
    /// </summary>
    private static Collision HitOn(DamageableTarget target)
    {
        return new Collision { collider = target.GetComponent<Collider>(), contacts = new[] { new ContactPoint { point = Vector3.up } } };
    }

    [Fact]
    public void TriggerIgnitesTorchThatBurnsOutAndIsDestroyedOnceUnheld()
    {
        var (torch, fire, wick) = Torch();
        Assert.False(fire.activeSelf);

        // Any collider entering the wick lights the torch. The wick collider is then disabled and
        // moved to the NoCol layer so it cannot fire again.
        wick.gameObject.SendMessage("OnTriggerEnter", new GameObject("Lighter").AddComponent<Collider>());
        Assert.True(fire.activeSelf);
        Assert.False(wick.enabled);
        Assert.Equal(LayerMask.NameToLayer("NoCol"), wick.gameObject.layer);

        // Holding the torch keeps it from being destroyed when it burns out.
        torch.BeginInteraction(null);
        // 45 frames is 0.5 s, half the burn, and the fire volume is expected to be between 0.55
        // and 0.65.
        Host.Frames(45);
        float halfway = fire.GetComponent<AudioSource>().volume;
        Assert.InRange(halfway, 0.55f, 0.65f);
        // 95 frames in all is about 1.06 s, past the 1 s burn, so the fire is off.
        Host.Frames(50);
        Assert.False(fire.activeSelf);

        // After release, 40 frames (about 0.44 s) is still inside the 0.5 s delay. 10 more frames
        // (about 0.56 s) pass it, and Unity's == on the destroyed torch then reports null.
        torch.EndInteraction(null);
        Host.Frames(40);
        Assert.True(torch != null);
        Host.Frames(10);
        Assert.True(torch == null);
    }

    [Fact]
    public void TorchDealsThermalDamageOnCollisionOnlyWhileBurning()
    {
        var (torch, fire, wick) = Torch();
        GameObject targetGo = new GameObject("Target");
        targetGo.AddComponent<Rigidbody>();
        targetGo.AddComponent<Collider>();
        var target = targetGo.AddComponent<DamageableTarget>();

        // Before ignition a hit deals nothing. While lit, each hit adds 50.
        torch.gameObject.SendMessage("OnCollisionEnter", HitOn(target));
        Assert.Equal(0f, target.ThermalTaken);
        torch.Ignite();
        torch.gameObject.SendMessage("OnCollisionEnter", HitOn(target));
        Assert.Equal(50f, target.ThermalTaken);
        // 100 frames is about 1.11 s, past the 1 s burn, so later hits deal no more damage.
        Host.Frames(100);
        torch.gameObject.SendMessage("OnCollisionEnter", HitOn(target));
        Assert.Equal(50f, target.ThermalTaken);
    }

    /// <summary>
    /// Both components share the "Can" object at (0, 0, 1), which is the position in the logged
    /// sounds. The pair is returned as (added, old).
    /// </summary>
    private static (SuppressorAddSound, Suppressor) SuppressorPair()
    {
        GameObject go = Host.Make("Can");
        go.transform.position = new Vector3(0f, 0f, 1f);
        var old = go.AddComponent<Suppressor>();
        old.AttachmentMounts = new[] { Host.Make("CanMount", go).AddComponent<FVRFireArmAttachmentMount>() };
        old.AttachmentInterface = go.AddComponent<FVRFireArmAttachmentInterface>();
        old.Sensor = go.AddComponent<FVRFireArmAttachmentSensor>();
        var added = go.AddComponent<SuppressorAddSound>();
        go.SetActive(true);
        return (added, old);
    }

    [Fact]
    public void OnShotPlaysTailAndPerceivableSoundOrCustomSoundThenBase()
    {
        var (suppressor, _) = SuppressorPair();
        var gun = new GameObject("ShotGun").AddComponent<FVRFireArm>();
        var launcher = new GameObject("UnderLauncher").AddComponent<AttachableFirearm>();
        // The perceivable sound is expected to carry this IFF value.
        GM.CurrentPlayerBody.PlayerIFF = 2;

        Debug.Lines.Clear();
        suppressor.OnShot(gun, FVRTailSoundClass.Suppressed);
        Assert.Equal(new[]
        {
            "[audio] ShotGun shot tail: Suppressed, Reverb_detailed",
            "[sound] perceivable 200 dB up to 80 m at (0.00, 0.00, 1.00), IFF 2",
            "[suppressor] Can handles the shot of ShotGun"
        }, Debug.Lines);

        Debug.Lines.Clear();
        // With the tail off and a custom sound set, the sound is played as a handling clip at the
        // can's position. No perceivable sound is logged before the base handling line.
        suppressor.PlaysTail = false;
        suppressor.AudEvent_SoundToPlay = new AudioEvent();
        suppressor.AudEvent_SoundToPlay.Clips.Add(new AudioClip { name = "Thump" });
        suppressor.OnShot(launcher, FVRTailSoundClass.Suppressed);
        Assert.Equal(new[]
        {
            "[audio] UnderLauncher handling: Thump at (0.00, 0.00, 1.00)",
            "[suppressor] Can handles the shot of UnderLauncher"
        }, Debug.Lines);
    }

    [Fact]
    public void CopySuppressorTakesOverTheOtherSuppressor()
    {
        var (suppressor, old) = SuppressorPair();
        old.IsSimpleInteract = true;

        // Takes over the other suppressor: the mounts, interface and sensor then point at this
        // component, the mounts array and sensor are shared, and IsSimpleInteract is copied.
        suppressor.CopySuppressor();

        FVRFireArmAttachmentMount mount = old.AttachmentMounts[0];
        Assert.Same(suppressor, mount.MyObject);
        Assert.Same(suppressor, mount.Parent);
        Assert.Same(suppressor, old.AttachmentInterface.Attachment);
        Assert.Same(suppressor, old.Sensor.Attachment);
        Assert.Same(old.AttachmentMounts, suppressor.AttachmentMounts);
        Assert.Same(old.Sensor, suppressor.Sensor);
        Assert.True(suppressor.IsSimpleInteract);
    }

    [Fact]
    public void CopySuppressorWithoutAnotherSuppressorThrows()
    {
        // There is no Suppressor on this object, so CopySuppressor throws
        // InvalidOperationException.
        var suppressor = new GameObject("LoneCan").AddComponent<SuppressorAddSound>();
        Assert.Throws<InvalidOperationException>(() => suppressor.CopySuppressor());
    }
}
