using System.Collections;
using UnityEngine;

/// <summary>
/// The component that the engine calls. It holds the worker and runs its coroutines on the
/// "Patch Controller" object.
/// </summary>
public class PatchBehaviour : MonoBehaviour
{
    /// <summary>
    /// #네이티브 작업자
    /// </summary>
    public static PatchWorker _worker;

    public static void StartPreupdater(IEnumerator routine)
    {
        var controller = GameObject.Find(PatchWorker.ControllerName);

        // The controller is made on first use when the scene has none.
        if (controller == null) controller = new GameObject(PatchWorker.ControllerName);

        var behaviour = controller.GetComponent<PatchBehaviour>();

        if (behaviour == null) behaviour = controller.AddComponent<PatchBehaviour>();

        behaviour.StartCoroutine(routine);
    }
}
