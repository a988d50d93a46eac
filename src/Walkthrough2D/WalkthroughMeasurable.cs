/*
 * Contract with create, refresh and destroy steps for a measurable view.
 */
using UnityEngine;

namespace Walkthrough2D
{
    public interface WalkthroughMeasurable
    {
        void Create();

        void Refresh();

        void Destroy();
    }
}
