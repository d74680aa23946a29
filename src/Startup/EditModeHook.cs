/*
 * Component that also runs in edit mode and whose Awake does nothing.
 */
using UnityEngine;

namespace Startup
{
	[ExecuteInEditMode]
	public class EditModeHook : MonoBehaviour
	{
		public void Awake()
		{
		}
	}
}
