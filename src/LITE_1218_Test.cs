/*
 * Test scene for the accordion UI. After a one-second wait, Start fills a shared list of three
 * section definitions and configures four accordions from it, each with its own width, toggle mode
 * and expand direction. A fifth accordion, wrapped in SelectElementAccordion, is built and torn
 * down by a Toggle and scales open and closed with DOTween. Every accordion is set up in the same
 * order: Initialize, SetSectionData, GenerateSections, then layout and mode.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using AccordionUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LITE_1218_Test : MonoBehaviour
{
    [SerializeField] AccordionViewModel[] accordions;
    [SerializeField] Toggle selectObjectToggle;
    [SerializeField] AccordionViewModel selectObjectAccordion;
    [SerializeField] RectTransform[] testContents;
    /// <summary>
    /// Every accordion is given this same list, and it stays empty until the delay in Start ends.
    /// </summary>
    List<SectionViewData> dataSet = new List<SectionViewData>(); 
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);
        dataSet.Add(new SectionViewData().SetHeight(150f).SetHeaderText("Test 1"));
        dataSet.Add(new SectionViewData().SetHeight(100f).SetHeaderText("Test 2"));
        dataSet.Add(new SectionViewData().SetHeight(125f).SetHeaderText("Test 3"));
        SetupAccordions();
    }

    void SetupAccordion1(AccordionViewModel accordionViewer)
    {
        accordionViewer.Initialize();
        accordionViewer.SetSectionData(dataSet);
        accordionViewer.GenerateSections();
        accordionViewer.SetWidth(200f);
        accordionViewer.SetViewMode(SectionViewMode.multipleToggle);
        accordionViewer.SetExpandProtocol(ExpandProtocol.bottom);
    }

    void SetupAccordion2(AccordionViewModel accordionViewer)
    {
        accordionViewer.Initialize();
        accordionViewer.SetSectionData(dataSet);
        accordionViewer.GenerateSections();
        accordionViewer.SetWidth(175f);
        accordionViewer.SetViewModeSafeRadio(2, true);
        accordionViewer.SetExpandProtocol(ExpandProtocol.bottomTop);
    }

    void SetupAccordion3(AccordionViewModel accordionViewer)
    {
        accordionViewer.Initialize();
        accordionViewer.SetSectionData(dataSet);
        // Keeps the generated sections so each body area can receive content before width and mode
        // are set.
        var sections = accordionViewer.GenerateSections();
        AddContentsOnSection(sections);
        accordionViewer.SetWidth(100f);
        accordionViewer.SetViewMode(SectionViewMode.radioToggle);
        accordionViewer.SetExpandProtocol(ExpandProtocol.top);
    }

    void SetupSelectObjectAccordion()
    {
        SelectElementAccordion selectElement = selectObjectAccordion.gameObject.AddOrGet<SelectElementAccordion>();
        var accordionViewer = selectElement.accordion;
        accordionViewer.Initialize();
        accordionViewer.SetWidth(300f);
        accordionViewer.SetExpandProtocol(ExpandProtocol.top);
        // Starts at zero width; the toggle handler scales it open.
        accordionViewer.transform.localScale = new Vector3(0, 1f, 1f);
        selectObjectToggle.onValueChanged.AddListener((bool state) =>
        {
            // Stops any running scale tween, so quick toggling never leaves an old open or close
            // tween running against the new one.
            accordionViewer.transform.DOKill();
            if (state)
            {
                accordionViewer.SetSectionData(dataSet);
                var sections = accordionViewer.GenerateSections();
                // testContents needs at least dataSet.Count entries, because each section gets the
                // RectTransform with the same index.
                for (int a = 0; a < dataSet.Count; a++)
                {
                    selectElement.AddContent(testContents[a], dataSet[a], sections[a], true);
                }
                AccordionViewSection.IsHeaderClickable(sections[0], false);
                accordionViewer.transform.DOScaleX(1f, 0.15f).SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    // Random.Range with ints excludes the upper bound, so this picks an index from
                    // 0 to dataSet.Count - 1, and it runs only after the scale-in finishes.
                    accordionViewer.SetViewModeSafeRadio(UnityEngine.Random.Range(0, dataSet.Count), false);
                });
            }
            else
            {
                accordionViewer.ClearSections();
                accordionViewer.transform.DOScaleX(0f, 0.15f).SetEase(Ease.InOutQuad);
            }
        });
    }

    void AddContentsOnSection(AccordionViewSection[] sections)
    {
        for (int a = 0; a < sections.Length; a++)
        {
            AccordionViewSection section = sections[a];
            RectTransform rectTransform = section.BodyContentArea as RectTransform;
            GameObject go = new GameObject();
            Image img = go.AddComponent<Image>();
            img.sprite = UITheme.Icons.expand.sprite;
            img.color = Color.black;
            // SetParent with false keeps the local values; anchors 0 to 1 with zero offsets then
            // stretch the image to fill the body area.
            go.transform.SetParent(rectTransform, false);
            img.rectTransform.anchorMin = Vector2.zero;
            img.rectTransform.anchorMax = Vector2.one;
            img.rectTransform.offsetMax = img.rectTransform.offsetMin = Vector2.zero;
        }
    }

    void SetupAccordions()
    {
        // accordions must hold at least four entries; the first and fourth get the same setup.
        SetupAccordion1(accordions[0]);
        SetupAccordion2(accordions[1]);
        SetupAccordion3(accordions[2]);
        SetupAccordion1(accordions[3]);
        SetupSelectObjectAccordion();
    }

}
