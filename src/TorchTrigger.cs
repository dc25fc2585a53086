/*
 * Any collider entering this trigger disables it, moves it to the NoCol layer and ignites the
 * torch.
 */
using UnityEngine;

public class TorchTrigger : MonoBehaviour
{
    public FVRTorch Torch;
	public Collider collider;

	void OnTriggerEnter(Collider col)
	{
        collider.enabled = false;
		collider.gameObject.layer = LayerMask.NameToLayer("NoCol");
		Torch.Ignite();

	}
}
