/*
 * Keeps FeatureMaterials by index, with slot 0 for the contact-crash material and slot 1 for the
 * default, and pairs each material with a Physics.ContactInfo key created on first request.
 * GetKeyForIndex creates each key and records it in both dictionaries, so FindMaterialByKey only
 * finds materials whose key was created there first.
 */
using App.Configuration;
using ClientUpdate;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FeatureMaterialList : MonoBehaviour
{
	public const int CONTACT_CRASH_MATERIAL_IDX = 0;

	public const int ALWAYS_CRASH_MATERIAL_IDX = 255;

	public const int DEFAULT_MATERIAL = 1;

	public List<FeatureMaterial> Materials = new List<FeatureMaterial>();

	private Dictionary<Physics.ContactInfo, FeatureMaterial> materialsByKey = new Dictionary<Physics.ContactInfo, FeatureMaterial>();

	private Dictionary<FeatureMaterial, Physics.ContactInfo> keysByMaterial = new Dictionary<FeatureMaterial, Physics.ContactInfo>();

	public FeatureMaterial ContactCrashMaterial
	{
		get
		{
			// Requires at least one entry, and DefaultMaterial requires two; otherwise the List
			// indexer throws.
			return Materials[0];
		}
	}
	public FeatureMaterial DefaultMaterial
	{
		get
		{
			return Materials[1];
		}
	}

	public FeatureMaterial FindMaterialByKey(Physics.ContactInfo material)
	{
		FeatureMaterial result;
		if (materialsByKey.TryGetValue(material, out result))
		{
			return result;
		}
		return null;
	}

	// The vehicle code looks materials up as Find, by physics key or by index.
	public FeatureMaterial Find(Physics.ContactInfo material) { return FindMaterialByKey(material); }
	public FeatureMaterial Find(int index) { return GetMaterialAt(index); }

	public FeatureMaterial GetMaterialAt(int index)
	{
		if (index >= 0 && index < Materials.Count)
		{
			return Materials[index];
		}
		return null;
	}

	public int IndexOfPhysicMaterial(PhysicMaterial material)
	{
		// Returns the first matching index, or -1 when none matches.
		for (int i = 0; i < Materials.Count; i++)
		{
			if (Materials[i].PhysicsMaterial == material)
			{
				return i;
			}
		}
		return -1;
	}

	public Physics.ContactInfo GetKeyForIndex(int index)
	{
		if (index < 0 || index >= Materials.Count)
		{
			return null;
		}

		var featurematerial = Materials[ index ];
		// A material without a PhysicsMaterial gets no key.
		if( featurematerial.PhysicsMaterial == null )
		{
			return null;
		}

		Physics.ContactInfo result;
		if(keysByMaterial.TryGetValue( featurematerial, out result ))
		{
			return result;
		}

		// The key is made once per material and reused afterwards, so repeated calls return the
		// same instance.
		result = new Physics.ContactInfo(0, featurematerial.PhysicsMaterial.staticFriction);
		keysByMaterial.Add( featurematerial, result );
		materialsByKey.Add( result, featurematerial );

		return result;
	}

	private FeatureMaterial FindMaterialByPhysicMaterial(PhysicMaterial material)
	{
		int num = IndexOfPhysicMaterial( material );
		if( num < 0 )
		{
			return null;
		}
		return Materials[ num ];
	}
}
