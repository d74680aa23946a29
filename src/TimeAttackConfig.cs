/*
 * An inspector-set component holding a bonus time and a lap factor that defaults to 1.
 */
using UnityEngine;

public class TimeAttackConfig : MonoBehaviour {
    public float BonusTime;
    public float LapFactor = 1f;
}
