/*
 * Three ordered levels: Low is 0, Mid is 1 and High is 2.
 */
using UnityEngine;
namespace Events
{
    public enum Level
    {
        Low = 0,
        Mid = 1,
        High = 2,
    }
}
