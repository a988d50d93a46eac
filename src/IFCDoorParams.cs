/*
 * Plain data for a door: its type, two panel counts (1 and 0 by default) and openness.
 */
using System;

public class IFCDoorParams {
	public Door.Type type;

	public int numPanels1 = 1;
	public int numPanels2 = 0;

    public float openness = 0f;

}
