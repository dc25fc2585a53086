using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part: objects are built inactive, as a prefab is loaded, and woken by SetActive(true).
/// </summary>
static class Host
{
    public static GameObject Make(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent.transform);
        return go;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Step(1f / 90f);
    }
}
