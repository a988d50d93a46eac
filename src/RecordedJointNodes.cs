/*
 * Keeps a static list of labelled joint-node snapshots and a cursor into it for stepping through
 * them and drawing the selected one. Index -1 means no snapshot is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecordedJointNodes
{
    public        static int                           current;
    public        static List<RecordedJointNodes>      states       = new List<RecordedJointNodes>();

    public        string                               label;
	public        List<JointNode>                      nodes;
    public        WallVec                              seedWallVec;
    public        float                                alignmentOffset;
    public        float                                alignmentOffset2;

    public static void Clear()
    {
        states.Clear();
        current = -1;
    }
    
    public static void Record(string title)
    {
    }
    
    // step is +1 or -1 dependong on direction of user request
    public static void ShowNextState(int step)
    {
        // The cursor cycles through -1 as well. Example with three states: from 2, +1 gives -1;
        // from -1, -1 gives 2.
        current += step;
        if (current >= states.Count)
            current = -1;
        else if (current < -1)
            current = states.Count-1;
    }
    
    /// <summary>
    /// Does nothing at -1 or out of range. Otherwise it draws the snapshot with a label such as
    /// "2/3: " followed by its label.
    /// </summary>
    public static void Show()
    {
        if (current < 0 || current >= states.Count)
            return;
                        
        RecordedJointNodes state = states[current];
        JointNode.DrawNodes(
            state.nodes,
            "" + (current + 1) + "/" + states.Count + ": " + state.label,
            0,
            state.seedWallVec,
            state.alignmentOffset,
            state.alignmentOffset2
        );
    }
}
