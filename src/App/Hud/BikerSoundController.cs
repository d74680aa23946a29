/*
 * Drives one biker's sound effects from its physics state, and is meant to be called once per
 * frame. The constructor looks up the one-shot sound groups and the per-surface ground loops under
 * the biker's mount point. UpdateSurfaceSound then reads the bike state, the speed and the
 * secondary contact surface each call. It plays the ground loop for the current surface and fades
 * out the others, and it fires clicks, slide, crash, bounce and jump sounds on state changes. It
 * keeps the previous state, a distance accumulator and a bounce timer between calls.
 */
using App.Achievements;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Core.Logger;

namespace App.Hud
{
    public class BikerSoundController
    {
        private ScriptSoundGroup mSoundJump;
        private ScriptSoundGroup mSoundCrash1;
        private ScriptSoundGroup mSoundClick;
        private ScriptSoundGroup mSoundBreakSlide;
        private ScriptSoundGroup mSoundBounce;

        /// <summary>
        /// Holds only surface names whose child node and ScriptSoundGroup component were both
        /// found, so a missing asset leaves no key rather than a null entry.
        /// </summary>
        private Dictionary<string, ScriptSoundGroup> mSoundGroups = new Dictionary<string, ScriptSoundGroup>();

        private BikerController mBiker;

        /// <summary>
        /// State seen on the previous UpdateSurfaceSound call, used to detect transitions such as
        /// entering Jumping or leaving Falling.
        /// </summary>
        private RunnerBase.RunnerState mLatestSurfaceType;

        /// <summary>
        /// Compared with the current ground name to choose between a fade-in and an immediate play
        /// of the ground loop.
        /// </summary>
        private string mLatestGroundSound = string.Empty;

        /// <summary>
        /// Running sum of velocity over sliding frames; a click plays each time it reaches
        /// mMinAccumDist.
        /// </summary>
        private float mAccumSpeed;
        private int mMinAccumDist = 150;

        private const float MAX_SLIDE = 20.0f;

        /// <summary>
        /// Seconds left before another bounce sound may play while crashed; counted down by frame
        /// time.
        /// </summary>
        private float mBounceTimeout;

        public float GroundVolume = 0.9f;

        public float MasterVolume = 1f;

        /// <summary>
        /// The hierarchy path mount point, "biker_anim1_2013", "sound" must exist, because the
        /// one-shot lookups dereference each node without a null check.
        /// </summary>
        public BikerSoundController(BikerController biker)
        {
            mBiker = biker;

            GameObject gm = mBiker.BaseSetup.MountPoint.gameObject;
            Transform tt = gm.transform.FindChild("biker_anim1_2013");
            Transform ui = tt.FindChild("sound");
            
            mSoundJump = ui.FindChild("jump").GetComponent<ScriptSoundGroup>();
            mSoundCrash1 = ui.FindChild("crash1").GetComponent<ScriptSoundGroup>();
            mSoundClick = ui.FindChild("click").GetComponent<ScriptSoundGroup>();
            mSoundBounce = ui.FindChild("bounce").GetComponent<ScriptSoundGroup>();
            mSoundBreakSlide = ui.FindChild("breakslide").GetComponent<ScriptSoundGroup>();

            Transform groundSoundRoot = ui.FindChild("ground");

            // With no "ground" node the constructor logs and returns, leaving mSoundGroups empty.
            if (groundSoundRoot == null)
            {
                Logger.LogError("error, could not find ground sound root node in biker", null);
                return;
            }

            AddSoundGroup("gravel", groundSoundRoot);
            AddSoundGroup("metal", groundSoundRoot);
            AddSoundGroup("mud", groundSoundRoot);
            AddSoundGroup("sand", groundSoundRoot);
            AddSoundGroup("water", groundSoundRoot);
            AddSoundGroup("wood", groundSoundRoot);
            AddSoundGroup("oil", groundSoundRoot);
            AddSoundGroup("deepsand", groundSoundRoot);
            AddSoundGroup("crash", groundSoundRoot);
            AddSoundGroup("concrete", groundSoundRoot);
            AddSoundGroup("grass", groundSoundRoot);
            AddSoundGroup("snow", groundSoundRoot);
        }

        /// <summary>
        /// Registers one ground loop under its node name, logging and skipping it when the node or
        /// its component is absent.
        /// </summary>
        private void AddSoundGroup(string name, Transform root)
        {
            Transform sound = root.FindChild(name);

            if (sound == null) {

                Logger.LogError("could not find gameobject for sound " + name + " in biker", null);

                return;
            }

            ScriptSoundGroup group = sound.GetComponent<ScriptSoundGroup>();

            if (group == null) {

                Logger.LogError("could not find scriptsoundgroup component for sound " + name + " in biker", null);
            
                return;
            }

            mSoundGroups[name] = group;
        }

        /// <summary>
        /// Stops the five one-shot groups and every registered ground loop.
        /// </summary>
        public void StopAllSounds()
        {
            mSoundJump.Stop();
            mSoundClick.Stop();
            mSoundCrash1.Stop();
            mSoundBreakSlide.Stop();
            mSoundBounce.Stop();

            foreach (KeyValuePair<string, ScriptSoundGroup> group in mSoundGroups)
            {
                group.Value.Stop();
            }
        }

