/*
 * While this modular part is attached, it hides parts of the firearm that holds it and restores
 * them on removal. Assigning a firearm to FireArm looks up each listed name in that firearm's
 * hierarchy. It deactivates matching GameObjects or disables matching Renderers, and records only
 * the items it actually switched off. Assigning null switches exactly those recorded items back on
 * and empties the records. The property setter is the only entry point, so hiding and restoring
 * happen purely through assignment.
 */
using UnityEngine;
using System.Collections.Generic;
using ModularWorkshop;

/// <summary>
/// Hides or deactivates named parts of the parent firearm while this modular weapon part is attached, and restores them when it is removed.
/// </summary>
[RequireComponent(typeof(ModularWeaponPart))]
public class ModularMeshToggleAddon : MonoBehaviour, IPartFireArmRequirement
{
    public FistVR.FVRFireArm FireArm
    {
        get { return _mainFireArm; }
        set
        {
            // Assigning a second firearm without a null in between appends to the same lists. A
            // later null then restores items from both firearms.
            if (value != null)
            {
                _mainFireArm = value;
                if (EnableDebugLogging)
                {
                    Debug.Log($"[ModularMeshToggleAddon] Equipping - Target Firearm: {value.name}");
                }

                // Deactivate GameObjects
                if (GameObjectsToDeactivate != null)
                {
                    for (int i = 0; i < GameObjectsToDeactivate.Length; i++)
                    {
                        string targetName = GameObjectsToDeactivate[i];
                        if (string.IsNullOrEmpty(targetName)) continue;

                        // The search includes the firearm's root transform, and only the first
                        // match is used, so a duplicate name elsewhere in the hierarchy is left
                        // alone.
                        Transform target = FindChildRecursive(value.transform, targetName);
                        if (target != null)
                        {
                            // Only objects that are active now are recorded. A part that was
                            // already inactive, for example, stays inactive after this addon is
                            // removed, because restore only reactivates what is in the list.
                            if (target.gameObject.activeSelf)
                            {
                                target.gameObject.SetActive(false);
                                _deactivatedObjects.Add(target.gameObject);
                                if (EnableDebugLogging)
                                {
                                    Debug.Log($"[ModularMeshToggleAddon] Equipping - Deactivated GameObject: {targetName}");
                                }
                            }
                        }
                        else if (EnableDebugLogging)
                        {
                            Debug.LogWarning($"[ModularMeshToggleAddon] Equipping - Could not find GameObject target: {targetName}");
                        }
                    }
                }

                // Hide Meshes
                if (MeshesToHideOnly != null)
                {
                    for (int i = 0; i < MeshesToHideOnly.Length; i++)
                    {
                        string meshName = MeshesToHideOnly[i];
                        if (string.IsNullOrEmpty(meshName)) continue;

                        Transform target = FindChildRecursive(value.transform, meshName);
                        if (target != null)
                        {
                            // GetComponent looks only at the named object itself, so a Renderer on
                            // one of its children is not found, and a warning is logged.
                            Renderer renderer = target.GetComponent<Renderer>();
                            if (renderer != null)
                            {
                                // As with GameObjects, an already disabled Renderer is not
                                // recorded, so restore will not turn it on.
                                if (renderer.enabled)
                                {
                                    renderer.enabled = false;
                                    _hiddenRenderers.Add(renderer);
                                    if (EnableDebugLogging)
                                    {
                                        Debug.Log($"[ModularMeshToggleAddon] Equipping - Hidden Renderer: {meshName}");
                                    }
                                }
                            }
                            else if (EnableDebugLogging)
                            {
                                Debug.LogWarning($"[ModularMeshToggleAddon] Equipping - Target '{meshName}' does not have a Renderer component.");
                            }
                        }
                        else if (EnableDebugLogging)
                        {
                            Debug.LogWarning($"[ModularMeshToggleAddon] Equipping - Could not find Mesh target: {meshName}");
                        }
                    }
                }
            }
            else
            {
                // Restore original state
                if (EnableDebugLogging)
                {
                    Debug.Log("[ModularMeshToggleAddon] Swapping away - Restoring cached meshes/GameObjects.");
                }

                // When no firearm was assigned, the lists are left untouched and only the
                // reference is cleared.
                if (_mainFireArm != null)
                {
                    // Restore GameObjects
                    for (int i = 0; i < _deactivatedObjects.Count; i++)
                    {
                        // Unity's null check also skips objects destroyed since they were hidden.
                        if (_deactivatedObjects[i] != null)
                        {
                            _deactivatedObjects[i].SetActive(true);
                        }
                    }
                    _deactivatedObjects.Clear();

                    // Restore Renderers
                    for (int i = 0; i < _hiddenRenderers.Count; i++)
                    {
                        if (_hiddenRenderers[i] != null)
                        {
                            _hiddenRenderers[i].enabled = true;
                        }
                    }
                    _hiddenRenderers.Clear();
                }

                _mainFireArm = null;
            }
        }
    }

    [Header("Mesh/GameObject Hiding Settings")]
    [Tooltip("List of exact GameObject names in the parent firearm hierarchy to completely deactivate (hides visuals and disables physics).")]
    public string[] GameObjectsToDeactivate;
    [Tooltip("List of exact GameObject names in the parent firearm hierarchy to only hide (disables visual mesh but keeps physics grip colliders active).")]
    public string[] MeshesToHideOnly;

    /// <summary>
    /// Both lists belong to this instance and hold exactly what it changed. They are the only
    /// record used for restoring, so clearing them early would leave the firearm's parts hidden.
    /// </summary>
    private FistVR.FVRFireArm _mainFireArm;
    private List<GameObject> _deactivatedObjects = new List<GameObject>();
    private List<Renderer> _hiddenRenderers = new List<Renderer>();

    [Header("Debug Settings")]
    [Tooltip("Enable detailed console logs to track component auto-detection and linking.")]
    public bool EnableDebugLogging = true;

    /// <summary>
    /// Depth-first search that checks the node before its children and visits children in index
    /// order. It returns the first transform whose name matches exactly, or null.
    /// </summary>
    private Transform FindChildRecursive(Transform parent, string name)
    {
        if (parent.name == name) return parent;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform result = FindChildRecursive(parent.GetChild(i), name);
            if (result != null) return result;
        }
        return null;
    }
}
