/*
 * Draws a blob shadow as a six-vertex decal registered with a scene DecalMesh named "ShadowBlobs
 * (DecalMesh)", reshaped each update into a strip between two points. In automatic mode,
 * LateUpdate casts a ray straight down from Source against colliders supplied by SetTrackObjects
 * and centres the strip on the hit. In ManualMode, SetSegment or UpdateSegment records current and
 * previous contact points and side normals, and ApplyManualFade interpolates between them. Both
 * paths end in setVertexPositions. That method shrinks and fades the strip with height, then
 * shifts it along the directional light. Start caches the renderer and light; neither path draws
 * before that.
 */
using System;
using UnityEngine;
using ClientUpdate;
using App.Hud;
using Core;
using System.Collections.Generic;
public class ShadowBlobCaster : MonoBehaviour {
    /// <summary>
    /// Selects the ApplyManualFade path; LateUpdate returns early while this is set.
    /// </summary>
    public bool ManualMode;
    public Transform Source;
    public float offsetz = 0.1f;
    public float offsetX = 0.1f;
   
    /// <summary>
    /// Height at which the shadow width reaches zero and the height fade bottoms out.
    /// </summary>
    private const float HeadLength = 7f;
    public float DistanceMin = 0.7f;
    /// <summary>
    /// Material alpha is scaled by 178/255 while the source is within DistanceMin of the ground;
    /// for example, alpha 255 becomes 178.
    /// </summary>
    private const byte AlphaBackup = 178;
    private const float LeftLength = 0.4f;
    public Vector3 mShadowYOffset = new Vector3(0f, 0.1f, 0f);
    private const float RightOffset = 0.1f;
    /// <summary>
    /// Current and previous head lengths, interpolated by ApplyManualFade.
    /// </summary>
    private float mHeadLength;
    private float mPreviousHeadLength;
    /// <summary>
    /// Set by each segment call. When false, setVertexPositions still hides the own renderer but
    /// leaves the decal vertices as they are.
    /// </summary>
    private bool mShouldUpdate;
    private GameObject DirLigh;
    private DecalMesh mShadowDecalMesh;
    private TrailBase mShadowEnMeshDecaler;
    private CameraControl mTail = new CameraControl(true);
    private Renderer mThisRenderer;
    /// <summary>
    /// Backwards points come from oldState and forward points from newState; each has a previous
    /// copy for interpolation.
    /// </summary>
    private Vector3D mTrailBehindBackwards = Vector3D.zero;
    private Vector3D mTrailBehindBackwardsPrev = Vector3D.zero;
    private Vector3D mTrailBehindForward = Vector3D.zero;
    private Vector3D mTrailBehindForwardPrev = Vector3D.zero;
    /// <summary>
    /// Side directions at each end, as normal × direction. UpdateSegment normalizes them;
    /// SetSegment stores the raw cross products.
    /// </summary>
    private Vector3 normal = Vector3.zero;
    private Vector3 normalBackwards = Vector3.zero;
    /// <summary>
    /// Offset from the new contact point to the old one, updated only when both are grounded.
    /// LateUpdate centres the strip on the ray hit with this length.
    /// </summary>
    private Vector3D diff = Vector3D.zero;

    public void OnEnable() {
        // Rebuilds the decal after OnDisable released it.
        init();
    }

    public void OnDisable() {
        if (mShadowDecalMesh == null) {
            return;
        }
        // The decal is released and nulled, so the next OnEnable builds a fresh one.
        mShadowDecalMesh.unRegister(mShadowEnMeshDecaler);
        mShadowEnMeshDecaler = null;
    }

