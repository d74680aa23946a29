/*
 * Inspector references for a biker: camera target, mount point, sound transforms, shadow blob
 * caster, suspension nodes and wheel axes.
 */
using UnityEngine;

[AddComponentMenu("Biker/Biker Base Setup")]
public class BikerBaseSetup : MonoBehaviour
{
	public Transform CamTarget;
	public Transform MountPoint;

	public Transform SoundCrashing;
	public Transform SoundLanding;
	public Transform SoundBike;

    public ShadowBlobCaster mShadowBlobCaster;

    public Transform FrontSuspensionNode;
	public Transform BackSuspensionNode;
	public Transform FrontWheelAxis;
	public Transform BackWheelAxis;
}
