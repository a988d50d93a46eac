/*
 * Fixed pivot-y values that AccordionViewModel.SetExpandProtocol applies; the private constructor
 * limits instances to the three static fields.
 */
namespace AccordionUI
{
    public sealed class ExpandProtocol
    {
        public float yPivot { get; private set; }

        private ExpandProtocol(float yPivot)
        {
            this.yPivot = yPivot;
        }
        
        public static readonly ExpandProtocol bottom    = new ExpandProtocol(1.0f);
        public static readonly ExpandProtocol top       = new ExpandProtocol(0.0f);
        public static readonly ExpandProtocol bottomTop = new ExpandProtocol(0.5f);
    }
}
