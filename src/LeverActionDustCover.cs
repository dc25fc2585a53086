/*
 * Animates a dust cover on a lever-action firearm by rotating it about its local Z axis. The cover
 * opens when the player uses it while it is closed, or when the lever leaves its forward position.
 * It closes only by hand. Open and Close set a target angle and a speed and play the first clip of
 * their audio event, and FVRUpdate moves the current angle toward that target every frame.
 */
using FistVR;
using UnityEngine;

public class LeverActionDustCover : FVRInteractiveObject
{
    public LeverActionFirearm LeverAction;

    public Transform DustCoverGeo;
    public float OpenRot;
    public float ClosedRot;
    public float RotSpeed = 360;

    private bool m_isOpen;

    private float m_curRot;
    private float m_tarRot;

    public AudioEvent AudEvent_CoverOpen;
    public AudioEvent AudEvent_CoverClose;

    public override void Awake()
    {
        base.Awake();
        m_curRot = ClosedRot;
        m_tarRot = ClosedRot;
        m_isOpen = false;
        if(DustCoverGeo != null) DustCoverGeo.localEulerAngles = new Vector3(0, 0, ClosedRot);
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        ToggleDustCoverState();
    }

    private void ToggleDustCoverState()
    {
        if(m_isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // If the lever is moved out of its forward position, open the dust cover
        if(!m_isOpen && LeverAction != null && LeverAction.m_curLeverPos != LeverActionFirearm.ZPos.Forward)
        {
            Open();
        }

        // MoveTowards never overshoots. For example, at 1900 degrees per second and 0.011 s per
        // frame, the cover turns about 20.9 degrees per frame until it reaches the target.
        if (Mathf.Abs(m_tarRot - m_curRot) > 0.01f)
        {
            m_curRot = Mathf.MoveTowards(m_curRot, m_tarRot, Time.deltaTime * RotSpeed);
            if(DustCoverGeo != null) DustCoverGeo.localEulerAngles = new Vector3(0, 0, m_curRot);
        }
    }

    private void Open()
    {
        if (!m_isOpen)
        {
            m_isOpen = true;
            m_tarRot = OpenRot;
            // Open and Close overwrite RotSpeed, so the inspector value applies only before the
            // first toggle.
            RotSpeed = 1900;

            if (AudEvent_CoverOpen != null && AudEvent_CoverOpen.Clips.Count > 0)
            {
                AudioSource.PlayClipAtPoint(AudEvent_CoverOpen.Clips[0], transform.position, AudEvent_CoverOpen.VolumeRange.x);
            }
        }
    }

    private void Close()
    {
        if (m_isOpen)
        {
            m_isOpen = false;
            m_tarRot = ClosedRot;
            RotSpeed = 800;

            if (AudEvent_CoverClose != null && AudEvent_CoverClose.Clips.Count > 0)
            {
                AudioSource.PlayClipAtPoint(AudEvent_CoverClose.Clips[0], transform.position, AudEvent_CoverClose.VolumeRange.x);
            }
        }
    }
}
