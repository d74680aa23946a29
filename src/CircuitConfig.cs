/*
 * Component holding a circuit's lap count, set in the inspector.
 */
using UnityEngine;

public class CircuitConfig : MonoBehaviour
{
    public int Laps;
}
