/*
 * Unity component whose only content is a public ControlNode field; it defines no methods.
 */
using UnityEngine;
using Core;

public class ScriptControlProxy : MonoBehaviour {
	public ControlNode ControlNode;
}
