/*
 * Contract that gives a key string and a SelectionGroupType for accordion selection.
 */
namespace Walkthrough2D.Sketch
{
    public interface IAccordionInfo
    {
        string selectAccordionKey { get; }

        SelectionGroupType selectAccordionGroup { get; }
    }
}
