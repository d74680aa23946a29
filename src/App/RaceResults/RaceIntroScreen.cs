/*
 * Scene state that adds nothing beyond an empty constructor.
 */
using Startup;

namespace App.RaceResults
{
	public class RaceIntroScreen : SceneState
	{
		public RaceIntroScreen()
		{
		}
	}
}