        /// <summary>
        /// A contact with no surface falls back to "concrete". A surface whose name has no
        /// registered group makes the call return early, before the previous state is updated.
        /// </summary>
        public void UpdateSurfaceSound()
        {
            RunnerBase.RunnerState slideState = mBiker.GetBikeState().GetState();

            // Speed is mapped to 0..1 against MAX_SLIDE: speed 10 gives 0.5, and speed 30 gives
            // 1.5, which is capped at 1.
            float factor = mBiker.GetSpeed() / MAX_SLIDE;

            if (factor > 1)
                factor = 1;

            RunnerBase.ContactData sslide = mBiker.GetBikeState().GetSecondaryContact();

            String ground_sound = "concrete";

            if (sslide.Surface != null)
            {
                ground_sound = sslide.Surface.Name;

                ScriptSoundGroup surfaceGroup;
                if (!mSoundGroups.TryGetValue(ground_sound, out surfaceGroup) || surfaceGroup == null)
                    return;
            }
            

            // Fades out, over 0.2 s, every other ground loop that is playing and not already
            // fading, so only the current surface loop keeps sounding.
            foreach (KeyValuePair<string, ScriptSoundGroup> group in mSoundGroups)
            {
                if (group.Key == ground_sound)
                    continue;

                if (group.Value.IsPlaying && !group.Value.mFadeIsRunning && !group.Value.mFadeIsRunning)
                {
                    group.Value.FadeOut(.2f);
                }
            }

            if (slideState == RunnerBase.RunnerState.Running) 
            {
                if (!mLatestGroundSound.Equals(ground_sound))
                {
                    //Is playing current sound
                    if (!mSoundGroups[ground_sound].IsPlaying)
                        mSoundGroups[ground_sound].PlayFadeIn(0.2f);
                }
                else
                {
                    //Is playing current sound
                    if(!mSoundGroups[ground_sound].IsPlaying)
                        mSoundGroups[ground_sound].Play();
                }
            }

            // With mMinAccumDist 150 and a velocity of 60 per frame, the sum goes 60, 120, 180.
            // The click fires on the third frame, and 30 carries over.
            if (slideState == RunnerBase.RunnerState.Sliding) 
            {
                // Velocity is summed every sliding frame. The click fires once the sum reaches
                // the threshold, and the threshold is then subtracted.
                mAccumSpeed += mBiker.GetBikeState().Velocity;

                if (mAccumSpeed >= mMinAccumDist)
                {
                    if (!mSoundClick.IsPlaying)
                        mSoundClick.Play();
                    
                    mAccumSpeed -= mMinAccumDist;
                }
                
                // The slide-break sound started on entering Jumping is cut as soon as the biker
                // slides.
                if (mSoundBreakSlide.IsPlaying)
                {
                    mSoundBreakSlide.Stop();
                }

                if (!mLatestGroundSound.Equals(ground_sound))
                {
                    if (!mSoundGroups[ground_sound].IsPlaying)
                        mSoundGroups[ground_sound].PlayFadeIn(0.2f);
                }
                else
                {
                    if (!mSoundGroups[ground_sound].IsPlaying)
                        mSoundGroups[ground_sound].Play();
                }
            }

            if(slideState == RunnerBase.RunnerState.Landing) 
            {
                if (!mSoundCrash1.IsPlaying)
                    mSoundCrash1.Play();
            }

            // The slide-break sound starts only on the call that enters Jumping, but its volume
            // follows the speed factor on every Jumping call.
            if (slideState == RunnerBase.RunnerState.Jumping) 
            {
                if (mLatestSurfaceType != slideState)
                {
                    if(!mSoundBreakSlide.IsPlaying)
                        mSoundBreakSlide.Play();
                }

                mSoundBreakSlide.Volume = factor;
            }
            
            if (slideState == RunnerBase.RunnerState.Crashed)
            {
                // The bounce plays at the bike's current position, at most once per 0.3 s while
                // the state stays Crashed.
                if (mBounceTimeout <= 0)
                {
                    mSoundBounce.PlayAt(mBiker.GetBikeState().CurrentPosition().ToVector3());
                    mBounceTimeout = 0.3f;
                }
            }

            if (mBounceTimeout > 0)
                mBounceTimeout -= UnityEngine.Time.deltaTime;

            // The jump sound fires once, on the first call after the state leaves Falling.
            if (mLatestSurfaceType == RunnerBase.RunnerState.Falling && slideState != RunnerBase.RunnerState.Falling)
            {
                mSoundJump.Play();
            }

            if (slideState == RunnerBase.RunnerState.Falling && mSoundGroups[ground_sound].IsPlaying)
            {
                mSoundGroups[ground_sound].Stop();
            }

            if (slideState == 0)
            {
                mSoundBreakSlide.Volume = factor;
            }

            // Volume is left alone while a fade runs on the current loop, so the fade is not
            // overridden.
            if(!mSoundGroups[ground_sound].mFadeIsRunning)
                mSoundGroups[ground_sound].Volume = Mathf.Abs(factor);

            // Must come last so that the next call compares against this call's state.
            mLatestSurfaceType = slideState;
        }
    
    }
}
