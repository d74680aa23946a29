/*
 * Holds a group's ad settings as a Unity asset. Editions and Textures are parallel lists, so index
 * i pairs an edition name with its texture name. Add, remove and sort each log an error and do
 * nothing when the two lists differ in length, because every edit changes both lists at the same
 * index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AdGroup : ScriptableObject
{
	public int Id = -1;

	public string Name;

	public Vector2 AdrectUv0 = default(Vector2);

	public Vector2 AdrectUv1 = new Vector2(1f, 1f);

	public List<string> Editions = new List<string>();

	public List<string> Textures = new List<string>();

	public bool Removeable;

	public int AdRefCount
	{
		get;
		set;
	}

	public int BannerId
	{
		get;
		set;
	}

	/// <summary>
	/// A new edition starts with an empty texture name so that both lists keep the same length.
	/// </summary>
	public void AddEdition(string editionName)
	{
		if (this.Editions.Count != this.Textures.Count)
		{
			Core.Logger.a("Ad Group '" + base.name + "' Editions and Textures do not match.", null);
			return;
		}
		this.Editions.Add(editionName);
		this.Textures.Add(string.Empty);
	}

	public void RemoveEdition(string editionName)
	{
		if (this.Editions.Count != this.Textures.Count)
		{
			Core.Logger.a("Ad Group '" + base.name + "' Editions and Textures do not match.", null);
			return;
		}
		// Only the first matching edition is removed, and an unknown name leaves both lists
		// unchanged.
		int num = -1;
		for (int i = 0; i < this.Editions.Count; i++)
		{
			if (this.Editions[i] == editionName)
			{
				num = i;
				break;
			}
		}
		if (num >= 0 && num < this.Editions.Count)
		{
			this.Editions.RemoveAt(num);
			this.Textures.RemoveAt(num);
		}
	}

    public void SortEditions()
    {
        if (this.Editions.Count != this.Textures.Count)
        {
            Core.Logger.a("Ad Group '" + base.name + "' Editions and Textures do not match.", null);
            return;
        }
        // The pairs go through a dictionary keyed by edition, so a duplicate edition name makes
        // Add throw ArgumentException before either list is changed.
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        for (int i = 0; i < this.Editions.Count; i++)
        {
            dictionary.Add(this.Editions[i], this.Textures[i]);
        }
        var query = from o in dictionary
                    orderby o.Key
                    select o;
        dictionary = query.ToDictionary(s => s.Key, s => s.Value);

        // Writing back by position keeps each texture beside its edition. For example, [b,a] with
        // [tb,ta] becomes [a,b] with [ta,tb].
        int num = 0;
        foreach (KeyValuePair<string, string> keyValuePair in dictionary)
        {
            this.Editions[num] = keyValuePair.Key;
            this.Textures[num] = keyValuePair.Value;
            num++;
        }
    }
}
