/*
 * A prop torch that stays dark until Ignite, then burns for BurnDuration seconds while its fire
 * audio fades, and goes out for good. While burning, collisions with damageables that have a
 * rigidbody deal thermal damage. After burnout it destroys itself once left unheld for
 * DestructionDelay seconds; holding it refills that countdown.
 */
using UnityEngine;
using FistVR;

public class FVRTorch : FVRPhysicalObject
{
    public GameObject FireGO;
    /// <summary>
    /// Switched on with the fire but not switched off when it dies out.
    /// </summary>
    public GameObject LinkedObject; 

    private float m_burnTimer = 0f;
    private float m_unheldTimer = 0f;

    public float BurnDuration = 120f; 
    public float DestructionDelay = 5f; 

    public AudioSource fireAud;
    private bool m_isBurning = false;
    private bool m_hasBeenLit = false;
    private bool m_canDestroy = false;

    public override void Awake()
    {
        base.Awake();
        if (FireGO != null)
        {
            // When FireGO is set, its AudioSource replaces whatever was assigned in the inspector.
            fireAud = FireGO.GetComponent<AudioSource>();
            FireGO.SetActive(false);
        }
        if (LinkedObject != null)
        {
            LinkedObject.SetActive(false);
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (m_isBurning)
        {
            m_burnTimer -= Time.deltaTime;

            if (fireAud != null)
            {
                // Each frame keeps about 1 - deltaTime/BurnDuration of the volume, leaving roughly
                // 37% (1/e) at burnout regardless of frame rate.
                fireAud.volume = Mathf.Lerp(fireAud.volume, 0f, Time.deltaTime / BurnDuration);
            }

            if (m_burnTimer <= 0f)
            {
                StopBurning();
            }
        }

        // If never held, the timer is still 0, so destruction happens on the first unheld frame
        // after burnout.
        if (m_canDestroy && !IsHeld)
        {
            m_unheldTimer -= Time.deltaTime;
            if (m_unheldTimer <= 0f)
            {
                Destroy(gameObject);
            }
        }
        else if (IsHeld)
        {
            m_unheldTimer = DestructionDelay;
        }
    }

    public void Ignite()
    {
        // Latches once, so a burnt-out torch cannot be relit.
        if (!m_hasBeenLit)
        {
            m_hasBeenLit = true;
            m_isBurning = true;
            m_burnTimer = BurnDuration;

            if (FireGO != null) FireGO.SetActive(true);
            if (fireAud != null) fireAud.Play();
            if (LinkedObject != null) LinkedObject.SetActive(true);
        }
    }

    private void StopBurning()
    {
        m_isBurning = false;
        m_canDestroy = true;

        if (FireGO != null) FireGO.SetActive(false);
        if (fireAud != null) fireAud.Stop();
        Debug.Log("Torch fire has died out.");
    }

    void OnCollisionEnter(Collision col)
    {
        if (m_hasBeenLit && m_isBurning && col.collider.attachedRigidbody != null)
        {
            // Checks the hit collider first, then its rigidbody, and deals a fixed 50 thermal at
            // the first contact point.
            IFVRDamageable damageable = col.collider.GetComponent<IFVRDamageable>()
                                        ?? col.collider.attachedRigidbody.GetComponent<IFVRDamageable>();
            if (damageable != null)
            {
                damageable.Damage(new Damage
                {
                    Dam_Thermal = 50f,
                    Dam_TotalEnergetic = 50f,
                    point = col.contacts[0].point,
                    hitNormal = col.contacts[0].normal,
                    strikeDir = transform.forward
                });
            }
        }
    }
}
