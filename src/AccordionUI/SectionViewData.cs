/*
 * Header text and body height for one accordion section, with setters that return the same object
 * for chaining. AccordionViewModel matches views to this object by reference.
 */
namespace AccordionUI
{
    //-------------------------------------------
    public sealed class SectionViewData
    {
        private float m_bodyHeight;
        private string m_headerText;

        /// <summary>
        /// Leaves the text null and the height at 0.
        /// </summary>
        public SectionViewData()
        {
        }

        public SectionViewData(string headerText, float bodyHeight)
        {
            m_headerText = headerText;
            m_bodyHeight = bodyHeight;
        }

        public float bodyHeight
        {
            get { return m_bodyHeight; }
        }

        public SectionViewData SetHeight(float height)
        {
            m_bodyHeight = height;
            return this;
        }

        public string headerText
        {
            get { return m_headerText; }
        }

        public SectionViewData SetHeaderText(string text)
        {
            m_headerText = text;
            return this;
        }
    }

}
