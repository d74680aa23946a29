/*
 * In Awake, stores the resource path reported by the configuration loader and the object's
 * hierarchy path from the root, such as "Root/Child/Self". If the loader gives null, both fields
 * keep their previous values.
 */
using UnityEngine;


using Startup;

public class PlaymodePersistScript : MonoBehaviour
{
	#region serialized

	public string ScenePath;
	public string ObjectIdentifier;

	#endregion

	#region unity api

	public void Awake()
	{
		var ci = SceneState.TickGuarded<App.Configuration.ResourceLoader>().w();
		if(ci == null)
		{
			Core.Logger.a("AssetBundleManager.CurrentlyLoadedScene is NULL", null);
			return;
		}
		ScenePath = ci.ResourcePath;
		Transform t = this.transform;
		string fullName = t.name;
		while(t.parent != null)
		{
			t = t.parent;
			fullName = t.name + "/" + fullName;
		}
		ObjectIdentifier = fullName;
	}

	#endregion
}
