/*
 * Contract of the same shape as IHighlight, but reporting selection instead.
 */
namespace Walkthrough2D
{
    public interface ISelect
    {
        bool isSelected { get; }

        void Show();

        void Hide();
    }
}
