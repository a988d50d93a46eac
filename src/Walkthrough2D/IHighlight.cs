/*
 * Contract for something that shows or hides a highlight and reports whether it is shown.
 */
namespace Walkthrough2D
{
    public interface IHighlight
    {
        bool isHighlighted { get; }

        void Show();

        void Hide();
    }
}
