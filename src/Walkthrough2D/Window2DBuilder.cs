/*
 * Base for builders of a window's 2D symbol. NewBuilder constructs a subclass and fills the
 * window, opening, metadata and holder properties before calling the subclass's OnInitialize, so
 * that hook can rely on them.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Walkthrough2D
{
	public abstract class Window2DBuilder : ViewBuilder
	{
		public VectorLine openingLine;
		public List<VectorLine> panelLines = new List<VectorLine>();
		protected abstract void OnInitialize();

		protected static Camera vectrosityCam { get { return VectorLine.Camera3D; } }
		/// <summary>
		/// Wall thickness in pixels for the current Vectrosity 3D camera; for example, thickness
		/// 0.2 at 0.01 units per pixel gives 20.
		/// </summary>
		protected float wallThincknesInPixel { get { return window2D.thickness / ScalarConversion.UnitsPerPixel(vectrosityCam); } }
		
		protected WindowReference window2D { get; private set; }
		protected Window window3D { get; private set; }
		protected ArchWindowMetadata metadata { get; private set; }
		protected Opening opening { get; private set; }
		protected Transform holderTransform { get; private set; }

		protected GameObject holderGameobject { get; private set; }

		public override GameObject createdView { get { return holderGameobject; } }

		public static T NewBuilder<T>(WindowReference window2D) 
			where T : Window2DBuilder, new()
		{
			var newInstance = new T();
			newInstance.Initialize(window2D);
			return newInstance;
		}

		private void Initialize(WindowReference window2D)
		{			
			this.window2D = window2D;
			this.window3D = window2D.window;
			opening = window3D.opening;
			metadata = ArchWindowMetadata.Create(window3D.opening, window3D.type, window3D.panelCount);
			holderTransform = W2DUtils.GetTransform(window2D);
			holderGameobject = holderTransform.gameObject;
			OnInitialize();
		}
	}
}
