/*
 * In its first Update, clears the ControlNode tree and destroys every other ControlNode object. It
 * then loads "Init" in the editor or "Init__PRECACHED__" in builds. Finally it marks its own
 * GameObject for destruction after the frame.
 */
using UnityEngine;
using Core;
using App2;

namespace Startup
{
	public class SceneLoader : ScreenContext
	{
		#region public

		public void Update()
		{
			ControlNode.GetRoot().RemoveAllChildren();
			StringTable.Destroy();
			foreach(ControlNode node in FindObjectsOfType(typeof(ControlNode)))
			{
				if(node != null && node != ControlNode.GetRoot())
				{
					DestroyImmediate(node.gameObject);
				}
			}
			DontDestroyOnLoad(this);
			if(Application.isEditor)
			{
				Application.LoadLevel("Init");
			}
			else
			{
				Application.LoadLevel("Init__PRECACHED__");
			}
			Destroy(gameObject);
		}

		#endregion
	}
}
