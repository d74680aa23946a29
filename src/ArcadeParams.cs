/*
 * Inspector values for an arcade item: kind, move direction and frequency.
 */
using UnityEngine;

public class ArcadeParams : MonoBehaviour
{
	public enum ItemKind
	{
		Kind0 = 0 ,
		Kind1 ,
		Kind2,
		Kind3 ,
		Kind4
	}
	
	public ItemKind Itemtype;
	public Vector3 MoveDirection;
	public float Frequency;
}
