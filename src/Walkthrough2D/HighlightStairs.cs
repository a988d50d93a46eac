/*
 * Highlights stairs in two parts: a HighlightGameobject overlay for the created view, and a
 * recolour of every stairs line to the shared highlight colour. The original line colours are
 * saved once, lazily, before the first change. Hide restores them in dictionary enumeration order,
 * so it depends on the lines dictionary keeping the same entries from the first Show or Hide
 * onward.
 */
using TMPro;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D{

	public sealed class HighlightStairs : IHighlight{

		HighlightGameobject target;
		bool isTargetsAssigned;
		Stairs2D stairs;
		Color32[] lineColors;

		public bool isHighlighted {
			get;
			private set;
		}



		///////////////////////////////////////////////////////////////////////////////////
		// Constructor
		///////////////////////////////////////////////////////////////////////////////////
		internal HighlightStairs( Stairs2D stairs ) {
			this.stairs = stairs;
			isHighlighted = isTargetsAssigned = false;
		}



		///////////////////////////////////////////////////////////////////////////////////
		// API
		///////////////////////////////////////////////////////////////////////////////////
		public void Show() {
			isHighlighted = true;
			SetTargets();
			target.Show();
			ApplyHighlight();
		}

		public void ApplyHighlight() {
			foreach( VectorLine line in stairs.lines.Values )
				line.SetColor( HighlightFinalize.sharedColor );
		}

		public void Hide() {
			isHighlighted = false;
			SetTargets();
			target.Hide();

			int count = 0;
			foreach( VectorLine line in stairs.lines.Values )
				line.SetColor( lineColors[count++] );
		}


		///////////////////////////////////////////////////////////////////////////////////
		// Internal
		///////////////////////////////////////////////////////////////////////////////////
		void SetTargets() {
			// Runs only once, so the first Show or Hide binds the overlay to the view that exists
			// at that moment, and later calls keep that binding.
			if( isTargetsAssigned )
				return;

			isTargetsAssigned = true;
			target = new HighlightGameobject( stairs.view.creator.createdView );

			lineColors = new Color32[stairs.lines.Count];
			int count = 0;
			// Only the colour at index 0 of each line is stored, so a line with several segment
			// colours comes back in a single colour.
			foreach( VectorLine line in stairs.lines.Values )
				lineColors[count++] = line.GetColor(0);
		}
	}
}
