/*
 * Declares an abstract SceneState subclass that adds no members.
 */
namespace Startup
{
	public abstract class StartupStateBase : SceneState
	{
	}
}
