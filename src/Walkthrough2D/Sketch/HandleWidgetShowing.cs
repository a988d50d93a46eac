/*
 * Shows resize handles and a measurement view on each opening that becomes selected and removes
 * them when it is deselected. Update reads SceneTrackers.hasSelected. For each selected opening
 * with a selectable, it builds a MeasureView plus a start and an end joint handle, and stores the
 * handles on the raw opening. LateUpdate reads SceneTrackers.deselected and destroys those
 * handles. LateUpdate uses the sketch captured in Update, so Update must run first.
 */
using Walkthrough2D;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
	public class HandleWidgetShowing : IUpdateWalkthrough2D, ILateUpdateWalkthrough2D
	{
		private SketchStructure sketch;
		private Transform widgetHolder;

		void IUpdateWalkthrough2D.Update(W2DStructure structure)
		{
			sketch = structure as SketchStructure;

			if (SceneTrackers.hasSelected.Count > 0)
			{
				ShowSelectedOpening();
			}
		}

		private void ShowSelectedOpening()
		{
			var hasSelectedSceneElements = SceneTrackers.hasSelected; 
			// New handles are parented under the sketch's widget holder.
			widgetHolder = sketch.widgetHolder.transform;

			foreach (var sceneObject in hasSelectedSceneElements)
			{
				if (sceneObject.HasOpening2D)
				{
					var rawOpening = sceneObject.opening2D;
					if (rawOpening.GetSelectable() != null)
					{
						var view = SetupMeasureView(rawOpening);
						// Both handles share the single MeasureView created just above.
						rawOpening.startHandle = CreateJointWidget(rawOpening, true, view);
						rawOpening.endHandle = CreateJointWidget(rawOpening, false, view);
					}
				}
			}

			sketch.isDimensionsDirty = true;
		}

		private MeasureView SetupMeasureView(RawOpening rawOpening)
		{
			var view = rawOpening.entity.GetOrAddComponent<MeasureView>();
			view.measurable = new OpeningMeasureable(sketch, rawOpening);
			view.measurable.Create();
			return view;
		}

		/// <summary>
		/// Registers the handle as a widget and as a movable selectable on the sketch and binds it
		/// to the opening. It then adds selection and drag behaviour for one end, and attaches the
		/// refresher and runs it once immediately.
		/// </summary>
		private HandleWidget CreateJointWidget(RawOpening rawOpening, bool isStartJoint, MeasureView view)
		{
			HandleWidget jointHandle = HandleWidget.Create(WidgetType.JointHandle);
			jointHandle.GetTransform().SetParent(widgetHolder);
			jointHandle.SetWidgetColor(UITheme.Colors.scene_widgets.color);

			jointHandle.AddWidgetOnStructure(sketch);
			jointHandle.AddSelectableOnMovementWidgetOnStructure(sketch);
			jointHandle.AttachRawOpening(rawOpening);

			var entity = jointHandle.entity;
			entity.AddSelectable(new SelectOpeningWidget(sketch, rawOpening.GetSelectable(), jointHandle.GetSelectable(), view));
			entity.AddSelectable(new MoveOpeningWidget(rawOpening, jointHandle, isStartJoint, view));
			OpeningResizeHandlerView refresher = new OpeningResizeHandlerView(jointHandle, rawOpening, isStartJoint, view);
			
			ProceduralView.AddOrGetProceduralView(jointHandle.entity).SetRefresher(refresher);
			jointHandle.refresher = refresher;
			refresher.Refresh();
				
			return jointHandle;
		}

		void ILateUpdateWalkthrough2D.LateUpdate(W2DStructure structure)
		{
			if (SceneTrackers.deselected.Count > 0)
			{
				HideDeselectedOpening();
			}
		}

		private void HideDeselectedOpening()
		{
			foreach (var sceneObject in SceneTrackers.deselected)
			{
				if (sceneObject.HasOpening2D)
				{
					var rawOpening = sceneObject.opening2D;
					DestroyOpeningJointWidget(rawOpening.startHandle);
					DestroyOpeningJointWidget(rawOpening.endHandle);
				}
			}
		}

		/// <summary>
		/// Takes the handle out of the widget list and destroys its GameObject. When its select
		/// behaviour is a SelectOpeningWidget, the shared measurement is also destroyed and
		/// dimensions are marked dirty. A null handle is skipped.
		/// </summary>
		private void DestroyOpeningJointWidget(HandleWidget widget)
		{
			if (widget == null)
			{
				return;
			}

			sketch.widgets.Remove(widget);
			Object.Destroy(widget.go);

			var selectOpeningWidget = widget.GetSelectable().select as SelectOpeningWidget;
			if (selectOpeningWidget == null)
			{
				return;
			}

			selectOpeningWidget.viewMeasurable.measurable.Destroy();
			sketch.isDimensionsDirty = true;
		}
	}
}
