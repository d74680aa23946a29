/*
 * Controls the look of a bike and rider at runtime. Awake replaces every assigned material with a
 * copy owned by this component, and OnDestroy destroys the bike and biker copies. ApplyMaterials
 * walks the object's hierarchy, shows or hides renderers, swaps matching materials for the chosen
 * variants and then records those variants as the new originals. Each Update samples a light
 * intensity from a feature-map texture at the biker's viewport position and a distance-based alpha
 * toward Target. It then writes both into the active materials' colors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BikerAppearance : MonoBehaviour
{
	public Material[] BikerMaterials;
	public Material[] BikeMaterials;

	public Material OriginalBikerMaterial;
	public Material OriginalBikeMaterial;
	public Material TransparentPartsMaterial;
	public Material ShadowBlobMaterial;

    /// <summary>
    /// Visibility last applied by ApplyMaterials; part of its no-change check.
    /// </summary>
    private bool m_Visible = false;

	// properties
	public Transform MyTransform;
	/// <summary>
	/// When set, the biker's alpha drops as it comes within MaxDistance of this transform.
	/// </summary>
	public Transform Target;
	
	public Camera FeatureCam;
	public FeatureMapTexture FeatureMap;
	
	/// <summary>
	/// MinDistance to MaxDistance is the range over which alpha rises from 0.25 to 1; MaxDistance
	/// must exceed MinDistance to avoid dividing by zero.
	/// </summary>
	public float MaxDistance = 10.0f;
	public float MinDistance = 3.0f;

	// internals
	int m_BikeMaterialIndex = -1;
	int m_BikerMaterialIndex = -1;
	
	/// <summary>
	/// Base tints read once from the original materials; each frame they are scaled by Intensity.
	/// </summary>
	Color m_FeatureColor;
	Color m_FeatureColorBiker;

	float m_Alpha;
	float m_Intensity;

    public float Alpha
    {
        get { return this.m_Alpha; }
        private set { this.m_Alpha=value; }
    }

    public float Intensity
    {
        get { return this.m_Intensity; }
        private set { this.m_Intensity=value; }
    }

    public void ResetAlpha()
    {
        this.Alpha = 1.0f;
    }
	
	public void Awake()
	{
		for(int i = 0; i < BikerMaterials.Length; ++i)
		{
			if(BikerMaterials[i] != null)
			{
				// The copy means per-frame color changes affect only this biker, not every object
				// that shares the asset material.
				BikerMaterials[i] = new Material(BikerMaterials[i]);
			}
		}
		
		for(int i = 0; i < BikeMaterials.Length; ++i)
		{
			if(BikeMaterials[i] != null)
			{
				BikeMaterials[i] = new Material(BikeMaterials[i]);
			}
		}
		
		if(TransparentPartsMaterial != null)
		{
			TransparentPartsMaterial = new Material(TransparentPartsMaterial);
		}
		
		if(ShadowBlobMaterial != null)
		{
			ShadowBlobMaterial = new Material(ShadowBlobMaterial);
		}
		
		// Both original materials must be assigned by now, since InitFeatureColors reads them
		// without a null check.
		InitFeatureColors();

        this.Intensity = 1.0f;
	}

    public Material GetBikeMaterial()
    {
        if (this.m_BikeMaterialIndex < 0)
        {
            return this.OriginalBikeMaterial;
        }

        return this.BikeMaterials[this.m_BikeMaterialIndex];
    }

    public Material GetBikerMaterial()
    {
        if (this.m_BikerMaterialIndex < 0)
        {
            return this.OriginalBikerMaterial;
        }

        return this.BikerMaterials[this.m_BikerMaterialIndex];
    }

    public void OnDestroy()
    {
        for (int i = 0; i < this.BikeMaterials.Length; ++i)
        {
            if (this.BikeMaterials[i] != null)
            {
                // Only the copies made in Awake are destroyed here; each slot is nulled so it is
                // not used again.
                UnityEngine.Object.Destroy(this.BikeMaterials[i]);

                this.BikeMaterials[i] = null;
            }
        }

        for (int i = 0; i < this.BikerMaterials.Length; ++i)
        {
            if (this.BikerMaterials[i] != null)
            {
                UnityEngine.Object.Destroy(this.BikerMaterials[i]);
                
                this.BikerMaterials[i] = null;
            }
        }

        if (this.TransparentPartsMaterial != null)
        {
            UnityEngine.Object.Destroy(this.TransparentPartsMaterial);
        }

        if (this.ShadowBlobMaterial != null)
        {
            UnityEngine.Object.Destroy(this.ShadowBlobMaterial);
        }
    }

	public void Start()
	{
        if (MyTransform == null)
        {
            MyTransform = this.transform;
        }

        // The index stays -1 when no entry equals the original material by reference.
        if (BikerMaterials.Length > 0)
        {
            for (int i = 0; i < BikerMaterials.Length; ++i)
            {
                if (BikerMaterials[i] == OriginalBikerMaterial)
                {
                    m_BikerMaterialIndex = i;
                    break;
                }
            }	
        }

        if (BikeMaterials.Length > 0)
        {
            for (int i = 0; i < BikeMaterials.Length; ++i)
            {
                if (BikeMaterials[i] == OriginalBikeMaterial)
                {
                    m_BikeMaterialIndex = i;
                    break;
                }
            }	
        }

        // If no object has this name, FeatureCam and FeatureMap keep their inspector values.
        GameObject tFeaturCam = GameObject.Find("CameraLightFeaturemap");
        
        if(tFeaturCam)
        {
            this.FeatureCam = tFeaturCam.GetComponent<Camera>();
            this.FeatureMap = tFeaturCam.GetComponent<FeatureMapTexture>();
        }
    }

    private void InitFeatureColors()
	{
		// Defaults to white; _Color is preferred and _DiffuseColor is the fallback. The biker tint
		// below uses the same order.
		m_FeatureColor = Color.white;
		
		// load feature color from bike material
		if (OriginalBikeMaterial.HasProperty("_Color") == true)
		{
			m_FeatureColor = OriginalBikeMaterial.color;
		}
		else if (OriginalBikeMaterial.HasProperty("_DiffuseColor") == true)
		{
			m_FeatureColor = OriginalBikeMaterial.GetColor("_DiffuseColor");
		}
		
		m_FeatureColorBiker = Color.white;
		if (OriginalBikerMaterial.HasProperty("_Color") == true)
		{
			m_FeatureColorBiker = OriginalBikerMaterial.color;
		}
		else if (OriginalBikerMaterial.HasProperty("_DiffuseColor") == true)
		{
			m_FeatureColorBiker = OriginalBikerMaterial.GetColor("_DiffuseColor");
		}
	}
	
	public void ApplyMaterials(int subKartIndex, int subBikerIndex, bool visible)
	{	
		// Out-of-range indices are logged and the call ends before anything changes, including
		// visibility.
		if(subKartIndex < 0 || subKartIndex >= BikeMaterials.Length)
		{
			Core.Logger.Error(base.name + " is missing Materials. Trying to access at index " + subKartIndex, gameObject);
			return;
		}
		
		if (subBikerIndex < 0 || subBikerIndex >= BikerMaterials.Length)
		{
			Core.Logger.Error(base.name + " is missing Materials. Trying to access at index " + subBikerIndex, gameObject);
			return;
		}

		m_BikerMaterialIndex = subBikerIndex;
		m_BikeMaterialIndex = subKartIndex;
		
		// If both chosen entries already are the originals and visibility is the same, the
		// hierarchy walk is skipped.
		if (OriginalBikerMaterial == BikerMaterials[m_BikerMaterialIndex] && OriginalBikeMaterial == BikeMaterials[m_BikeMaterialIndex] &&
			m_Visible == visible)
		{
			// do not change, is the same :)
			return;
		}

		m_Visible = visible;

		// Depth-first walk with an explicit stack, starting at this object itself. Children are
		// pushed before the checks, so the continue statements below never cut off a subtree.
		Stack<Transform> stack = new Stack<Transform>();
		
		stack.Push(base.transform);

        while (stack.Count > 0)
        {
            Transform trans = stack.Pop();
			
            for (int i = 0; i < trans.childCount; ++i)
            {
                stack.Push(trans.GetChild(i));
            }

            GameObject go = trans.gameObject;
			
            if (go == null)
            {
                continue;
            }

            if (go.renderer)
            {
                #region Parts

                if (go.renderer != null)
                {
                    if (go.transform.parent)
                    {
                        GameObject parTrans = go.transform.parent.gameObject;

                        // A Lod component on the renderer's parent is switched and refreshed
                        // together with the renderer's visibility.
                        Lod lodComponent = parTrans.GetComponent<Lod>();

                        if (lodComponent)
                        {
                            lodComponent.enabled = visible;
                            lodComponent.Refresh();
                        }
                    }

                    go.renderer.enabled = visible;
                }

                #endregion


                #region Material

                // Bike and biker materials are matched by reference to the current originals;
                // glass and shadow blob materials are matched by name.
                if (go.renderer.sharedMaterial == null)
                {
                    continue;
                }

                // replace bikemats
                if (go.renderer.sharedMaterial == this.OriginalBikeMaterial)
                {
                    go.renderer.sharedMaterial = this.BikeMaterials[this.m_BikeMaterialIndex];
                }
                // replace bikermats
                else if (go.renderer.sharedMaterial == this.OriginalBikerMaterial)
                {
                    go.renderer.sharedMaterial = this.BikerMaterials[this.m_BikerMaterialIndex];
                }
                // replace glass mats
                else if (go.renderer.sharedMaterial.name.CompareTo("bike_defaultTransParts") == 0)
                {
                    go.renderer.sharedMaterial = this.TransparentPartsMaterial;
                }
                // replace blob mats
                else if (go.renderer.sharedMaterial.name.CompareTo("shadowBlob") == 0)
                {
                    go.renderer.sharedMaterial = this.ShadowBlobMaterial;
                }

                #endregion
            }
        }
		
		// The chosen variants become the originals, so a later call finds them on the renderers by
		// reference and can swap them again.
		OriginalBikeMaterial = BikeMaterials[m_BikeMaterialIndex];
		OriginalBikerMaterial = BikerMaterials[m_BikerMaterialIndex];
	}
	
	public void Update()
	{
		// Intensity falls back to 1 whenever no feature map is sampled this frame.
		this.Intensity = 1.0f;

        if (this.FeatureCam != null && this.FeatureMap != null)
		{
			// destroyed
			if (this.FeatureMap.gameObject.activeInHierarchy == false)
			{
				// Both references are dropped, so later frames skip sampling and keep intensity 1.
				this.FeatureMap = null;
                this.FeatureCam = null;
			}
			else
			{
				Texture2D tTexture2D = this.FeatureMap.FeatureMap;

				// The camera aspect is matched to the texture so viewport coordinates line up with
				// texture UVs.
				float ratio = (float)tTexture2D.width/tTexture2D.height;

				this.FeatureCam.aspect = ratio;

				Vector3 mScreenPos = this.FeatureCam.WorldToViewportPoint(this.MyTransform.position);

				// The texture's alpha at the biker's viewport point, bilinearly filtered, is the
				// light intensity.
				this.Intensity = tTexture2D.GetPixelBilinear(mScreenPos.x, mScreenPos.y).a;
			}
		}

        // occlusion
		this.Alpha = 1.0f;
		
        if (this.Target != null)
		{
			float tDistance = Vector3.Distance(this.MyTransform.position, this.Target.position);

            // opacity
			this.Alpha = 0.25f;
            
            // distance test
			if (tDistance > this.MaxDistance)
			{
				this.Alpha = 1.0f;
			}
			else if (tDistance > this.MinDistance)
			{
                // Example with Min 3 and Max 10: at distance 6.5, (3.5 / 7) + 0.25 = 0.75. At
                // distance 8.25 and beyond the sum reaches 1 and is clamped, and at 3 or less
                // alpha stays 0.25.
                this.Alpha = (tDistance - this.MinDistance) / (this.MaxDistance - this.MinDistance) + this.Alpha;
                
                if (this.Alpha > 1.0f)
				{
					this.Alpha = 1.0f;
				}
			}
		}
		
		ApplyFeatureColors();
	}

    /// <summary>
    /// _Color is preferred over _DiffuseColor; intensity is written only when the shader has
    /// _Intensity.
    /// </summary>
    private void SetMaterialColor(Material mat, Color matCol, float matInt)
    {
        // Set color
        if (mat.HasProperty("_Color"))
        {
            mat.color = matCol;
        }
        else if (mat.HasProperty("_DiffuseColor"))
        {
            mat.SetColor("_DiffuseColor", matCol);
        }

        // Set intensity ( Light Intesity )
        if (mat.HasProperty("_Intensity"))
        {
            mat.SetFloat("_Intensity", matInt);
        }
    }
	
	private void ApplyFeatureColors()
	{
        // RGB is the stored tint scaled by Intensity, so 0.5 halves it, and alpha is the distance
        // alpha. The transparent parts reuse the bike tint, while the shadow blob stays white at
        // intensity 1 with only alpha changing.
        if (this.m_BikerMaterialIndex > -1)
        {
            Color tColor = new Color(this.m_FeatureColorBiker.r * this.Intensity, this.m_FeatureColorBiker.g * this.Intensity, this.m_FeatureColorBiker.b * this.Intensity, this.Alpha);

            this.SetMaterialColor(this.BikerMaterials[this.m_BikerMaterialIndex], tColor, this.Intensity);
        }
		
        if(this.m_BikeMaterialIndex > -1)
        {
            Color tColor = new Color(this.m_FeatureColor.r * this.Intensity, this.m_FeatureColor.g * this.Intensity, this.m_FeatureColor.b * this.Intensity, this.Alpha);

            this.SetMaterialColor(this.BikeMaterials[this.m_BikeMaterialIndex], tColor, this.Intensity);
        }

        if (this.TransparentPartsMaterial != null)
        {
            Color tColor = new Color(this.m_FeatureColor.r * this.Intensity, this.m_FeatureColor.g * this.Intensity, this.m_FeatureColor.b * this.Intensity, this.Alpha);
            
            this.SetMaterialColor(this.TransparentPartsMaterial, tColor, this.Intensity);
        }

        if (this.ShadowBlobMaterial != null)
		{
			Color tColor = new Color(1, 1, 1, Alpha);

            this.SetMaterialColor(this.ShadowBlobMaterial, tColor, 1.0f);
		}
	}
}
