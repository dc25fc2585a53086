/*
 * Stand-in for the game the scripts of src/ are loaded into; the game itself is not here. It holds
 * only the types and members src/ uses, doing the work their callers rely on: hands with settable
 * input whose Down edges last one frame, interactive objects that know which hand holds them and
 * get FVRUpdate and UpdateInteraction each frame, magazines that count rounds, firearms that eject
 * them, and the game manager GM with the player, movement, options and scene settings. Sounds the
 * game would play are printed through Debug.Log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FistVR
{
    /// <summary>
    /// These three enums declare no members here, unlike the game's own. A cast such as
    /// (FireArmRoundType)5 still gives a usable value, since any integer of the underlying type
    /// converts to an enum.
    /// </summary>
    public enum FireArmMagazineType { }

    public enum FireArmClipType { }

    public enum FireArmRoundType { }

    public enum FirearmAudioEventType { MagazineEjectRound }

    public enum FVRTailSoundClass { Suppressed }

    public enum FVRSoundEnvironment { Reverb_detailed }

    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public Vector2 VolumeRange = new Vector2(1f, 1f);

        public override string ToString() { return string.Join(", ", Clips.Select(c => c.name)); }
    }

    public class FVRFirearmAudioSet : ScriptableObject
    {
        public AudioEvent BoltRelease, BoltSlideBack, BoltSlideForward, BoltSlideBackHeld, BoltSlideBackLocked, BreachOpen,
            BreachClose, CatchOnSear, ChamberManual, FireSelector, HammerHit, HandleBack, HandleBackEmpty, HandleForward,
            HandleForwardEmpty, HandleUp, HandleDown, HandleGrab, Prefire, Safety, TriggerReset, TopCoverRelease, TopCoverUp,
            TopCoverDown, StockOpen, StockClosed, BipodOpen, BipodClosed, BeltGrab, BeltRelease, BeltSeat, BeltSettle,
            MagazineIn, MagazineOut;
    }

    public class FVRFireArmRecoilProfile : ScriptableObject { }

    public class FVRFirearmBeltDisplayData : MonoBehaviour { }

    public class HandInput
    {
        public bool TriggerDown, TriggerPressed, TouchpadDown, TouchpadPressed, TouchpadEastDown;
        public bool AXButtonDown, AXButtonPressed, BYButtonDown, BYButtonPressed;
        public Vector2 TouchpadAxes;
        public Vector3 Pos, VelLinearLocal;
    }

    public class HandBuzzer
    {
        public string Buzz_BeginInteraction = "begin interaction";
    }

    /// <summary>
    /// A player's hand. The host sets Input; the Down edges are cleared at the end of each frame.
    /// </summary>
    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public HandBuzzer Buzzer = new HandBuzzer();
        public bool IsInStreamlinedMode;
        public FVRViveHand OtherHand;
        public FVRInteractiveObject CurrentInteractable;

        public void Buzz(string buzz) { Debug.Log("[hand] " + name + " buzz: " + buzz); }

        public void HandMadeGrabReleaseSound() { Debug.Log("[audio] " + name + " grab release"); }

        public void ForceSetInteractable(FVRInteractiveObject interactable) { CurrentInteractable = interactable; }

        public void EndInteractionIfHeld(FVRInteractiveObject interactable)
        {
            if (CurrentInteractable == interactable) CurrentInteractable = null;
        }

        private void LateUpdate()
        {
            Input.TriggerDown = Input.TouchpadDown = Input.TouchpadEastDown = Input.AXButtonDown = Input.BYButtonDown = false;
        }
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool IsSimpleInteract;
        public bool IsHeld;
        public FVRViveHand m_hand;

        /// <summary>
        /// Each frame after Update: FVRUpdate of every interactive object, then UpdateInteraction of what each hand holds.
        /// </summary>
        static FVRInteractiveObject()
        {
            Engine.AfterUpdate += () =>
            {
                foreach (FVRInteractiveObject o in FindObjectsOfType<FVRInteractiveObject>()) if (o.isActiveAndEnabled) o.FVRUpdate();
                foreach (FVRViveHand hand in FindObjectsOfType<FVRViveHand>())
                {
                    FVRInteractiveObject held = hand.CurrentInteractable;
                    if (held != null && held.m_hand == hand) held.UpdateInteraction(hand);
                }
            };
        }

        public virtual void Awake() { }

        public virtual void Start() { }

        public virtual void FVRUpdate() { }

        public virtual bool IsInteractable() { return true; }

        public virtual void SimpleInteraction(FVRViveHand hand) { }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
            IsHeld = true;
        }

        public virtual void UpdateInteraction(FVRViveHand hand) { }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            m_hand = null;
            IsHeld = false;
        }

        public void ForceBreakInteraction()
        {
            if (m_hand == null) return;
            FVRViveHand hand = m_hand;
            hand.EndInteractionIfHeld(this);
            EndInteraction(hand);
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum InterpStyle { Translate, Rotation }

        public Rigidbody RootRigidbody;
        public bool IsAltHeld;

        public override void Awake()
        {
            base.Awake();
            RootRigidbody = GetComponent<Rigidbody>();
        }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public int IFF;

        public void SetIFF(int iff) { IFF = iff; }
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public int m_numRounds;
        public GameObject RoundPrefab;

        public bool HasARound() { return m_numRounds > 0; }

        /// <summary>
        /// Takes one round out and returns the prefab to spawn it from, or null when empty.
        /// </summary>
        public GameObject RemoveRound(bool b)
        {
            if (!HasARound()) return null;
            m_numRounds--;
            return RoundPrefab;
        }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public bool IsFull;
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public class SecondaryMagazineSlot
        {
            public FVRFireArmMagazine Magazine;
            public float m_ejectDelay;
        }

        public FVRFirearmAudioSet AudioClipSet;
        public bool UsesMagazines, UsesClips, UsesTopCover, IsTopCoverUp, UsesBelts, RequiresBoltBackToSeatBelt;
        public FireArmMagazineType MagazineType;
        public FireArmClipType ClipType;
        public FireArmRoundType RoundType;
        public Transform MagazineMountPos, MagazineEjectPos, ClipMountPos, ClipEjectPos, BeltBoxMountPos, BeltBoxEjectPos;
        public GameObject ClipTrigger;
        public FVRFirearmBeltDisplayData BeltDD;
        public FVRFireArmRecoilProfile RecoilProfile, RecoilProfileStocked;
        public bool UsesStockedRecoilProfile;
        public FVRFireArmMagazine Magazine;
        public SecondaryMagazineSlot[] SecondaryMagazineSlots;

        /// <summary>
        /// Takes the seated magazine out of the firearm, leaving it where it is in the world.
        /// </summary>
        public void EjectMag(bool PhysicalRelease)
        {
            if (Magazine == null) return;
            Magazine.transform.SetParent(null);
            Magazine = null;
        }

        public void EjectSecondaryMagFromSlot(int slotIndex, bool PhysicalRelease)
        {
            SecondaryMagazineSlot slot = SecondaryMagazineSlots[slotIndex];
            if (slot.Magazine == null) return;
            slot.Magazine.transform.SetParent(null);
            slot.Magazine = null;
        }

        public void PlayAudioAsHandling(AudioEvent ev, Vector3 pos) { Debug.Log("[audio] " + name + " handling: " + ev + " at " + pos); }

        public void PlayAudioEvent(FirearmAudioEventType eType, float pitchmod) { Debug.Log("[audio] " + name + " event: " + eType); }

        public void PlayShotTail(FVRTailSoundClass tailClass, FVRSoundEnvironment env, float globalLoudnessMultiplier)
        {
            Debug.Log("[audio] " + name + " shot tail: " + tailClass + ", " + env);
        }
    }

    public class AttachableFirearm : MonoBehaviour
    {
        public FVRFirearmAudioSet AudioClipSet;

        public void PlayAudioAsHandling(AudioEvent ev, Vector3 pos) { Debug.Log("[audio] " + name + " handling: " + ev + " at " + pos); }

        public void PlayShotTail(FVRTailSoundClass tailClass, FVRSoundEnvironment env, float globalLoudnessMultiplier)
        {
            Debug.Log("[audio] " + name + " shot tail: " + tailClass + ", " + env);
        }
    }

    public class BoltActionRifle_Handle : FVRInteractiveObject
    {
        public enum BoltActionHandleState { Forward, Mid, Rear }
    }

    public class BoltActionRifle : FVRFireArm
    {
        public BoltActionRifle_Handle.BoltActionHandleState CurBoltHandleState;
        public FVRFireArmChamber Chamber;
        public Transform EjectionPos;
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Locked, Rear }

        public BoltPos CurPos;
        public float Speed_Rearward;
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public ClosedBolt Bolt;
    }

    public class LeverActionFirearm : FVRFireArm
    {
        public enum ZPos { Forward, Middle, Rear }

        public ZPos m_curLeverPos;
    }

    public class FVRFireArmReloadTriggerWell : MonoBehaviour
    {
        public FVRFireArm FireArm;
        public AttachableFirearm AFireArm;
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public FVRPhysicalObject MyObject;
        public FVRPhysicalObject Parent;
        public bool ParentToThis;
    }

    public class FVRFireArmAttachmentInterface : FVRInteractiveObject
    {
        public FVRFireArmAttachment Attachment;
    }

    public class FVRFireArmAttachmentSensor : MonoBehaviour
    {
        public FVRFireArmAttachment Attachment;
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        public FVRFireArmAttachmentMount[] AttachmentMounts;
        public FVRFireArmAttachmentInterface AttachmentInterface;
        public FVRFireArmAttachmentSensor Sensor;
    }

    public class MuzzleDevice : FVRFireArmAttachment { }

    public class Suppressor : MuzzleDevice
    {
        public virtual void OnShot(FVRFireArm f, FVRTailSoundClass tailClass) { Debug.Log("[suppressor] " + name + " handles the shot of " + f.name); }

        public virtual void OnShot(AttachableFirearm f, FVRTailSoundClass tailClass) { Debug.Log("[suppressor] " + name + " handles the shot of " + f.name); }
    }

    public class Damage
    {
        public float Dam_Thermal, Dam_TotalEnergetic;
        public Vector3 point, hitNormal, strikeDir;
    }

    public interface IFVRDamageable
    {
        void Damage(Damage dam);
    }

    /// <summary>
    /// A damageable object of the game, such as a target; it prints what it takes.
    /// </summary>
    public class DamageableTarget : MonoBehaviour, IFVRDamageable
    {
        public float ThermalTaken;

        public void Damage(Damage dam)
        {
            ThermalTaken += dam.Dam_Thermal;
            Debug.Log("[damage] " + name + " takes " + dam.Dam_Thermal + " thermal at " + dam.point);
        }
    }

    public class AIEntity { }

    public class FVRPlayerBody
    {
        public int PlayerIFF;
        public AIEntity[] PlayerEntities = { new AIEntity() };

        public int GetPlayerIFF() { return PlayerIFF; }
    }

    public class FVRMovementManager
    {
        public Vector3 Velocity;

        public Vector3 GetFilteredVel() { return Velocity; }
    }

    public class QuickbeltOptions
    {
        public enum BoltActionMode { Quickbolting, Slidebolting }

        public BoltActionMode BoltActionModeSetting;
    }

    public class GameOptions
    {
        public QuickbeltOptions QuickbeltOptions = new QuickbeltOptions();
    }

    public class FVRSceneSettings
    {
        public void OnPerceiveableSound(float loudness, float maxDistanceHeard, Vector3 pos, int iff, AIEntity entity)
        {
            Debug.Log("[sound] perceivable " + loudness + " dB up to " + maxDistanceHeard + " m at " + pos + ", IFF " + iff);
        }
    }

    /// <summary>
    /// The game manager: the current player, movement, options and scene.
    /// </summary>
    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody = new FVRPlayerBody();
        public static FVRMovementManager CurrentMovementManager = new FVRMovementManager();
        public static GameOptions Options = new GameOptions();
        public static FVRSceneSettings CurrentSceneSettings = new FVRSceneSettings();
    }
}
