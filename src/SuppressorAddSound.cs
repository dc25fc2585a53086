/*
 * Changes what a suppressor does on each shot, for both a full firearm and an attachable one. It
 * either plays the firearm's suppressed tail and reports a perceivable sound at the muzzle for the
 * player's IFF, or plays AudEvent_SoundToPlay there, then runs the base suppressor handling. An
 * editor context-menu action takes over another Suppressor on the same object: it points that
 * one's mounts and attachment links at this component, then copies component data between the two.
 */
using System.Linq;
using UnityEngine;
using FistVR;
using OpenScripts2;
public class SuppressorAddSound : Suppressor
{
    public AudioEvent AudEvent_SoundToPlay;
    /// <summary>
    /// Picks the branch in both OnShot overloads. It is true by default.
    /// </summary>
    public bool PlaysTail = true;

    public override void OnShot(FVRFireArm f, FVRTailSoundClass tailClass)
    {
        if (PlaysTail)
        {
            f.PlayShotTail(FVRTailSoundClass.Suppressed, FVRSoundEnvironment.Reverb_detailed, 1);
            int playerIFF = GM.CurrentPlayerBody.GetPlayerIFF();
            // The sound is credited to the player's IFF and first player entity, and placed at
            // this component's position rather than the firearm's.
            GM.CurrentSceneSettings.OnPerceiveableSound(200, 80, this.transform.position, playerIFF, GM.CurrentPlayerBody.PlayerEntities[0]);
        }
        else
        {
            f.PlayAudioAsHandling(AudEvent_SoundToPlay, this.transform.position);
        }
        // Base handling runs after either branch, so the usual suppressor behavior still follows
        // the custom sound.
        base.OnShot(f, tailClass);
    }

    public override void OnShot(AttachableFirearm f, FVRTailSoundClass tailClass)
    {
        if (PlaysTail)
        {
            f.PlayShotTail(FVRTailSoundClass.Suppressed, FVRSoundEnvironment.Reverb_detailed, 1);
            int playerIFF = GM.CurrentPlayerBody.GetPlayerIFF();
            GM.CurrentSceneSettings.OnPerceiveableSound(200, 80, this.transform.position, playerIFF, GM.CurrentPlayerBody.PlayerEntities[0]);
        }
        else
        {
            f.PlayAudioAsHandling(AudEvent_SoundToPlay, this.transform.position);
        }
        base.OnShot(f, tailClass);
    }

    [ContextMenu("Copy Suppressor")]
    public void CopySuppressor()
    {
        Suppressor[] AllSuppressors = GetComponents<Suppressor>();
        // Single throws if the object has no other Suppressor or more than one, so this needs
        // exactly one.
        Suppressor OtherSuppressor = AllSuppressors.Single(s => s != this);
        FVRFireArmAttachmentMount[] AttachmentMounts = OtherSuppressor.AttachmentMounts;
        foreach (FVRFireArmAttachmentMount attachmentMount in AttachmentMounts)
        {
            attachmentMount.MyObject = this;
            attachmentMount.Parent = this;
        }

        OtherSuppressor.AttachmentInterface.Attachment = this;
        OtherSuppressor.Sensor.Attachment = this;

        UniversalCopy.CopyComponent<Suppressor>(this, OtherSuppressor);
    }

}
