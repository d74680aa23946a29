/*
 * An empty Unity MonoBehaviour with only a default constructor and no fields or callbacks.
 */
using UnityEngine;

namespace Startup
{
	public class StartupBehaviour : MonoBehaviour
	{
		public StartupBehaviour()
		{
		}
	}
}
