/*
 * Scene state that adds nothing to its base's construction or activation.
 */
using Startup;

namespace App.Screens
{
	public class BasicScreen : SceneState
	{
		// constructor	
		public BasicScreen ()
		{
		}

		
		public override void OnActivate ()
		{
			base.OnActivate();
		}
	}
}
