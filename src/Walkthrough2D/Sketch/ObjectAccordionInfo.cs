/*
 * Holds a fixed pair of key and selection group, supplied once through the constructor and exposed
 * read-only through the IAccordionInfo properties.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Sketch
{
    public class ObjectAccordionInfo : IAccordionInfo
    {
        string _selectAccordionKey;
        SelectionGroupType _selectAccordionGroup;

        public string selectAccordionKey
        {
            get { return _selectAccordionKey; }
        }

        public SelectionGroupType selectAccordionGroup
        {
            get { return _selectAccordionGroup; }
        }

        /// <summary>
        /// Both values are stored as given, and nothing can change them afterwards.
        /// </summary>
        public ObjectAccordionInfo(string key, SelectionGroupType group)
        {
            _selectAccordionKey = key;
            _selectAccordionGroup = group;
        }
    }
}
