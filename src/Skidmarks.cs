/*
 * Lays a tire's ground contacts down as skid stripes registered with a scene DecalMesh named
 * "Skidmarks (DecalMesh)". RecordWheelContact takes a contact, stores the width, tilt and alpha
 * inputs, and calls AppendMarkPoints. AppendMarkPoints extends the newest stripe, chaining a new
 * one onto the last two vertices of a full stripe. It then colours the two new edge vertices from
 * modulators found on the object or its ancestors in Start. Reset unregisters stripes, and
 * FadeOldMarks trims vertex pairs from the newest stripes backward.
 */
using System;
using App.Hud;
using Core;
using App.RaceResults;
using UnityEngine;
using System.Collections.Generic;
using ClientUpdate;
public class Skidmarks : MonoBehaviour{
	public  bool ManualMode;
    public  Material Material;
    public  bool IsFrontWheel;
    public float TireWidth = 0.1f;
    public bool WrapUVs = true;
    /// <summary>
    /// AlphaLeft and AlphaRight are overwritten with the alpha passed to each RecordWheelContact.
    /// </summary>
    public float AlphaLeft = 1f;
    public float AlphaRight = 1f;
    private DecalMesh mGlobalSkidmarksMesh;
    /// <summary>
    /// Holds the limitSpeedScale passed to each stripe's Update.
    /// </summary>
    private float mHumanoidTilt;
    private BikerAppearance mHumanoidTiltScaler;
    private RunnerBase.ContactData mLocalMiddleTransform;
    private RunnerBase mRunner;
    public bool Paused = true;
    /// <summary>
    /// The last entry is the stripe currently being extended.
    /// </summary>
    private List<DecalStripe> mSkidmarksList = new List<DecalStripe>();
    private float mTireScaler;
    private DistanceFader mTrackAlpha;
    private FeatureMapModulator mTrackColorMixer;

    #region monoBehaviour Mehtodes

    public void AddMark(bool Lock = false, bool unLocked = false) {

        if (mGlobalSkidmarksMesh == null) {
            return;
        }
        const int lWidth = 50;
        const int lHeight = 50;
        const float lBaseWidth = 0.5f;
        const float lHeightPower = 10f;
        const float lRaiseSpeedModifier = 2f;
        const float lLandingSpeedModifier = 1f;
        const bool pushMarks = true;
        const bool alignMesh = true;
        const bool leftrightJoins = true;
        const bool rightLeftJoins = true;

        // Lock sets the stripe's locked flag, which Reset respects; unLocked goes to the
        // constructor.
        var lSkidmarks = new DecalStripe(lWidth, lHeight, TireWidth, lBaseWidth, lHeightPower, lRaiseSpeedModifier, lLandingSpeedModifier, unLocked, pushMarks, alignMesh, leftrightJoins, rightLeftJoins, WrapUVs) { locked = Lock };
        mSkidmarksList.Add(lSkidmarks);
        mGlobalSkidmarksMesh.register(lSkidmarks);
    }

    public void FadeOldMarks(float alpha) {
        if (mSkidmarksList.Count < 1) {
            return;
        }
        // Trimming stops once the summed squared segment lengths reach alpha². For example, with
        // alpha 1 and removed segments of 0.4 and 0.7, it stops after the second stripe.
        float lSquarDistance = alpha * alpha;
        float lDistanceCount = 0f;
        // Visits each stripe at most once, newest first, removing one vertex pair from each.
        for (int i = mSkidmarksList.Count - 1; i >= 0 && lDistanceCount < lSquarDistance; i--) {
            var lEnSkidmark = mSkidmarksList[i];
            lDistanceCount += getVertexDistance(lEnSkidmark);
        }
    }

    public void LateUpdate() {
    }

    public void RecordWheelContact(Vector3D oldState, RunnerBase.ContactData newState, float tireScaler, float limitSpeedScale, float alpha) {
        Vector3 lCachedLocalPosition = oldState.asVector3;
        Vector3D fVector = newState.Normal;
        Vector3 lUp = fVector.asVector3;

        Vector3D fVector2 = newState.Direction;
       
        // The side direction is the contact normal × travel direction. The normal then goes in as
        // localDirection and the cross product as localDirectionUp.
        Vector3 lCachedCrossLocalDirUp = Vector3.Cross(lUp, fVector2.asVector3);
        mTireScaler = tireScaler;
       
        mHumanoidTilt = limitSpeedScale;
        AlphaLeft = alpha;
        AlphaRight = alpha;

        bool lAssichek = false;

        if (Application.platform == RuntimePlatform.Android)
        {
            string fullOsName = SystemInfo.operatingSystem;
            // The API level is the two characters after "API-"; for example "API-21" gives 21,
            // which is at least 19 and skips appending.
            int sdkPos = fullOsName.IndexOf("API-");
            if (sdkPos >= 0)
            {
                int osLevel = Int32.Parse(fullOsName.Substring(sdkPos + 4, 2));

                if (osLevel >= 19)
                {
                    lAssichek = true;
                }
            }
        }

        if(!lAssichek)
            AppendMarkPoints(lCachedLocalPosition, lUp, lCachedCrossLocalDirUp);
    }

    public void OnDestroy() {
        mGlobalSkidmarksMesh = null;
    }

