/*
 * Two inspector-filled components: one gathers a biker's body, wheel, renderers, material, shadow,
 * mounts and exhaust emitters, and the other, a ScreenContext, holds bike and rider models.
 */
using UnityEngine;

using App2;

namespace App.RaceResults
{
    [AddComponentMenu("Biker/Biker Setup")]
    public class BikerVisualSetup : MonoBehaviour
    {
        public Transform BodyRoot;
        public Transform WheelRoot;
        public Renderer[] BodyRenderers;
        public Material BodyMaterial;
        public GameObject ShadowObject;
        public Transform ExhaustMount;
        public Transform FrontMount;
        public ParticleEmitter[] ExhaustEmitters;
    }

    public class BikerPrefabs : ScreenContext
    {
        public GameObject BikeModel;

        public GameObject RiderModel;

        public BikerPrefabs()
        {

        }
    }
}
