/*
 * Holds an interactive item kind and a player-only flag for a scene object.
 */
using App.Hud;
using System.Runtime.CompilerServices;
using UnityEngine;

public class EnvParams : MonoBehaviour
{
	public InteractiveManager.InteractiveKind Itemtype;
	public bool PlayerOnly;
}
