/*
 * Race manager that uses a ControlSchemeSelector as its control sampler and reports each sampler
 * change to the RaceHud. A null sampler leads to HandleRivalEvent(null), which sets up replay
 * controls. Otherwise the selector's current scheme is passed. An EquipItemMessage event is logged
 * and followed by GetDepth().
 */
using App.Hud;
using App.Screens;
using Startup;

using App.Achievements;

namespace App
{
	
	public class RaceSessionState : RaceManager
	{
		
		public RaceSessionState()
		{			
		}
		
		public override ControlSamplerBase CreateDefaultScene()
		{
			ControlSchemeSelector l = new ControlSchemeSelector();
			return l;
		}
		
		public override void OnSceneChanged(ControlSamplerBase q)
		{
			base.OnSceneChanged(q);
			if (q==null) {
				SceneState.aM<RaceHud>().HandleRivalEvent(null);
			} else {								
				// Any non-null sampler is treated as a ControlSchemeSelector.
				ControlSchemeSelector l = q as ControlSchemeSelector;
				SceneState.aM<RaceHud>().HandleRivalEvent(l.MarkDirty());
			}			
		}

		public override void OnEvent(object q, ref bool r)
		{
			base.OnEvent(q, ref r);
			if (q is GameShopState.EquipItemMessage) {
				Core.Logger.A(LogCat.PHYSICS, "ItemEquippedEvent, updating appearance");
				this.GetDepth();
			}
		}
		
	}
	
}
