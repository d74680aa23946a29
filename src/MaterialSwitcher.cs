/*
 * Switches every renderer below this object between material variants chosen by EMaterial. Awake
 * replaces each assigned entry with its own copy, and OnDestroy destroys those copies.
 * SetMaterialMode walks the whole hierarchy, sets renderer visibility and any Lod on a renderer's
 * parent, and moves renderers still using OriginalMaterial onto the chosen variant.
 * OriginalMaterial then becomes that variant, so the next call swaps those renderers again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;


public class MaterialSwitcher : MonoBehaviour
{
   

	/// <summary>
	/// Each member's numeric value is used as the index into Materials, so the array order must
	/// match, from OPAQUE at 0 to CUSTOMIZER at 3.
	/// </summary>
	public enum EMaterial
	{
        OPAQUE,
        TRANSPARENT,
        TRANSPARENT_LEGACY,
        CUSTOMIZER,
      
	}

    public Material[] Materials;
    public Material OriginalMaterial;

    private int mCurrIndex = -1;
    private bool mVisible;    

	public void Awake()
	{
		// Create the material instances for every spot
		for (int i=0; i<Materials.Length; i++) {
			if(Materials[i] != null)
				Materials[i] = new Material( Materials[i] );
		}
	}

    public Material GetActiveMaterial()
    {
        // Before any mode is set the index is -1, and the original material is returned.
        if (mCurrIndex < 0)
            return OriginalMaterial;

        return Materials[mCurrIndex];
    }

    public void OnDestroy()
    {
        for(int i = 0; i < Materials.Length ; i++)
        {
            if(Materials[i] != null)
            {
                Destroy(Materials[i]);
                Materials[i] = null;                
            }
        }
    }
    public void Start ()
    {
        if (mCurrIndex == -1)
        {
            SetMaterialMode(EMaterial.OPAQUE, true);
        }
    }

    public void SetMaterialMode(EMaterial type, bool visible)
    {
        mCurrIndex = (int)type;
        if (mCurrIndex < 0 || mCurrIndex >= Materials.Length)
        {
            Logger.LogError(name + " is missing Materials. Trying to access at index " + mCurrIndex, this.gameObject);
            return;
        }
        // Skips the walk when this variant is already applied with the same visibility.
        if (OriginalMaterial == Materials[mCurrIndex] && mVisible == visible)
        {
            return;
        }
        mVisible = visible;
        
        // Depth-first walk with an explicit stack, starting at this object itself, so the root's
        // own renderer is handled too.
        Stack<Transform> stack = new Stack<Transform>();
        stack.Push(this.transform);
        while (stack.Count > 0)
        {
            Transform element = stack.Pop();
            
            for (int i = 0; i < element.childCount; i++)
            {
                stack.Push(element.GetChild(i));
            }
            
            GameObject g = element.gameObject;

            if( g == null)
            	continue;
            
            if( g.renderer != null)
            {
                if (g.transform.parent != null)
                {
                    GameObject parent = g.transform.parent.gameObject;
                    Lod lod = parent.GetComponent<Lod>();
                    if (lod != null)
                    {
                        lod.enabled = visible;
                        lod.UpdateLod();
                    }
                }

                g.renderer.enabled = visible;
                if (g.renderer.sharedMaterial == OriginalMaterial)
                {
                    g.renderer.sharedMaterial = Materials[mCurrIndex];
                }
            }
        }
        OriginalMaterial = Materials[mCurrIndex];
    }
}