    private void init() {
        if (mShadowEnMeshDecaler != null) {
            return;
        }
        // Guarded so that repeated calls keep a single decal.
        mShadowEnMeshDecaler = new TrailBase(6, 4, false, true, true, false);
        mShadowEnMeshDecaler.setQuad(3, 1, 0);
        mShadowEnMeshDecaler.setQuad(0, 2, 3);
        mShadowEnMeshDecaler.setQuad(4, 5, 3);
        mShadowEnMeshDecaler.setQuad(4, 3, 2);
        // Vertices form pairs at u 0, 0.5 and 1, with v 0 for even and v 1 for odd indices.
        // setVertexPositions overwrites the positions later.
        mShadowEnMeshDecaler.setVertex(new Vector3(-offsetX, 0f, offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(0f, 0f), null);
        mShadowEnMeshDecaler.setVertex(new Vector3(-offsetX, 0f, -offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(0f, 1f), null);
        mShadowEnMeshDecaler.setVertex(new Vector3(offsetX, 0f, offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(0.5f, 0f), null);
        mShadowEnMeshDecaler.setVertex(new Vector3(offsetX, 0f, -offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(0.5f, 1f), null);
        mShadowEnMeshDecaler.setVertex(new Vector3(offsetX, 0f, offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(1f, 0f), null);
        mShadowEnMeshDecaler.setVertex(new Vector3(offsetX, 0f, -offsetz), null, new Color32(0xff, 0xff, 0xff, 0xff), new Vector2(1f, 1f), null);
        // Registration is done here only if the DecalMesh was already found; otherwise
        // setVertexPositions finds and registers it.
        if (mShadowDecalMesh != null) {
            mShadowDecalMesh.register(mShadowEnMeshDecaler);
        }
    }

    private List<Collider> TrackColiders;
    public void SetTrackObjects(List<GameObject> TrackSetup )
    {
        if( TrackSetup != null )
        { 

            // Gathers child colliders of every non-null entry into a new list. A null argument
            // keeps the previous list.
            TrackColiders = new List<Collider>();
            
            Logger.LogDebug(LogCat.PHYSICS, "ShadowBlobCaster: found TrackSetup", null);
            foreach (var ts in TrackSetup)
            {
                if (ts != null)
                {

                    var colliderss = ts.GetComponentsInChildren<Collider>();
                    if (colliderss != null && colliderss.Length > 0)
                    {
                        TrackColiders.AddRange(colliderss);
                    }
                }
            }
        }
        else
        {            
            Logger.LogDebug(LogCat.PHYSICS, "ShadowBlobCaster: TrackSetup == null", null);
        }
    
    }

    public void LateUpdate() {
        // Requires Start to have run and at least one collider, and skips manual mode.
        if (!Source || !mThisRenderer  || ManualMode || TrackColiders == null || TrackColiders.Count <=0) {
            return;
        }
        var r = new Ray(Source.position, new Vector3(0f, -1f, 0f));
        var hitInfo = new RaycastHit();
        bool hasHit = false;

        // Stops at the first collider in list order that is hit within 100 units, which need not
        // be the nearest.
        for (int i = 0; i < TrackColiders.Count && !hasHit; i++)
        {
            hasHit |= TrackColiders[i].Raycast(r, out hitInfo, 100f);
        }

        if (hasHit) {
            // The strip runs from hit + diff/2 to hit − diff/2. The hit distance drives its size
            // and fade.
            var lFrom = hitInfo.point + diff.asVector3 * 0.5f;
            var lTo = hitInfo.point - diff.asVector3 * 0.5f;
            setVertexPositions(lFrom, lTo, hitInfo.distance);
        }
    }

    public void ApplyManualFade(float t) {
        if (!Source || !mThisRenderer || !ManualMode) {
            return;
        }
        // t 0 gives the previous segment and t 1 the current one.
        float hl = Mathf.Lerp(mPreviousHeadLength, mHeadLength, t);
        var tBackwards = Vector3.Lerp(mTrailBehindBackwardsPrev.asVector3, mTrailBehindBackwards.asVector3, t);
        var tForward = Vector3.Lerp(mTrailBehindForwardPrev.asVector3, mTrailBehindForward.asVector3, t);
        setVertexPositions(tBackwards, tForward, hl);
    }

    public void Start() {
        // LateUpdate and ApplyManualFade stay inert until this renderer is cached.
        mThisRenderer = renderer;
        DirLigh = GameObject.Find("Directional light");
        if (DirLigh  == null) {
            Logger.LogError("could not find directional light in scene", null);
        }
        init();
    }

    public void SetSegment(RunnerBase.ContactData oldState, RunnerBase.ContactData newState, Vector3D loffset, float headLength, bool shouldUpdate) {
        mShouldUpdate = shouldUpdate;
        // SetSegment resets mTail's pose and leaves diff unchanged; UpdateSegment sets the pose
        // instead and may refresh diff.
        mTail.ResetPose(loffset, default(CameraPose));
        mPreviousHeadLength = mHeadLength;
        mHeadLength = headLength;
        mTrailBehindBackwardsPrev = mTrailBehindBackwards;
        mTrailBehindBackwards = oldState.ContactPoint;
        mTrailBehindForwardPrev = mTrailBehindForward;
        mTrailBehindForward = newState.ContactPoint;
        normal = Vector3.Cross(oldState.Normal.asVector3, oldState.Direction.asVector3);
        normalBackwards = Vector3.Cross(newState.Normal.asVector3, newState.Direction.asVector3);
    }

    public void UpdateSegment(RunnerBase.ContactData oldState, RunnerBase.ContactData newState, Vector3D loffset, float headlEngth, bool shouldUpdate) {
        mShouldUpdate = shouldUpdate;
        mTail.SetPose(loffset, default(CameraPose));
        mPreviousHeadLength = mHeadLength;
        mHeadLength = headlEngth;
        mTrailBehindBackwardsPrev = mTrailBehindBackwards;
        mTrailBehindBackwards = oldState.ContactPoint;
        mTrailBehindForwardPrev = mTrailBehindForward;
        mTrailBehindForward = newState.ContactPoint;
        normal = Vector3.Cross(oldState.Normal.asVector3, oldState.Direction.asVector3);
        normal = normal.normalized;        
        normalBackwards = Vector3.Cross(newState.Normal.asVector3, newState.Direction.asVector3);        
        normalBackwards = normalBackwards.normalized;        
        // diff changes only when both contacts are grounded; otherwise the last grounded spacing
        // is kept.
        if (oldState.IsOnGround && newState.IsOnGround) {
            diff = oldState.ContactPoint - newState.ContactPoint;
            diff.mag();
        }
    }

    private void setVertexPositions(Vector3 v0, Vector3 v1, float distance) {

        // The own renderer only supplies the material; the visible shadow is drawn through the
        // shared DecalMesh.
        if(mThisRenderer.enabled)
            mThisRenderer.enabled = false;

        if (!mShouldUpdate) {
            return;
        }
        if (mShadowEnMeshDecaler == null) {
            Logger.LogWarning("Could not find Decal Quad", null);
            return;
        }
        if (DirLigh == null) {
            return;
        }
 
        if (mShadowDecalMesh == null) {
            // The DecalMesh is searched for by name while not yet found, and this search repeats
            // on each call until it succeeds. Once found, it is registered and given a
            // white-tinted copy of the own material.
            var lMeshies = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
            if (lMeshies != null) {
                foreach (DecalMesh lM in lMeshies) {
                    if (lM.gameObject.name.Equals("ShadowBlobs (DecalMesh)")) {
                        mShadowDecalMesh = lM;
                        break;
                    }
                }
            }
            if (mShadowDecalMesh != null) {
                mShadowDecalMesh.register(mShadowEnMeshDecaler);
                mShadowDecalMesh.renderer.material = new Material(mThisRenderer.sharedMaterial);
                mShadowDecalMesh.renderer.material.SetColor("_Color", Color.white);
            } else {
                Logger.LogWarning("Could not find 'ShadowBlobs (DecalMesh)'", null);
            }
        }

        // With DistanceMin 0.7, HeadLength 7 and distance 2.8, the factor is 0.3 and the scale is
        // 0.7. Lerp clamps, so distances at or below 0.7 give scale 1 and distances of 7.7 or more
        // give 0.
        float lClampedFactor2 = (distance - DistanceMin) / HeadLength;
        float lshadowScale = Mathf.Lerp(1F, 0F, lClampedFactor2);        
        // The same distance 2.8 gives 1 − 2.8/7 = 0.6. Distances of HeadLength or more give 0.
        float lHeightFactor = 1f - (Math.Min(distance, HeadLength) / HeadLength);
        
        //Setup
        Color32 lColor = (Color32)mThisRenderer.sharedMaterial.GetColor("_Color");
        lColor.a = (byte)(AlphaBackup * (lColor.a / 255f)); 

        //Color modifier
        if (lClampedFactor2 > 0f) {
            // Once the source is above DistanceMin, alpha becomes heightFactor × 127; for example
            // 0.6 gives 76 after rounding.
            lColor.a = Convert.ToByte(Math.Abs(lHeightFactor * 127));
        }

        var viewTransform = DirLigh.transform.forward;
        var lViewDirection = viewTransform.normalized;
        // The light direction is flattened to horizontal after normalizing, so its length can be
        // under 1.
        lViewDirection.y = 0;

        //VertecPositions
        var lQuaVector0 = v0 + mShadowYOffset - normal * LeftLength *  lshadowScale;
        var lQuaVector1 = v1 + mShadowYOffset - normalBackwards * LeftLength * lshadowScale;
        var lDefaultVector0 = v0 + mShadowYOffset;
        var lDefaultVector1 = v1 + mShadowYOffset;
        var lDefaultVector2 = v0 + mShadowYOffset + normal * LeftLength * lshadowScale;
        var lDefaultVector3 = v1 + mShadowYOffset + normalBackwards * LeftLength * lshadowScale;
        
        // The strip plane's normal is used to remove the light direction's out-of-plane part, so
        // the shift keeps the vertices in the strip's plane.
        var lNormal = Vector3.Cross(lDefaultVector2 - lQuaVector0, lQuaVector1 - lQuaVector0);
        var lNormalizedNormal = lNormal.normalized;
        lViewDirection = lViewDirection - (Vector3.Dot(lViewDirection, lNormalizedNormal) * lNormalizedNormal);

        // All six vertices move together by RightOffset along the projected light direction.
        lQuaVector0 = lQuaVector0 + lViewDirection * RightOffset;
        lQuaVector1 = lQuaVector1 + lViewDirection * RightOffset;
        lDefaultVector0 = lDefaultVector0 + lViewDirection * RightOffset;
        lDefaultVector1 = lDefaultVector1 + lViewDirection * RightOffset;
        lDefaultVector2 = lDefaultVector2 + lViewDirection * RightOffset;
        lDefaultVector3 = lDefaultVector3 + lViewDirection * RightOffset;
      
        // Verschiebung in Richtung des Lichtzeigers, damit 2D Format im 3DSpace Verzerrungsfrei lagert.    
        
        mShadowEnMeshDecaler.setVertex(0, lQuaVector0, lColor);
        mShadowEnMeshDecaler.setVertex(1, lQuaVector1, lColor);
        mShadowEnMeshDecaler.setVertex(2, lDefaultVector0, lColor);
        mShadowEnMeshDecaler.setVertex(3, lDefaultVector1, lColor);
        mShadowEnMeshDecaler.setVertex(4, lDefaultVector2, lColor);
        mShadowEnMeshDecaler.setVertex(5, lDefaultVector3, lColor);        
    }
}
