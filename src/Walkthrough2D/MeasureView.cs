/*
 * Links a measurable to an entity. A new view starts with one shared do-nothing measurable, so it
 * can be called before a real one is assigned.
 */
using UnityEngine;

namespace Walkthrough2D
{
	public sealed class MeasureView : BaseComponent
	{
		public static readonly WalkthroughMeasurable Empty = new UnMeasurable();

		public WalkthroughMeasurable measurable;

		public MeasureView()
		{
			this.measurable = Empty;
		}

		private sealed class UnMeasurable : WalkthroughMeasurable
		{
			public void Create()
			{
			}

			public void Destroy()
			{
			}

			public void Refresh()
			{
			}
		}
	}
}
