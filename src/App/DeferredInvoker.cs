using System;
using System.Collections;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Runs an action in the next frame, outside the call that asks for it (e.g. a button
    /// callback). Nothing runs when the owner is destroyed first.
    /// </summary>
    public static class DeferredInvoker
    {
        public static void A(MonoBehaviour owner, Action action)
        {
            owner.StartCoroutine(RunNextFrame(action));
        }

        private static IEnumerator RunNextFrame(Action action)
        {
            yield return null;
            action();
        }
    }
}
