/*
 * A contact handler that gets two points, three presets and a distance.
 */
using UnityEngine;
using App.Configuration;
using Dynamics;

namespace Events
{
    public delegate void ContactCallback(Point pA, Point pB, MotorPreset vcA, MotorPreset vcB, MotorPreset intersection, float distance);
}
