/*
 * Places one cube for each distinct material used anywhere in the hierarchy under this object's
 * topmost ancestor, parented to the scene's single enabled main camera. ClearSwatches destroys
 * those cubes. SpawnSwatches logs and stops if there are no renderers, no camera-tagged object,
 * more than one, or one without an enabled Camera.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;


public class ShaderDatabase : MonoBehaviour
{
    GameObject[] planes;
	
	
	public void ClearSwatches()
	{
		if(planes!=null)
		{
			foreach(GameObject go in planes)
				Destroy(go);			
		}
		
	}

	public void SpawnSwatches()
	{
		GameObject rootGameObject = this.gameObject;
		
		// Climbs to the topmost ancestor, so the search covers relatives of this object and not
		// just its children.
		while( rootGameObject.transform.parent != null)
		{
			rootGameObject = rootGameObject.transform.parent.gameObject;
		}
		
		Renderer[] renderers = rootGameObject.GetComponentsInChildren<Renderer>();
		if(renderers == null || renderers.Length == 0)
		{
			Logger.LogError("There are no Renderers in/below " + this.gameObject.name, this.gameObject);
			return;
		}
		
		List<Material> materials = new List<Material>();
		foreach(Renderer renderer in renderers)
		{
			foreach(Material mat in renderer.sharedMaterials)
			{
				if( false == materials.Contains(mat) )
				{
					materials.Add(mat);
				}
			}
		}
		if(materials.Count == 0)
		{
			return;
		}

		GameObject[] mainCamera = GameObject.FindGameObjectsWithTag("MainCamera");
		if(mainCamera == null || mainCamera.Length == 0)
		{
			Logger.LogError("No MainCamera found", null);
			return;
		}
		if(mainCamera.Length > 1)
		{
			Logger.LogError("More than one MainCamera found!", null);
			return;
		}

		Camera camera = mainCamera[0].GetComponent<Camera>();
		if(camera == null)
		{
			Logger.LogError("GameObject tagged as MainCamera has no camera", mainCamera[0]);
			return;
		}
		if(camera.enabled == false)
		{
			Logger.LogError("MainCamera is disabled", mainCamera[0]);
			return;
		}


		planes = new GameObject[ materials.Count ];
		
		for(int i = 0; i < materials.Count; i++)
		{
			planes[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
			planes[i].transform.parent = mainCamera[0].transform;
			planes[i].transform.localPosition = Vector3.zero;
			Vector3 pos = planes[i].transform.localPosition;
			// Cubes line up ahead of the camera starting 4 units out and spaced 0.5 apart, so the
			// third material sits at 5.
			pos.z += 4.0f + i*0.5f;
			planes[i].transform.localPosition = pos;
            planes[i].renderer.material = materials[i];
		}
	}
}
