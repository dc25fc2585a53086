/*
 * Tests for the hand-held firearm parts: the internal magazine dump button, the quick-bolt grip
 * swap, the fore magazine release, the lever dust cover and the lever magazine release. Each test
 * builds a small inactive object tree with Host.Make, wires the fields the component reads, wakes
 * it with SetActive(true), and then drives it by setting FVRViveHand.Input flags or calling
 * SimpleInteraction. Host.Frames advances simulated time in 1/90 s steps, so a frame count fixes
 * how far a timed effect has run. Results are read back from magazine counts, the hand's current
 * interactable, transforms and spawned round objects.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

public class HandHeldJobTests
{
    /// <summary>
    /// Activating only after AddComponent lets the hand's wake-up run with the component already
    /// attached, as a loaded prefab would.
    /// </summary>
    private static FVRViveHand NewHand()
    {
        GameObject go = Host.Make("Hand");
        var hand = go.AddComponent<FVRViveHand>();
        go.SetActive(true);
        return hand;
    }

    /// <summary>
    /// Links both sides, the hand to the object and the object to the hand, so code that checks
    /// either one sees a held object.
    /// </summary>
    private static void Grab(FVRViveHand hand, FVRInteractiveObject o)
    {
        hand.ForceSetInteractable(o);
        o.BeginInteraction(hand);
    }

    /// <summary>
    /// Makes the magazine a child of the parent, so it becomes active when the parent is woken.
    /// </summary>
    private static FVRFireArmMagazine Mag(string name, GameObject parent, int rounds = 0)
    {
        var mag = Host.Make(name, parent).AddComponent<FVRFireArmMagazine>();
        mag.m_numRounds = rounds;
        return mag;
    }

    /// <summary>
    /// Returns a rifle whose internal magazine holds 5 rounds, with the bolt handle at Rear and the
    /// dump button as a child. The round prefab is a separate active object with a Rigidbody, so
    /// spawned copies can be given a velocity.
    /// </summary>
    private static (BoltActionRifle, BoltActionInternalMagDump) DumpRifle(string roundName)
    {
        GameObject round = Host.Make(roundName);
        round.AddComponent<FVRFireArmRound>();
        round.AddComponent<Rigidbody>();
        round.SetActive(true);
        GameObject go = Host.Make("Rifle");
        var rifle = go.AddComponent<BoltActionRifle>();
        rifle.Magazine = Mag("InternalMag", go, 5);
        rifle.Magazine.RoundPrefab = round;
        rifle.CurBoltHandleState = BoltActionRifle_Handle.BoltActionHandleState.Rear;
        var dump = Host.Make("DumpButton", go).AddComponent<BoltActionInternalMagDump>();
        go.SetActive(true);
        return (rifle, dump);
    }

    private static int Spawned(string roundName)
    {
        // Copies made by Instantiate get "(Clone)" added to their name. Each test uses its own
        // round name, so rounds spawned by another test are not counted.
        return Object.FindObjectsOfType<FVRFireArmRound>().Count(r => r.name == roundName + "(Clone)");
    }

    [Fact]
    public void BurstDumpEmptiesMagazineOverFramesSpawningEachRound()
    {
        // Spawned rounds are expected to take this IFF value, as the assertion on r.IFF below
        // checks.
        GM.CurrentPlayerBody.PlayerIFF = 4;
        var (rifle, dump) = DumpRifle("BurstRound");
        dump.SimpleInteraction(NewHand());
        // The first round leaves at once on the press: 5 becomes 4 before any frame runs.
        Assert.Equal(4, rifle.Magazine.m_numRounds);

        // 40 frames is about 0.44 s, enough for the burst to spawn the other four rounds.
        Host.Frames(40);

        Assert.Equal(0, rifle.Magazine.m_numRounds);
        FVRFireArmRound[] rounds = Object.FindObjectsOfType<FVRFireArmRound>().Where(r => r.name == "BurstRound(Clone)").ToArray();
        Assert.Equal(5, rounds.Length);
        Assert.All(rounds, r => Assert.Equal(4, r.IFF));
        // Each spawned round is expected to move at 2.4 units per second, checked to 3 decimals.
        Assert.All(rounds, r => Assert.Equal(2.4f, r.GetComponent<Rigidbody>().velocity.magnitude, 3));
    }

    [Fact]
    public void DumpGatesAndHoldMode()
    {
        var (rifle, dump) = DumpRifle("GatedRound");
        FVRViveHand hand = NewHand();
        // First gate: with the bolt handle Forward, the press must not dump anything.
        rifle.CurBoltHandleState = BoltActionRifle_Handle.BoltActionHandleState.Forward;
        dump.SimpleInteraction(hand);
        rifle.CurBoltHandleState = BoltActionRifle_Handle.BoltActionHandleState.Rear;
        // Second gate: with the bolt Rear but a full chamber, the press must not dump either, so
        // the count stays 5 after 20 frames.
        rifle.Chamber = rifle.gameObject.AddComponent<FVRFireArmChamber>();
        rifle.Chamber.IsFull = true;
        dump.SimpleInteraction(hand);
        Host.Frames(20);
        Assert.Equal(5, rifle.Magazine.m_numRounds);

        rifle.Chamber.IsFull = false;
        // In HoldToDump mode a single press still removes exactly one round (5 to 4), with no
        // burst following it.
        dump.Mode = BoltActionInternalMagDump.DumpStyle.HoldToDump;
        dump.SimpleInteraction(hand);
        Host.Frames(20);
        Assert.Equal(4, rifle.Magazine.m_numRounds);

        // While the rifle is held and the touchpad is pressed at (0.2, 0.5), one round leaves
        // every 8 frames (about 0.09 s): 4 to 3, then 3 to 2.
        Grab(hand, rifle);
        hand.Input.TouchpadAxes = new Vector2(0.2f, 0.5f);
        hand.Input.TouchpadPressed = true;
        Host.Frames(8);
        Assert.Equal(3, rifle.Magazine.m_numRounds);
        Host.Frames(8);
        Assert.Equal(2, rifle.Magazine.m_numRounds);
        // Three rounds spawned in total: one from the press and two from holding the touchpad,
        // which matches 5 minus 2 left.
        Assert.Equal(3, Spawned("GatedRound"));
    }

    [Fact]
    public void QuickboltMovesGripToBoltAndBackWhenBoltReturns()
    {
        GameObject go = Host.Make("Carbine");
        var gun = go.AddComponent<ClosedBoltWeapon>();
        gun.Bolt = Host.Make("Bolt", go).AddComponent<ClosedBolt>();
        go.AddComponent<ClosedBoltQBFixed>().ClosedBoltWeapon = gun;
        go.SetActive(true);
        FVRViveHand hand = NewHand();
        Grab(hand, gun);

        // A touchpad east press moves the hand from the gun onto the bolt, so the gun itself is no
        // longer held.
        hand.Input.TouchpadEastDown = true;
        Host.Frames(1);
        Assert.Same(gun.Bolt, hand.CurrentInteractable);
        Assert.Same(hand, gun.Bolt.m_hand);
        Assert.False(gun.IsHeld);

        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Frames(1);
        // After one frame a 90° yaw is pulled back to between 1° and 10°, so the gun's rotation is
        // being corrected while the bolt is held.
        Assert.InRange(go.transform.rotation.eulerAngles.y, 1f, 10f);

        // The hand stays on the bolt while the bolt is at Rear. It returns to the gun only once
        // the bolt reaches Forward.
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Rear;
        Host.Frames(1);
        Assert.Same(gun.Bolt, hand.CurrentInteractable);
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Forward;
        Host.Frames(1);
        Assert.Same(gun, hand.CurrentInteractable);
        Assert.Same(hand, gun.m_hand);
        Assert.False(gun.Bolt.IsHeld);
    }

    /// <summary>
    /// The gun has a main magazine plus one secondary slot holding the front magazine. The frame
    /// after waking lets the release set itself up before a test grabs it.
    /// </summary>
    private static (FVRFireArm, FVRFireArmMagazine, ForeMagRelease) ForeGun()
    {
        GameObject go = Host.Make("Shotgun");
        var gun = go.AddComponent<FVRFireArm>();
        gun.Magazine = Mag("MainMag", go);
        FVRFireArmMagazine front = Mag("FrontMag", go);
        gun.SecondaryMagazineSlots = new[] { new FVRFireArm.SecondaryMagazineSlot { Magazine = front } };
        var release = Host.Make("ForeRelease", go).AddComponent<ForeMagRelease>();
        go.SetActive(true);
        Host.Frames(1);
        return (gun, front, release);
    }

    [Fact]
    public void ForeReleaseYankTakesOnlyFrontMagazineIntoHand()
    {
        var (gun, front, release) = ForeGun();
        FVRViveHand hand = NewHand();
        Assert.True(release.IsInteractable());
        Grab(hand, release);
        // Moving the held release to (0, 0.03, 0.04) counts as a yank: one frame later only the
        // front magazine has left the gun, and it is in the hand.
        hand.Input.Pos = new Vector3(0f, 0.03f, 0.04f);
        Host.Frames(1);

        Assert.Null(gun.SecondaryMagazineSlots[0].Magazine);
        Assert.NotNull(gun.Magazine);
        Assert.Same(front, hand.CurrentInteractable);
        Assert.Same(hand, front.m_hand);
        Assert.False(release.IsHeld);
        // With the front slot empty, the release is no longer interactable.
        Assert.False(release.IsInteractable());
    }

    [Fact]
    public void ForeReleaseDualInputDropsMainMagazineToo()
    {
        var (gun, front, release) = ForeGun();
        FVRViveHand hand = NewHand();
        Grab(hand, release);
        // Pressing the touchpad down at (0.1, -0.5) while holding the release also drops the main
        // magazine. The front one still goes to the hand.
        hand.Input.TouchpadAxes = new Vector2(0.1f, -0.5f);
        hand.Input.TouchpadDown = true;
        Host.Frames(1);

        Assert.Null(gun.Magazine);
        Assert.Null(gun.SecondaryMagazineSlots[0].Magazine);
        Assert.Same(front, hand.CurrentInteractable);
    }

    [Fact]
    public void DustCoverTogglesByHandAndOpensWithLever()
    {
        GameObject go = Host.Make("LeverGun");
        var gun = go.AddComponent<LeverActionFirearm>();
        GameObject geo = Host.Make("CoverGeo", go);
        var cover = go.AddComponent<LeverActionDustCover>();
        cover.LeverAction = gun;
        cover.DustCoverGeo = geo.transform;
        // OpenRot is the z angle in degrees that the cover geometry turns to when open, as the
        // assertions below check.
        cover.OpenRot = 90f;
        go.SetActive(true);

        cover.SimpleInteraction(NewHand());
        Host.Frames(1);
        // One frame turns the cover 20–22°. Eleven frames in all reach the full 90°, and closing
        // again settles at 0° within 20 frames.
        Assert.InRange(geo.transform.localEulerAngles.z, 20f, 22f);
        Host.Frames(10);
        Assert.Equal(90f, geo.transform.localEulerAngles.z, 2);
        cover.SimpleInteraction(NewHand());
        Host.Frames(20);
        Assert.Equal(0f, geo.transform.localEulerAngles.z, 2);

        // Moving the lever to Middle opens the cover without any hand interaction.
        gun.m_curLeverPos = LeverActionFirearm.ZPos.Middle;
        Host.Frames(10);
        Assert.Equal(90f, geo.transform.localEulerAngles.z, 2);
    }

    [Fact]
    public void LeverMagReleaseEjectsIntoHandAndPosesButton()
    {
        GameObject go = Host.Make("LeverCarbine");
        var gun = go.AddComponent<LeverActionFirearm>();
        FVRFireArmMagazine mag = Mag("TubeMag", go);
        GameObject button = Host.Make("Button", go);
        var release = Host.Make("MagRelease", go).AddComponent<LeverActionMagRelease>();
        release.LeverActionWeapon = gun;
        release.MagazineReleaseButton = button.transform;
        go.SetActive(true);
        FVRViveHand hand = NewHand();

        Grab(hand, release);
        // Holding the trigger pushes the release button to local y -5 even though the gun has no
        // magazine.
        hand.Input.TriggerPressed = true;
        Host.Frames(1);
        Assert.Equal(-5f, button.transform.localPosition.y);

        // A trigger-down press with a magazine loaded ejects it into the hand and unparents it
        // from the gun.
        gun.Magazine = mag;
        hand.Input.TriggerDown = true;
        Host.Frames(1);
        Assert.Null(gun.Magazine);
        Assert.Same(mag, hand.CurrentInteractable);
        Assert.Same(hand, mag.m_hand);
        Assert.Null(mag.transform.parent);

        // When the release is grabbed again, the button follows the trigger: -5 while pressed, 0
        // once it is released.
        Grab(hand, release);
        Host.Frames(1);
        Assert.Equal(-5f, button.transform.localPosition.y);
        hand.Input.TriggerPressed = false;
        Host.Frames(1);
        Assert.Equal(0f, button.transform.localPosition.y);
    }
}
