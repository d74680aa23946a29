/*
 * Holds the inspector settings shared by spline controllers and gathers their control points:
 * every active Transform below this object except its own, ordered by the number at the end of
 * each name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class SplineControllerBase : MonoBehaviour {

    public enum EOrientationMode {

        NODE, // this is the first state
        TANGENT,
    }

    public GameObject ControlledObject;
    public float Speed = 1f;
    public bool AutoStart = true;
    public bool AutoClose = true;
    public EOrientationMode OrientationMode;
    public SplineInterpolatorBase.EWrapMode WrapMode;
    public bool ChangedChildsInEditor;
    public bool HideControlPoints = true;
    public int DrawSteps = 100;
    protected float elapsedTime;
    protected Transform[] controlPoints;
    private static Converter<Component, Transform> toTransformConverter;


    /// <summary>
    /// Orders by trailing digits numerically, so "P3" sorts before "P10" (3 - 10 = -7); a name
    /// lacking a trailing number compares equal to anything, and int.Parse throws on a suffix
    /// beyond the int range.
    /// </summary>
    protected int CompareNumericSuffix(string first, string second) {
        var firstMatch = Regex.Match(first, @"\d+$");
        var secondMatch = Regex.Match(second, @"\d+$");

        if (firstMatch.Success && secondMatch.Success) {
            return int.Parse(firstMatch.Value) - int.Parse(secondMatch.Value);
        }
        return 0;
    }

    public float GetElapsedTime() {
        return this.elapsedTime;
    }

    // Gather all transforms to array, controlled by this spline except itself
    protected Transform[] CollectControlPoints() {
        List<Component> components =
            new List<Component>(this.GetComponentsInChildren(typeof(Transform)));

        var transforms = components.ConvertAll<Transform>(
            toTransformConverter ?? (toTransformConverter = ToTransform));

        // GetComponentsInChildren returns the parent's own Transform too, so it is removed before
        // sorting.
        transforms.Remove(this.transform);
        transforms.Sort(this.CompareByName);
        return transforms.ToArray();
    }

    /// <summary>
    /// Unity also calls Reset by name when the component is reset in the editor; it zeroes
    /// elapsedTime and, if a SplineInterpolatorBase is attached, calls its a.
    /// </summary>
    public void Reset() {
        var spline =
            this.GetComponent(typeof(SplineInterpolatorBase)) as SplineInterpolatorBase;
        this.elapsedTime = 0f;
        if (spline != null) {
            spline.a();
        }
    }

    private static Transform ToTransform(Component component) {
        return (Transform)component;
    }

    private int CompareByName(Transform first, Transform second) {
        return this.CompareNumericSuffix(first.name, second.name);
    }
}
