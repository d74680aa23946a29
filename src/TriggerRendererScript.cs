/*
 * Ties the renderers of the listed objects to this component's state: they are hidden on Awake and
 * OnDisable and shown on OnEnable. Null entries and objects without a renderer are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerRendererScript : App2.ScreenContext
{
	public List<GameObject> Targets = new List<GameObject>();
	
	public override void Awake()
	{
		base.Awake();
		foreach (GameObject g in Targets) {
			if (g != null && g.renderer!=null)
				g.renderer.enabled = false;
		}
	}
	
	public override void OnDisable()
	{
		foreach (GameObject g in Targets) {
			if (g!= null && g.renderer!=null)
				g.renderer.enabled = false;
		}
		
		base.OnDisable();
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		foreach (GameObject g in Targets) {
			if (g!=null && g.renderer!=null)
				g.renderer.enabled = true;
		}
	}
}
