// The host's part for every job of src/: builds objects as a prefab would (inactive until their
// fields are set), adds the scripts, steps frames, sends hand input and physics messages, and
// prints what each job did.
using System.Linq;
using FistVR;
using ModularWorkshop;
using UnityEngine;

GameObject Prefab(string name, GameObject parent = null)
{
    var go = new GameObject(name);
    if (parent == null) go.SetActive(false);
    else go.transform.SetParent(parent.transform);
    return go;
}

void Run(float seconds)
{
    for (float t = 0f; t < seconds; t += 1f / 90f) Engine.Step(1f / 90f);
}

void Report(string line) => System.Console.WriteLine("== " + line);

GameObject handGo = Prefab("RightHand");
FVRViveHand hand = handGo.AddComponent<FVRViveHand>();
handGo.SetActive(true);

// 1. Audio consistency: the firearm swaps to another set; its handling sounds stay the first set's.
GameObject rifleGo = Prefab("BoltRifle");
BoltActionRifle rifle = rifleGo.AddComponent<BoltActionRifle>();
var firstBolt = new AudioEvent();
rifle.AudioClipSet = new FVRFirearmAudioSet { BoltRelease = firstBolt };
rifleGo.AddComponent<AudioConsistencyEnforcer>();
// 2. Internal magazine dump: five rounds, bolt back, a tap on the dump button.
GameObject roundPrefab = new GameObject("Cartridge");
roundPrefab.AddComponent<FVRFireArmRound>();
roundPrefab.AddComponent<Rigidbody>();
FVRFireArmMagazine internalMag = Prefab("InternalMag", rifleGo).AddComponent<FVRFireArmMagazine>();
internalMag.m_numRounds = 5;
internalMag.RoundPrefab = roundPrefab;
rifle.Magazine = internalMag;
rifle.CurBoltHandleState = BoltActionRifle_Handle.BoltActionHandleState.Rear;
BoltActionInternalMagDump dump = Prefab("DumpButton", rifleGo).AddComponent<BoltActionInternalMagDump>();
rifleGo.SetActive(true);
var magIn = new AudioEvent();
rifle.AudioClipSet = new FVRFirearmAudioSet { MagazineIn = magIn };
dump.SimpleInteraction(hand);
Run(0.5f);
Report("1 audio set swapped: bolt release kept from the first set: " + (rifle.AudioClipSet.BoltRelease == firstBolt) + ", magazine in from the new set: " + (rifle.AudioClipSet.MagazineIn == magIn));
Report("2 dump: rounds left " + internalMag.m_numRounds + ", rounds spawned " + Object.FindObjectsOfType<FVRFireArmRound>().Count(r => r.name == "Cartridge(Clone)"));

// 3. Quickbolt: the grip goes to the bolt on a touchpad east press and back once the bolt returns.
GameObject carbineGo = Prefab("Carbine");
ClosedBoltWeapon carbine = carbineGo.AddComponent<ClosedBoltWeapon>();
carbine.Bolt = Prefab("Bolt", carbineGo).AddComponent<ClosedBolt>();
carbineGo.AddComponent<ClosedBoltQBFixed>().ClosedBoltWeapon = carbine;
carbineGo.SetActive(true);
hand.ForceSetInteractable(carbine);
carbine.BeginInteraction(hand);
hand.Input.TouchpadEastDown = true;
Run(0.02f);
Report("3 quickbolt: hand holds " + hand.CurrentInteractable.name);
carbine.Bolt.CurPos = ClosedBolt.BoltPos.Rear;
Run(0.02f);
carbine.Bolt.CurPos = ClosedBolt.BoltPos.Forward;
Run(0.02f);
Report("3 bolt forward again: hand holds " + hand.CurrentInteractable.name);
carbine.EndInteraction(hand);

