/*
 * Holds the four touch control schemes and turns the selected one into per-frame control values in
 * CurrentValues. The constructor builds the schemes and loads the saved choice; DelayedFrames
 * holds the selected index, and MarkDirty returns that scheme. Sample reads through
 * ReadSmoothedInput on the iPhone and Android players or when the debug flag is set, and through
 * ReadKeyboardInput otherwise. SaveSelection writes the settings screen's choice back to the
 * profile and reloads the selection when anything changed.
 */
using System;
using System.Collections.Generic;

using App.States;
using Startup;

using UnityEngine;
using App.Achievements;

namespace App
{	
	
	public class ControlSchemeSelector : ControlSamplerBase
	{		
		/// <summary>
		/// Length of the pedal and clutch histories that are averaged when smoothing is on.
		/// </summary>
		private const int SampleCount = 5;
		private float[] clutchHistory;
		private float[] pedalHistory;
		private bool cameraTilt;
		private bool smoothingEnabled;
		/// <summary>
		/// Next slot to write in both histories. It wraps from 4 back to 0, so the arrays act as a
		/// ring of the last five samples.
		/// </summary>
		private int historyIndex;
		/// <summary>
		/// Steering from the previous keyboard sample, kept when both arrow keys are held.
		/// </summary>
		private float lastSteer;
		
		public ControlSchemeSelector () : 
			base()
		{
			clutchHistory = new float[5];
			pedalHistory = new float[5];
			// Smoothing starts off, so ReadSmoothedInput writes raw values.
			smoothingEnabled = false;
			// Index 0 stays selected when the profile names no scheme or an unknown one.
			DelayedFrames = 0;
			// BuildSchemes must run before LoadSchemeSelection, which walks Triggers to find the
			// saved scheme.
			this.BuildSchemes();
			this.LoadSchemeSelection();
		}
		
		public TouchDriveInput MarkDirty()
		{
			return Triggers[DelayedFrames];
		}
		
		public int SchemeIndex()
		{
			return DelayedFrames;
		}
		
		public List<TouchDriveInput> Schemes()
		{
			return Triggers;
		}

		public bool CameraTilt()
		{
			return cameraTilt;
		}
		
		public void BuildSchemes()
		{
			Triggers = new List<TouchDriveInput>() 
			{
				new DrivingControls("ControlsA", false),
				new DrivingControls("ControlsAM",false),				
				new DrivingControls("ControlsB", false),
				new DrivingControls("ControlsBM",false),
			};
		}
		
		/// <summary>
		/// Reads CameraTilt and CurrentScheme from the current profile's Controls. A missing
		/// CameraTilt leaves tilt off, and bool.Parse throws on any text other than true or false.
		/// Every scheme gets OnPause, and DelayedFrames moves only when a Label matches.
		/// </summary>
		public void LoadSchemeSelection()
		{
			XmlDictionary<string> l = SceneState.aM<ProfileStore>().GetCurrentProfile().Controls;
			string m = string.Empty;
			cameraTilt = false;
			if (l.TryGetValue("CameraTilt", out m)) {
				cameraTilt = bool.Parse(m);
			}
			l.TryGetValue("CurrentScheme", out m);
			for (int n=0; n<Triggers.Count; n++) {
				TouchDriveInput o = Triggers[n];
				o.OnPause();
				if (o.Label==m) {
					DelayedFrames = n;
				}
			}
		}
		
		protected override void Sample()
		{
			if (Core.Logger.A(App2.DebugFlags.aav) || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
				this.ReadSmoothedInput();
			} else {
				this.ReadKeyboardInput();
			}
		}
		
