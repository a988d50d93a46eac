/*
 * Highlights a set of vector lines by setting each one to the shared highlight colour on Show and
 * to black on Hide. Previous colours are not stored, so after Hide every line is black.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D{

	public sealed class HighlightVectorLines:IHighlight {
		///////////////////////////////////////////////////////////////////////////////////
		// Fields
		///////////////////////////////////////////////////////////////////////////////////
		Dictionary<string, VectorLine> lineSet;

		public bool isHighlighted {
			get;
			private set;
		}



		///////////////////////////////////////////////////////////////////////////////////
		// API
		///////////////////////////////////////////////////////////////////////////////////

		public HighlightVectorLines( Dictionary<string, VectorLine> lines ) {
			// The dictionary is kept by reference, so lines added to it later are recoloured too.
			lineSet = lines;
		}

		public void Hide() {
			isHighlighted = false;
			foreach( KeyValuePair<string, VectorLine> line in lineSet )
				line.Value.SetColor( Color.black);
		}

		public void Show() {
			isHighlighted = true;
			foreach( KeyValuePair<string, VectorLine> line in lineSet )
				line.Value.SetColor(HighlightFinalize.sharedColor);
		}
	}
}