// 4 and 5. Torch: something enters its trigger, it burns for two seconds, then is gone once unheld.
GameObject torchGo = Prefab("Torch");
GameObject fire = Prefab("Fire", torchGo);
fire.AddComponent<AudioSource>();
FVRTorch torch = torchGo.AddComponent<FVRTorch>();
torch.FireGO = fire;
torch.BurnDuration = 2f;
torch.DestructionDelay = 1f;
GameObject wick = Prefab("Wick", torchGo);
TorchTrigger trigger = wick.AddComponent<TorchTrigger>();
trigger.Torch = torch;
trigger.collider = wick.AddComponent<Collider>();
torchGo.SetActive(true);
wick.SendMessage("OnTriggerEnter", hand.gameObject.AddComponent<Collider>());
Report("5 trigger entered: fire lit " + fire.activeSelf + ", trigger collider enabled " + trigger.collider.enabled);
GameObject target = new GameObject("Target");
target.AddComponent<Rigidbody>();
target.AddComponent<Collider>();
DamageableTarget damageable = target.AddComponent<DamageableTarget>();
torchGo.SendMessage("OnCollisionEnter", new Collision { collider = target.GetComponent<Collider>(), contacts = new[] { new ContactPoint() } });
Run(1f);
Report("4 torch after 1 s: burning " + fire.activeSelf + ", volume " + fire.GetComponent<AudioSource>().volume.ToString("F2") + ", thermal damage dealt " + damageable.ThermalTaken);
Run(1.1f);
Report("4 torch after 2.1 s: burning " + fire.activeSelf + ", destroyed " + (torch == null));

// 6. Receiver snapshot.
var tracker = rifleGo.AddComponent<FirearmMagazineAddonStateTracker>();
tracker.CacheReceiverOriginalStates(rifle);
Report("6 receiver snapshot: magazine " + tracker.OriginalReceiverMagazine.name + ", magazine in audio kept " + (tracker.OriginalMagazineInAudio == magIn));

// 7. Fore magazine release: grab the front magazine and yank it 5 cm.
GameObject shotgunGo = Prefab("TwinMagShotgun");
FVRFireArm shotgun = shotgunGo.AddComponent<FVRFireArm>();
shotgun.Magazine = Prefab("MainMag", shotgunGo).AddComponent<FVRFireArmMagazine>();
FVRFireArmMagazine frontMag = Prefab("FrontMag", shotgunGo).AddComponent<FVRFireArmMagazine>();
shotgun.SecondaryMagazineSlots = new[] { new FVRFireArm.SecondaryMagazineSlot { Magazine = frontMag } };
ForeMagRelease foreRelease = Prefab("ForeRelease", shotgunGo).AddComponent<ForeMagRelease>();
shotgunGo.SetActive(true);
Run(0.02f);
hand.ForceSetInteractable(foreRelease);
foreRelease.BeginInteraction(hand);
hand.Input.Pos = new Vector3(0f, 0.03f, 0.04f);
Run(0.02f);
Report("7 fore release yank: hand holds " + hand.CurrentInteractable.name + ", main magazine still in " + (shotgun.Magazine != null));
frontMag.EndInteraction(hand);

// 8 and 9. Lever action: dust cover opens with the lever; the release puts the magazine in the hand.
GameObject leverGo = Prefab("LeverGun");
LeverActionFirearm lever = leverGo.AddComponent<LeverActionFirearm>();
FVRFireArmMagazine tube = Prefab("TubeMag", leverGo).AddComponent<FVRFireArmMagazine>();
lever.Magazine = tube;
LeverActionDustCover cover = leverGo.AddComponent<LeverActionDustCover>();
cover.LeverAction = lever;
cover.DustCoverGeo = Prefab("CoverGeo", leverGo).transform;
cover.OpenRot = 90f;
LeverActionMagRelease magRelease = Prefab("MagRelease", leverGo).AddComponent<LeverActionMagRelease>();
magRelease.LeverActionWeapon = lever;
magRelease.MagazineReleaseButton = Prefab("ReleaseButton", leverGo).transform;
leverGo.SetActive(true);
lever.m_curLeverPos = LeverActionFirearm.ZPos.Rear;
Run(0.2f);
Report("8 lever out of Forward: dust cover angle " + cover.DustCoverGeo.localEulerAngles.z.ToString("F0"));
hand.ForceSetInteractable(magRelease);
magRelease.BeginInteraction(hand);
hand.Input.TriggerDown = hand.Input.TriggerPressed = true;
Run(0.02f);
Report("9 magazine release: firearm magazine " + (lever.Magazine == null ? "none" : lever.Magazine.name) + ", hand holds " + hand.CurrentInteractable.name + ", button at " + magRelease.MagazineReleaseButton.localPosition);
hand.Input.TriggerPressed = false;
tube.EndInteraction(hand);