		protected void ReadKeyboardInput()
		{
			MarkDirty().Update();
			float l = MarkDirty().GetPedalInput();
			float m = MarkDirty().GetClutchInput();
			float n = MarkDirty().GetSteerInput();
			float o = 0f;
			// Both arrows together keep the last steering value and set o to 1. A single arrow
			// forces steering to -1 or 1, overriding the scheme's steering.
			if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKey(KeyCode.RightArrow)) {
				n = lastSteer;
				o = 1f;
			} else {
				if (Input.GetKey(KeyCode.LeftArrow)) {
					n = -1f;
				}
				if (Input.GetKey(KeyCode.RightArrow)) {
					n = 1f;
				}
			}
			lastSteer = n;
			// Keys 1, 2 and 3 set slot 6 to 0.9, 0.5 and 0.1. When several are held, key 3 wins
			// because it is checked last.
			if (Input.GetKey(KeyCode.Alpha1)) {
				CurrentValues[6] = 0.9f;
			}
			if (Input.GetKey(KeyCode.Alpha2)) {
				CurrentValues[6] = 0.5f;
			}
			if (Input.GetKey(KeyCode.Alpha3)) {
				CurrentValues[6] = 0.1f;
			}
			// Slot 1 ends up as 1 when both arrows or Down are held, and 0 otherwise.
			o = Math.Max(o, Input.GetKey(KeyCode.DownArrow) ? 1f : 0f);
			// Slot layout: 0 pedal, 1 the value above, 2 steer, 3 clutch, 4 Space, 5 F5.
			CurrentValues[0] = l;
			CurrentValues[2] = n;
			CurrentValues[3] = m;
			CurrentValues[1] = o;
			CurrentValues[4] = Input.GetKey(KeyCode.Space) ? 1f : 0f;
			CurrentValues[5] = Input.GetKey(KeyCode.F5) ? 1f : 0f;
		}
		
		/// <summary>
		/// Returns true when the stored CurrentScheme differs from the settings screen's SchemeKey,
		/// when none was stored, or when any listed scheme's IsFinished() is true. Only in that
		/// case is the selection reloaded, while ProfileStore.ae() runs either way. Because of |=,
		/// IsFinished is called on every scheme even after n is already true.
		/// </summary>
		public bool SaveSelection()
		{
			App.Screens.SettingsScreen l = SceneState.aM<App.Screens.SettingsScreen>();
			XmlDictionary<string> m = SceneState.aM<ProfileStore>().GetCurrentProfile().Controls;
			bool n = false;
			string o = string.Empty;
			if (m.TryGetValue("CurrentScheme", out o)) {
				n |= !o.Equals(l.SelectedScheme.SchemeKey);
			} else {
				n = true;
			}
			m["CurrentScheme"] = l.SelectedScheme.SchemeKey;
			foreach (App.Screens.SettingsScreen.SchemeEntry p in l.GetSchemes()) {
				TouchDriveInput r = p.Scheme;
				n |= r.IsFinished();
			}
			if (n) {
				this.LoadSchemeSelection();
			}
			SceneState.aM<ProfileStore>().ae();
			return n;
		}
		
		protected void ReadSmoothedInput()
		{
			MarkDirty().Update();
			float l = MarkDirty().GetPedalInput();
			float m = MarkDirty().GetClutchInput();
			float n = MarkDirty().GetSteerInput();
			float o = MarkDirty().GetJumpInput();
			// Unsmoothed path: the pedal and its negation each pass through MathUtil.b with 0 into
			// slots 0 and 1.
			if (!smoothingEnabled) {
				CurrentValues[0] = ClientUpdate.MathUtil.b(l, 0);
				CurrentValues[1] = ClientUpdate.MathUtil.b(-l, 0);
				CurrentValues[3] = m;
				CurrentValues[4] = o;
			} else {
				// Smoothed path: the newest pedal and clutch values enter the ring, then the
				// five-slot averages are used, so a pedal history of 1, 1, 1, 0, 0 gives 0.6.
				// Until five samples have been written, the zero-filled slots pull the average
				// down.
				pedalHistory[historyIndex] = l;
				clutchHistory[historyIndex] = m;
				historyIndex++;
				if (historyIndex>=5) {
					historyIndex=0;
				}
				float p=0f;
				float q=0f;
				for (int r=0; r<5; r++) {
					p+=pedalHistory[r];
					q+=clutchHistory[r];
				}
				float s=p/5;
				CurrentValues[0] = ClientUpdate.MathUtil.b(s, 0);
				CurrentValues[1] = ClientUpdate.MathUtil.b(-s, 0);
				CurrentValues[4] = o;
				CurrentValues[3] = q/5;
			}
			// Steering is written unsmoothed in both branches.
			CurrentValues[2] = n;
		}		
		
	}

}
