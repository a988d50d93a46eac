/*
 * Wraps an AccordionViewModel and configures it on first access. Setup puts a VerticalSelection
 * scroller with a clipping mask and stretching layouts into the template section's body.
 * AddContent places content into a section's scroller, turns scrolling and fading on only for
 * content taller than 300, and sets the section height to 100 or 300. ResetSection, run when a
 * section finishes opening, scrolls it back to the start.
 */
using System.Linq;
using AccordionUI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SelectElementAccordion : MonoBehaviour
{
	/// <summary>
	/// m_View stays null until the first read, so GenerateAccordion's setup runs once and later
	/// reads return the stored instance.
	/// </summary>
	public AccordionViewModel accordion => m_View ?? GenerateAccordion();

	private AccordionViewModel m_View;
	
	private const float MAX_SECTION_HEIGHT = 300;
	private const float MIN_SECTION_HEIGHT = 100;
	
	private AccordionViewModel GenerateAccordion()
	{
		AccordionViewModel view = m_View = GetComponent<AccordionViewModel>();
		if (view == null) Debug.LogError("Unable to Acquire Base Accordion");
		view.Initialize(true);

		VerticalLayoutGroup sectionArea = AccordionViewModel.ExtractSectionArea(view).GetComponent<VerticalLayoutGroup>();
		sectionArea.childForceExpandHeight = true;
		sectionArea.childForceExpandWidth = true;

		AccordionViewSection section1 = AccordionViewModel.ExtractTemplate(view).GetComponent<AccordionViewSection>();
		VerticalSelection vertical1 = VerticalSelection.CreateInstance(section1.BodyContentArea);

		// Needed to prevent Graphical Interface in the Template from interfering with Graphical Interface in the Activated Template
		foreach (var graphic in vertical1.ScrollRect.GetComponentsInChildren<Image>(true))
		{
			graphic.enabled = false;
		}

		RectTransform rect = vertical1.transform as RectTransform;
		// Zeroing both offsets makes the scroller fill its parent's anchored area.
		rect.offsetMin = rect.offsetMax = Vector2.zero;

		// The mask clips scrolled content to the section body.
		section1.BodyContentArea.gameObject.AddOrGet<RectMask2D>();
		VerticalLayoutGroup insertStyleLayout = vertical1.ScrollRect.content.GetComponent<VerticalLayoutGroup>();
		insertStyleLayout.childForceExpandHeight = true;
		insertStyleLayout.childForceExpandWidth = true;

		return view;
	}


	public static void ResetSection(AccordionViewSection section)
	{
		VerticalSelection scroller = section.BodyContentArea.GetComponentInChildren<VerticalSelection>();
		if (scroller != null)
		{
			// A vertical scrollbar value of 1 is its top; together with zeroing the content
			// position, this returns the section to its start.
			scroller.ScrollRect.verticalScrollbar.value = 1;
			scroller.ScrollRect.content.anchoredPosition = Vector2.zero;
		}
	}

	public void AddContent(RectTransform content, SectionViewData data, AccordionViewSection view, bool autoUpdateViewDataHeight = true)
	{
		VerticalSelection scroller = view.BodyContentArea.GetComponentInChildren<VerticalSelection>();
		// The content takes the scroller's width and keeps its own height.
		content.sizeDelta = new Vector2(scroller.contentArea.sizeDelta.x, content.sizeDelta.y);
		content.SetParent(scroller.contentArea, false);
		view.BodyContentArea.anchoredPosition = Vector2.zero;
		view.onOpenFinish = () => ResetSection(view);
		// The layout is rebuilt first so that content.rect gives the current height when it is
		// measured below.
		LayoutRebuilder.ForceRebuildLayoutImmediate(scroller.contentArea);
		var cacheRect = content.rect;
		scroller.ScrollRect.enabled = false;
		VerticalSelection.SetFadeState(scroller, false);
		// Scrolling and fading are switched off first and turned back on only for tall content.
		// Example: content 450 high is over 300, so the section scrolls.
		if (cacheRect.height > MAX_SECTION_HEIGHT)
		{
			VerticalSelection.SetFadeState(scroller, true);
			scroller.ScrollRect.enabled = true;
		}
		if (autoUpdateViewDataHeight)
		{
			// The section height is only ever 100 or 300. Example: content 80 high gives 100,
			// while 150 or 450 gives 300.
			if (cacheRect.height < MIN_SECTION_HEIGHT) data.SetHeight(MIN_SECTION_HEIGHT);
			else data.SetHeight(MAX_SECTION_HEIGHT);
		}
	}
}