// 10. Mesh toggle: the modular workshop attaches the part, then swaps it away.
GameObject modularGo = Prefab("ModularRifle");
FVRFireArm modular = modularGo.AddComponent<FVRFireArm>();
GameObject sights = Prefab("IronSights", modularGo);
GameObject part = Prefab("OpticMount", modularGo);
part.AddComponent<ModularWeaponPart>();
ModularMeshToggleAddon addon = part.AddComponent<ModularMeshToggleAddon>();
addon.EnableDebugLogging = false;
addon.GameObjectsToDeactivate = new[] { "IronSights" };
// 11. Reload trigger well binder: the well binds to the rifle and overrides its round type.
GameObject wellGo = Prefab("Well", modularGo);
FVRFireArmReloadTriggerWell well = wellGo.AddComponent<FVRFireArmReloadTriggerWell>();
ModularReloadTriggerWellBinder binder = wellGo.AddComponent<ModularReloadTriggerWellBinder>();
binder.ChangesFireArmRoundType = true;
binder.CustomRoundType = (FireArmRoundType)5;
modularGo.SetActive(true);
((IPartFireArmRequirement)addon).FireArm = modular;
Report("10 part attached: iron sights active " + sights.activeSelf);
((IPartFireArmRequirement)addon).FireArm = null;
Report("10 part removed: iron sights active " + sights.activeSelf);
Report("11 bound: well firearm " + well.FireArm.name + ", round type " + (int)modular.RoundType);
binder.enabled = false;
Report("11 disabled: well firearm " + (well.FireArm == null ? "none" : well.FireArm.name) + ", round type " + (int)modular.RoundType);

// 12. Muzzle device monitor: the mount stops parenting, the device stays where it is.
GameObject mountGo = Prefab("MuzzleMount");
mountGo.transform.position = new Vector3(0f, 1f, 0f);
FVRFireArmAttachmentMount mount = mountGo.AddComponent<FVRFireArmAttachmentMount>();
mount.ParentToThis = true;
GameObject brake = Prefab("Brake", mountGo);
brake.transform.localPosition = new Vector3(0f, 0f, 0.3f);
brake.AddComponent<MuzzleDeviceParentMonitor>();
mountGo.SetActive(true);
Run(0.02f);
Report("12 mount parents to device " + mount.ParentToThis + ", device at " + brake.transform.position);

// 13 and 14. Suppressor: take over the old one on the object, then fire once with each branch.
GameObject canGo = Prefab("Can");
Suppressor oldCan = canGo.AddComponent<Suppressor>();
oldCan.AttachmentMounts = new[] { Prefab("CanMount", canGo).AddComponent<FVRFireArmAttachmentMount>() };
oldCan.AttachmentInterface = canGo.AddComponent<FVRFireArmAttachmentInterface>();
oldCan.Sensor = canGo.AddComponent<FVRFireArmAttachmentSensor>();
SuppressorAddSound can = canGo.AddComponent<SuppressorAddSound>();
canGo.SetActive(true);
can.CopySuppressor();
Report("14 copied: sensor points at the new suppressor " + (oldCan.Sensor.Attachment == can) + ", mounts taken over " + (can.AttachmentMounts == oldCan.AttachmentMounts));
can.OnShot(rifle, FVRTailSoundClass.Suppressed);
can.PlaysTail = false;
can.AudEvent_SoundToPlay = new AudioEvent();
can.AudEvent_SoundToPlay.Clips.Add(new AudioClip { name = "Thump" });
can.OnShot(new GameObject("UnderLauncher").AddComponent<AttachableFirearm>(), FVRTailSoundClass.Suppressed);
Report("13 shots handled: " + Debug.Lines.Count(l => l.StartsWith("[suppressor]")));
