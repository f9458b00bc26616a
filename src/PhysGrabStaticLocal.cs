/*
 * Harmony prefixes on StaticGrabObject's grab start and grab end raise the UnityEvents of a
 * PhysGrabStaticLocal on the same object. Level objects can react to being grabbed and let go
 * without their own patches.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;

namespace PhysicalLobby;

public class PhysGrabStaticLocal : MonoBehaviour
{
    public UnityEvent? grabEvent;
    public UnityEvent? releaseEvent;

    [HarmonyPatch(typeof(StaticGrabObject), "GrabEnded")]
    [HarmonyPrefix]
    public static void GrabEndedHook(StaticGrabObject __instance)
    {
        // Prefixes run before the original changes grabbed, so this fires only when the object
        // really was grabbed and a repeated end call is ignored.
        if (!__instance.grabbed)
            return;

        var instance = __instance.GetComponent<PhysGrabStaticLocal>();
        if (!instance)
            return;

        instance.releaseEvent?.Invoke();
    }

    [HarmonyPatch(typeof(StaticGrabObject), "GrabStarted")]
    [HarmonyPrefix]
    public static void GrabStartedHook(StaticGrabObject __instance)
    {
        // Same guard in reverse: the grab event fires only on the first grab, not while already
        // held.
        if (__instance.grabbed)
            return;

        var instance = __instance.GetComponent<PhysGrabStaticLocal>();
        if (!instance)
            return;

        instance.grabEvent?.Invoke();
    }
}
