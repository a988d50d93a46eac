/*
 * Records which wall and side a curve label belongs to, and whether it measures the arc height or
 * the chord; Create, Destroy and Refresh do nothing.
 */
namespace Walkthrough2D
{
	public class CurveMeasurable : WalkthroughMeasurable
	{
		public WallMeasurable measurable { get; private set; }
		public WallSide side { get; private set; }
		public bool isArcHeight { get; private set; }

		public CurveMeasurable(WallMeasurable measurable, WallSide side, bool isArcHeight)
		{
			this.measurable = measurable;
			this.side = side;
			this.isArcHeight = isArcHeight;
		}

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
