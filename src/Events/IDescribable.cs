/*
 * Implemented by objects that can give a text description of themselves.
 */
using UnityEngine;

namespace Events
{
    public interface IDescribable
    {
        string Describe();
    }
}
