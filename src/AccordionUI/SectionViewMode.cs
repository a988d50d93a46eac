/*
 * Three fixed combinations of the two flags read by AccordionViewModel.OnClicked:
 * allowSectionClose lets a click close an open section, and autoClose closes the others when one
 * is clicked.
 */
namespace AccordionUI
{
    public sealed class SectionViewMode
    {
        public bool allowSectionClose { get; private set; }
        
        public bool autoClose { get; private set; }
        
        private SectionViewMode(bool alwaysActive, bool autoClose)
        {
            this.allowSectionClose = alwaysActive;
            this.autoClose = autoClose;
        }
        
        public static readonly SectionViewMode multipleToggle =   new SectionViewMode(  true  , false );
        public static readonly SectionViewMode radioToggle =      new SectionViewMode(  true  , true  );
        public static readonly SectionViewMode safeRadioToggle =  new SectionViewMode(  false , true  );
    }
}
