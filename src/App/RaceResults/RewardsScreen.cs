/*
 * Fills the reward slots of the results canvas. Images named from ImageReward and labels named
 * from LabelReward are paired in the order the canvas returns them. Each race manager reward gives
 * one pair its icon and text, rewards beyond the available slots are dropped, and leftover slots
 * are hidden.
 */
namespace App.RaceResults
{
	using App.Configuration;
	using App.Hud;
	using App2;
	using Magic.Gui.Unity.Controls;
	using Startup;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class RewardsScreen : SceneState
	{
		public Magic.Gui.Unity.Controls.Canvas CanvasRoot;
		private RaceManager raceManager;

		public override void OnActivate()
		{
			base.OnActivate();
			this.raceManager = TickGuarded<RaceManager>();
			List<Magic.Gui.Unity.Controls.Image> images = System.Linq.Enumerable.ToList<Magic.Gui.Unity.Controls.Image>(this.CanvasRoot.GetAllControlsByType<Magic.Gui.Unity.Controls.Image>());
			images.RemoveAll((Magic.Gui.Unity.Controls.Image image) => !image.i().StartsWith("ImageReward"));
			List<Magic.Gui.Unity.Controls.Label> labels = System.Linq.Enumerable.ToList<Magic.Gui.Unity.Controls.Label>(this.CanvasRoot.GetAllControlsByType<Magic.Gui.Unity.Controls.Label>());
			labels.RemoveAll((Magic.Gui.Unity.Controls.Label label) => !label.i().StartsWith("LabelReward"));
			foreach (string key in this.raceManager.Rewards.Keys)
			{
				RaceManager.RewardEntry reward = this.raceManager.Rewards[key];
				// Relies on having at least as many reward labels as images, since labels[0] is
				// used whenever an image remains.
				if (images.Count > 0)
				{
					// The reward's icon path is loaded as a texture for this screen.
					images[0].A(ResourceLoader.A((ScreenContext)this, reward.Icon) as Texture2D);
					labels[0].A(reward.Text);
					images.RemoveAt(0);
					labels.RemoveAt(0);
				}
				else
				{
					break;
				}
			}
			foreach (Magic.Gui.Unity.Controls.Image image in images)
			{
				image.aRf = false;
			}
			foreach (Magic.Gui.Unity.Controls.Label label in labels)
			{
				label.aRf = false;
			}
		}
	}
}
