/*
 * Defines the five settings sections, each with header text and a fixed height, and the order in
 * which they are handed to the accordion view.
 */
using System.Collections.Generic;
using AccordionUI;

public static class SettingSectionHelper
{
    public static readonly SectionViewData General     = new SectionViewData().SetHeaderText("General Settings").SetHeight(700f);
    public static readonly SectionViewData Movement    = new SectionViewData().SetHeaderText("Walk Speed").SetHeight(400f);
    public static readonly SectionViewData Lighting    = new SectionViewData().SetHeaderText("Lighting").SetHeight(265f);
    public static readonly SectionViewData VR          = new SectionViewData().SetHeaderText("Virtual Reality").SetHeight(400f);
    public static readonly SectionViewData Advance     = new SectionViewData().SetHeaderText("Advanced Setting").SetHeight(700f);


    public static IEnumerable<SectionViewData> Sections = new SectionViewData[]
    {
        General,
        Movement,
        Lighting,
        VR,
        Advance
    };

    /// <summary>
    /// A literal, not derived from Sections, so it has to be kept equal to that array's length by
    /// hand.
    /// </summary>
    public const int SectionCount = 5;
}
