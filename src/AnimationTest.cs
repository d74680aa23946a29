/*
 * Drives a blend of up to five named animation states on one Animation from a few tuning values.
 * On enable, each state whose name is set and present is enabled and frozen at speed 0, and the
 * two suspension states are limited to their listed root transforms. Each frame, Update splits
 * weight between cycling and the two lean states by Lean, runs them at CyclingSpeed, and sets each
 * suspension state's weight from its value while holding it at time 0. OnEnable must run before
 * Update, because only OnEnable sets up the mixing transforms.
 */
using System.Collections.Generic;

using UnityEngine;
using App2;

public class AnimationTest : ScreenContext
{
    public Animation AnimationRoot;
    public string CyclingName;
    public float CyclingSpeed;
    public float CyclingWeight;
    /// <summary>
    /// Within -1..1 the cycling, left and right weights all stay in 0..1 and add up to 1. Positive
    /// values feed the left lean and negative values the right.
    /// </summary>
    public float Lean;
    public string LeanLeftName;
    public string LeanRightName;
    public string SuspensionBackName;
    public List<Transform> SuspensionBackRoots;
    public float SuspensionBackValue;
    public string SuspensionFrontName;
    public List<Transform> SuspensionFrontRoots;
    public float SuspensionFrontValue;

    public AnimationTest()
    {

    }
    
    public override void OnEnable()
    {
        base.OnEnable();

        #region Prepare cycling

        // Indexing an Animation by a name it lacks returns null, so each block is skipped when its
        // name is empty or unknown.
        if (!string.IsNullOrEmpty(this.CyclingName) && this.AnimationRoot[this.CyclingName] != null)
        {
            AnimationRoot[this.CyclingName].enabled = true;

            AnimationRoot[this.CyclingName].weight = this.CyclingWeight;

            // Speed 0 holds the clip still until Update applies CyclingSpeed.
            AnimationRoot[this.CyclingName].speed = 0.0f;
        }

        #endregion

        #region Prepare Left Lean

        if (!string.IsNullOrEmpty(this.LeanLeftName) && this.AnimationRoot[this.LeanLeftName] != null)
        {
            AnimationRoot[this.LeanLeftName].enabled = true;

            // Lean states start with no influence; Update derives their weights from Lean.
            AnimationRoot[this.LeanLeftName].weight = 0.0f;

            AnimationRoot[this.LeanLeftName].speed = 0.0f;
        }

        #endregion

        #region Prepare Right Lean

        if (!string.IsNullOrEmpty(this.LeanRightName) && this.AnimationRoot[this.LeanRightName] != null)
        {
            AnimationRoot[this.LeanRightName].enabled = true;

            AnimationRoot[this.LeanRightName].weight = 0.0f;

            AnimationRoot[this.LeanRightName].speed = 0.0f;
        }

        #endregion

        #region Prepare Suspension

        if (!string.IsNullOrEmpty(this.SuspensionFrontName) && this.AnimationRoot[this.SuspensionFrontName] != null)
        {

            AnimationRoot[this.SuspensionFrontName].enabled = true;

            // Mixing transforms limit this clip to these roots and their children, so the
            // suspension pose moves only those bones while the other states drive the rest.
            foreach (Transform i in this.SuspensionFrontRoots)
            {
                AnimationRoot[this.SuspensionFrontName].AddMixingTransform(i);
            }

            AnimationRoot[this.SuspensionFrontName].weight = 0.0f;

            AnimationRoot[this.SuspensionFrontName].speed = 0.0f;
        }

        if (!string.IsNullOrEmpty(this.SuspensionBackName) && this.AnimationRoot[this.SuspensionBackName] != null)
        {
            AnimationRoot[this.SuspensionBackName].enabled = true;

            foreach (Transform i in this.SuspensionBackRoots)
            {
                AnimationRoot[this.SuspensionBackName].AddMixingTransform(i);
            }

            AnimationRoot[this.SuspensionBackName].weight = 0.0f;

            AnimationRoot[this.SuspensionBackName].speed = 0.0f;
        }

        #endregion
    }

    public void Update()
    {
        if (this.AnimationRoot == null)
        {
            return;
        }

        #region Cycling

        if (!string.IsNullOrEmpty(this.CyclingName) && this.AnimationRoot[this.CyclingName] != null)
        {
            // Example: Lean 0.3 gives cycling 0.7, left lean 0.3 and right lean 0. Lean -0.3 gives
            // cycling 0.7, left 0 and right 0.3.
            AnimationRoot[this.CyclingName].weight = 1.0f - Mathf.Abs(this.Lean);

            AnimationRoot[this.CyclingName].speed = this.CyclingSpeed;

            if (!AnimationRoot.IsPlaying(this.CyclingName))
            {
                // A fade length of 0 applies these target weights at once when cycling starts,
                // using the same split as the weight assignments.
                this.AnimationRoot.Blend(this.CyclingName, 1.0f - Mathf.Abs(this.Lean), 0.0f);

                // two in one
                this.AnimationRoot.Blend(this.LeanLeftName, Mathf.Max(0.0f, this.Lean), 0.0f);

                // two in one
                this.AnimationRoot.Blend(this.LeanRightName, Mathf.Max(0.0f, -this.Lean), 0.0f);
            }	
        }

        #endregion

        #region Lean Left

        if (!string.IsNullOrEmpty(this.LeanLeftName) && this.AnimationRoot[this.LeanLeftName] != null)
        {
            AnimationRoot[this.LeanLeftName].weight = Mathf.Max(0.0f, this.Lean);

            // The lean clips run at the cycling speed so they stay in step with the pedal cycle.
            AnimationRoot[this.LeanLeftName].speed = this.CyclingSpeed;
        }

        #endregion

        #region Lean Right

        if (!string.IsNullOrEmpty(this.LeanRightName) && this.AnimationRoot[this.LeanRightName] != null)
        {
            AnimationRoot[this.LeanRightName].weight = Mathf.Max(0.0f, -this.Lean);

            AnimationRoot[this.LeanRightName].speed = this.CyclingSpeed;
        }

        #endregion

        #region Suspension


		if (!string.IsNullOrEmpty(this.SuspensionFrontName) && this.AnimationRoot[this.SuspensionFrontName] != null)
        {
            AnimationRoot[this.SuspensionFrontName].weight = this.SuspensionFrontValue;

            // Resetting time every frame keeps the clip on its first frame, so
            // SuspensionFrontValue alone sets how far the bones move toward that pose.
            AnimationRoot[this.SuspensionFrontName].time = 0.0f;
        }

        if (!string.IsNullOrEmpty(this.SuspensionBackName) && this.AnimationRoot[this.SuspensionBackName] != null)
        {
            AnimationRoot[this.SuspensionBackName].weight = this.SuspensionBackValue;

            AnimationRoot[this.SuspensionBackName].time = 0.0f;
        }

        #endregion
	}
}
