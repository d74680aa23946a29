/*
 * Adds up time and integral sums per category in two parallel five-slot arrays, one slot for each
 * category 0 to 4, and also counts impressions. Callers add with AddTime and AddIntegral, read
 * with GetTime and GetIntegral, and clear both sums with Reset.
 */
using UnityEngine;

public class AdCategoryTracker
{
	public const int MAXCATEGORIES = 5;

	private float[] mTimes = new float[5];

	private float[] mIntegrals = new float[5];

	private int mImpressionCount;

	public void IncrementImpressions()
	{
		this.mImpressionCount++;
	}

	/// <summary>
	/// The range check runs only inside the editor. In a player build, an index outside 0..4 goes
	/// straight to the array, which throws IndexOutOfRangeException.
	/// </summary>
	public void AddIntegral(float element, int category)
	{
		if (UnityEngine.Application.isEditor)
		{
			Core.Logger.A(category >= 0 && category < this.mIntegrals.Length, "Invalid category");
		}
		this.mIntegrals[category] += element;
	}

	public void AddTime(float element, int category)
	{
		if (Application.isEditor)
		{
			Core.Logger.A(category >= 0 && category < this.mTimes.Length, "Invalid category");
		}
		this.mTimes[category] += element;
	}

	/// <summary>
	/// Clears both sums for all five categories but leaves mImpressionCount as it is.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < 5; i++)
		{
			this.mTimes[i] = 0f;
			this.mIntegrals[i] = 0f;
		}
	}

	public float GetIntegral(int category)
	{
		if (UnityEngine.Application.isEditor)
		{
			Core.Logger.A(category >= 0 && category < this.mIntegrals.Length, "Invalid category");
		}
		return this.mIntegrals[category];
	}

	public float GetTime(int category)
	{
		if (Application.isEditor)
		{
			Core.Logger.A(category >= 0 && category < this.mTimes.Length, "Invalid category");
		}
		return this.mTimes[category];
	}
}