    public void Reset(bool resetLocked = false) {
        if (mGlobalSkidmarksMesh != null) {
            // Unregisters unlocked stripes, or all of them when resetLocked is true. The list is
            // cleared either way, so locked stripes stay registered but are no longer tracked
            // here.
            foreach (DecalStripe lMarks in mSkidmarksList) {
                if (!lMarks.locked || resetLocked) {
                    mGlobalSkidmarksMesh.unRegister(lMarks);
                }
            }
        }
        mSkidmarksList.Clear();
    }

    public void Start() {
        // The mesh lookup by name runs once; if it fails, every mark call returns early.
        if (mGlobalSkidmarksMesh == null) {
            var lMeshies = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
            if (lMeshies != null) {
                foreach (DecalMesh lM in lMeshies) {
                    if (lM.gameObject.name.Equals("Skidmarks (DecalMesh)")) {
                        mGlobalSkidmarksMesh = lM;
                        break;
                    }
                }
            }
            if (mGlobalSkidmarksMesh != null) {
                mGlobalSkidmarksMesh.renderer.material = Material;
            }
        }
        var lT = transform;
        // Each of these loops walks from this object up through its parents and keeps the first
        // component of the wanted type.
        while (mTrackAlpha == null && lT != null) {
            mTrackAlpha = lT.gameObject.GetComponent<DistanceFader>();
            lT = lT.parent;
        }
        lT = transform;
        while (mHumanoidTiltScaler == null && lT != null) {
            mHumanoidTiltScaler = lT.gameObject.GetComponent<BikerAppearance>();
            lT = lT.parent;
        }
        lT = transform;
        while (mTrackColorMixer == null && lT != null) {
            mTrackColorMixer = lT.gameObject.GetComponent<FeatureMapModulator>();
            lT = lT.parent;
        }
    }

    #endregion

    public void AppendMarkPoints(Vector3 localPosition, Vector3 localDirection, Vector3 localDirectionUp) {       
        if (mGlobalSkidmarksMesh == null) {
            return;
        }

        // The first contact creates a stripe. When a stripe is full, a new one inherits its locked
        // flag and is combined with the previous stripe's last two vertices, so the mark continues
        // without a gap.
        if (mSkidmarksList.Count == 0) {
            AddMark();
        } else if (mSkidmarksList[mSkidmarksList.Count - 1].IsFull()) {
            AddMark(mSkidmarksList[mSkidmarksList.Count - 1].locked, true);
            DecalStripe lPreviousSkidmarks = mSkidmarksList[mSkidmarksList.Count - 2];
            DecalStripe lCurrentSkidmarks = mSkidmarksList[mSkidmarksList.Count - 1];
            lCurrentSkidmarks.combine(lPreviousSkidmarks, lPreviousSkidmarks.iVertexCount - 2);
            lCurrentSkidmarks.combine(lPreviousSkidmarks, lPreviousSkidmarks.iVertexCount - 1);
        }

        var lSkidmark = mSkidmarksList[mSkidmarksList.Count - 1];
        lSkidmark.Update(localPosition, localDirectionUp, localDirection, mTireScaler, mHumanoidTilt);
        float modulatorIntensityfactor = 1f;
        if (mTrackColorMixer != null) {
            modulatorIntensityfactor = mTrackColorMixer.Intensity;
        }

        float alphaValue = 1f;
        // Alpha defaults to 1. DistanceFader opacity applies when it has a target, and
        // BikerAppearance alpha overrides it when that also has a target.
        if (mTrackAlpha && mTrackAlpha.Target != null) {
            alphaValue = mTrackAlpha.Opacity;
        }
        if (mHumanoidTiltScaler && mHumanoidTiltScaler.Target != null) {
            alphaValue = mHumanoidTiltScaler.Alpha; 
        }

        // Grey level is 255 × intensity, truncated to a byte; for example intensity 0.5 gives 127.
        // Alpha 0.8 with AlphaLeft 1 gives 204.
        float lInput = 255f*modulatorIntensityfactor;
        var tmpalpha = (byte) lInput;
        var colorLeft = new Color32(tmpalpha, tmpalpha, tmpalpha, (byte) (alphaValue * AlphaLeft * 255f));
        var colorRight = new Color32(tmpalpha, tmpalpha, tmpalpha, (byte) (alphaValue * AlphaRight * 255f));

        // The two newest vertices are the stripe's left and right edges at this contact.
        lSkidmark.setVertexColor(lSkidmark.iVertexCount - 2, colorLeft);   //LEFT
        lSkidmark.setVertexColor(lSkidmark.iVertexCount - 1, colorRight);  //RIGHT 
    }

    private float getVertexDistance(TrailBase fromMesh) {
        // Needs more than two vertices and more than six triangle indices; otherwise nothing is
        // removed and 0 is returned.
        if ((fromMesh.iVertexCount - 2 > 0) && fromMesh.iTriangleCount - 6 > 0) {
            Vector3 m1 = fromMesh.vertices[fromMesh.iVertexCount - 1];
            // Dropping the last pair shortens the stripe; the result is the squared distance
            // between the removed and the new last vertex.
            fromMesh.iVertexCount -= 2;
            fromMesh.iTriangleCount -= 6;
            Vector3 m2 = fromMesh.vertices[fromMesh.iVertexCount - 1];
            return (m2 - m1).sqrMagnitude;
        }
        return 0f;
    }
}
