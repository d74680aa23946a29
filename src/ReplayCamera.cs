using UnityEngine;

/// <summary>
/// Parent of a track's replay camera segments (ReplaySegment children).
/// </summary>
[AddComponentMenu("Replay/Replay Camera")]
public class ReplayCamera : MonoBehaviour
{
    /// <summary>Whether the child segments draw their sensor boxes as gizmos.</summary>
    public bool ShowSegments = true;
}
