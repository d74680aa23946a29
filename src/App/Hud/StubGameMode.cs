/*
 * Declares a partial GameModeBase subclass whose constructor does nothing.
 */
using App.Achievements;

using ClientUpdate;


using UnityEngine;

namespace App.Hud
{
	public partial class StubGameMode : GameModeBase
	{
		public StubGameMode()
		{
		}
	}
}
