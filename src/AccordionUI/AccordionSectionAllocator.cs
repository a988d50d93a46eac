/*
 * Hands out accordion section views copied from one template, tracking the ones in use in the base
 * pool's active list. Create either reuses a hidden section from the pool or instantiates a new
 * copy, then activates and registers it. Destroy takes a section out of the active list, then
 * either hides and queues it for reuse or destroys its GameObject, depending on the pooling flag
 * fixed at construction. DestroyAll releases every active section through Destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    public class AccordionSectionAllocator : SimPool<AccordionViewSection>
    {
        private GameObject template = null;
        private bool isPooled = true;

        public IEnumerable<AccordionViewSection> Sections { get { return this.activeItems; } }
        public int SectionCount { get { return activeItems.Count; } } 
        
        public AccordionSectionAllocator(bool isPooled, GameObject template)
        {
            this.template = template;
            this.isPooled = isPooled;
        }

        private AccordionViewSection CreateNew()
        {
            return UnityEngine.Object.Instantiate(template).GetComponent<AccordionViewSection>();
        }

        public override AccordionViewSection Create()
        {
            AccordionViewSection target = null;
            // With pooling off, queued sections are never taken, so every call instantiates a
            // fresh copy.
            if (isPooled && HasPooledItem)
            {
                target = GetPooledItem();
            }
            else
            {
                target = CreateNew();
            }

            target.gameObject.SetActive(true);
            activeItems.Add(target);
            return target;
        }

        public void DestroyAll()
        {
            // The loop ends because each Destroy call removes its target from activeItems; taking
            // the last entry avoids shifting the rest of the list.
            while (activeItems.Count > 0)
            {
                int lastIndex = activeItems.Count - 1;
                var target = activeItems[lastIndex];
                
                Destroy(target);
            }
        }

        public override bool Destroy(AccordionViewSection target)
        {
            // Sections not handed out here or already released return false, so a double release
            // cannot queue the same section twice.
            if (!activeItems.Contains(target))
                return false;
            
            activeItems.Remove(target);
            
            if (isPooled)
            {                
                inactiveItems.Enqueue(target);
                // Hidden until a later Create takes it from the queue and reactivates it.
                target.gameObject.SetActive(false);
                return true;
            }
            else  
            {
                UnityEngine.Object.Destroy(target.gameObject);
            }  
            
            return true;
        }
    }
}
