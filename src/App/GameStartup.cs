/*
 * Startup panel that, after base initialization, adds the LiveAssets instance as a child of the
 * root control node.
 */
using Core;
using Startup;

using App.RaceResults;
using App2;

#region Assets/Script/Client/App/GameStartup.cs
namespace App
{
	public class GameStartup : GuiTexturesPanel
	{
		public override void Initialize()
		{
			base.Initialize();

			ControlNode.GetRoot().AddChild(SceneState.TickGuarded<LiveAssets>());
		}
	}
}
#endregion
