using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {

    /// <summary>
    /// Builds a door's 2D highlight. Lines made for special door types go into createdLines so Hide
    /// can destroy them; everything else is removed through defaultHighlight.
    /// </summary>
    public sealed class HighlightDoor : IHighlight {
        HighlightFinalize defaultHighlight;
        DoorReference doorReference;
		Camera cam;

        private Transform doorTransform { get { return doorReference.GetTransform();  } }
		private Door door { get { return doorReference.door; } }
		private GameObject door2D { get { return doorReference.GetGameObject(); } }
		private Door.Type doorType { get { return doorReference.doorType; } }
		List<VectorLine> createdLines = new List<VectorLine>();



		/// <summary>
		/// Set true at the start of Show and false in Hide.
		/// </summary>
		public bool isHighlighted {
			get;
			private set;
		}


		///////////////////////////////////////////////////////////////////////////////////
		// Constructor
		///////////////////////////////////////////////////////////////////////////////////
		internal HighlightDoor( DoorReference door, Camera currentCam = null  ) {
			doorReference = door;
			// The finalize highlight is bound to the door's 2D object once, at construction.
			defaultHighlight = new HighlightFinalize( door2D );
			cam = currentCam;
		}


		///////////////////////////////////////////////////////////////////////////////////
		// API
		///////////////////////////////////////////////////////////////////////////////////
		public void Show() {
			isHighlighted = true;

			GameObject highlightholder = null;
			// 1. create door panels
			GameObject panelRepresentation = CreateDoorRepresentations.GenerateDoorPanelsRepresentation( doorReference );
			PanelDraw[] panels = doorReference.panels;
			panelRepresentation.transform.SetParent( doorTransform );

			foreach( PanelDraw panel in panels )
				panel.RedrawLines(cam);

			highlightholder = panelRepresentation;
			VectorLine specialLine = null;
			Transform parentLine = highlightholder.transform;

			#region special cases
			// 2. Special cases

			// Clarification:
			// Some doors does not render their panel and arc at the same time, we should
			//  consider it as special case and process it visually different.
			//
			// ie. GARAGE: Garage door's panel has different approach on rendervisuals,
			//  we are opting to render it in sprite, compared to regular hinged/swing door
			//  where we draw it with lines using C# NET's DrawArc implementation;

			CameraController.self.type = doorType;
			// The garage line becomes the highlight holder and is parented to the door itself, so
			// the "Highlight" name lands on it rather than on the panel representation.
			if( doorType == global::Door.Type.Garage ) {

				// Garage doors are not really a single panel, it just looks like it,
				//  so the panels of the door are disabled.
				foreach( PanelDraw panel in panels )
						panel.gameObject.SetActive( false );

				specialLine = CreateDoorRepresentations.GenerateGarageDoorRepresentation( door, 1.3f );
				// Line width follows the wall thickness scaled to the current 2D view.
				specialLine.SetWidth( door.opening.wall.thickness * CameraController.self.w2dScaleFactor );
				parentLine = doorTransform;
				highlightholder = specialLine.rectTransform.gameObject;
			}

			if( doorType == global::Door.Type.Single ||
							doorType == global::Door.Type.Double ) {

				for( int x=0; x < panels.Length; ++x )
					panels[x].AddSwingLine(false);

				// Every panel gets a swing line with false; a double door's last panel also gets
				// one with true.
				if( doorType == global::Door.Type.Double )
					panels[panels.Length - 1].AddSwingLine(true);

				doorReference.DrawDoorJams(parentLine, cam);
			}


			if( doorType == global::Door.Type.SlideCavity )
				specialLine = CreateDoorRepresentations.GenerateCavity( doorReference );

			if( doorType == global::Door.Type.BifoldCentral )
				specialLine = CreateEmptyOpeningRepresentation.CreateOpeningLine( door.opening, 0.05f, null );

			if( doorType == global::Door.Type.Bifold )
				doorReference.DrawDoorJams(parentLine, cam);
			#endregion

			// 3. Intending to create special highlight for specialized models

			if( specialLine != null && parentLine != null )
				SetupLine( specialLine, parentLine );

			// 4. We will accout some product's special architrave/architecture
			// so we will let it appear correctly.
			if( doorReference.door.opening.archObj[0] != null ||
					doorReference.door.opening.archObj[1] != null ) {
				// Drawn when either architrave slot is filled, under the same parent as the
				// special line.
				VectorLine specialLine2 = CreateEmptyOpeningRepresentation.CreateArchitraveLine( doorReference.door.opening, 0.05f, null );
				SetupLine( specialLine2, parentLine );
			}

			// 5. then change position below to display it just slightly 
			// above the zero Y for highlight;
			panelRepresentation.transform.localPosition = new Vector3( 0f, 0.4f, 0f );

			highlightholder.name = "Highlight";

			defaultHighlight.Show();
		}



		/// <summary>
		/// Only lines added to createdLines are destroyed by Hide.
		/// </summary>
		private void SetupLine( VectorLine line, Transform parent ) {
			line.Draw3D();
			line.rectTransform.SetParentAndFollow(  parent );
			createdLines.Add( line );
		}

		public void Hide() {
			DestroyCreatedLines();

			isHighlighted = false;
			defaultHighlight.Hide();
		}

		/// <summary>
		/// Needed to destroy special case lines because they don't 
		/// have the HighlightFinalize function to remove it.
		/// SPECIAL LINES ARE LINES3D
		/// </summary>
		private void DestroyCreatedLines() {
			// The null check covers lines whose object has already gone; each remaining line is
			// detached from the door before destruction.
			foreach( VectorLine line in createdLines ) {
				if( line.rectTransform != null )
					line.rectTransform.SetParent( null );
			}

			VectorLine.Destroy( createdLines );
			// Cleared so a second Hide destroys nothing twice.
			createdLines.Clear();

		}

	}


}
