/*
 * Contract for anything that exposes a direction vector.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch 
{
    public interface Directable
    {
        Vector3 direction { get; }
    }
}
