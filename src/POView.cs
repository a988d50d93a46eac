/*
 * Base menu view holding the panel and button references, with no-op lifecycle methods that
 * subclasses override to build, show and hide the menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;





public class POView
{
	protected RectTransform mainPanel;
	protected RectTransform tabPanel;
	protected RectTransform contentPanel;
	protected RectTransform filler;

	protected APEXButton dragButton;
	protected APEXButton resizeButton;

	public virtual void Initialize()
	{ }

	public virtual void CreateUI()
	{ }

	public virtual void Show()
	{ }

	public virtual void Hide()
	{ }
}
