using App2;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;

namespace App
{
	/// <summary>Represents a popup shown when a sponsored ski has been won.</summary>
	public class SponsoredSkiWinState : SceneState
	{
		public Button ButtonOk;
		public Text Text;

		public SponsoredSkiWinState()
		{
		}

		/// <inheritdoc />
		public override void OnActivate()
		{
			base.OnActivate();
			// Stays active while shown so it can block the results screen until OK removes it.
			KeepActive = true;

			ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateGameRaceSponsoredSki", null));
			// The text id is the label's full id with the suffix ".Won".
			Text.SetText(StringTable.Translate(Text.GetFullId() + ".Won"));
			ButtonOk.OnTouchUp = OnOkButton;
		}

		/// <summary>Handles TouchUp event on <see cref="ButtonOk"/>.</summary>
		private void OnOkButton(Button button)
		{
			RemoveSelf();
		}
	}
}
