/*
 * Hit-tests a click against the bounds of each vector line in a dictionary and returns on the
 * first box that contains it. The dictionary can be given later through SetDictionary, which
 * TouchStairs calls before every test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D {
    public sealed class TouchLineDictionary : ITouchable {
		Dictionary<string, VectorLine> lineDic;

        public TouchLineDictionary() {
        }

        public TouchLineDictionary( Dictionary<string, VectorLine> lineDictionary ) {
			SetDictionary(lineDictionary);
		}

        public void SetDictionary( Dictionary<string, VectorLine> lineDictionary ) {
			lineDic = lineDictionary;
		}

		public float distance {
			get; private set;
		}

		public bool IsTouched( Vector3 worldClick ) {
			foreach( KeyValuePair<string, VectorLine> line in lineDic ) {
				Bounds bound = VectorManager.GetBounds( line.Value );

				// Look if worldClick
				Vector3 clickOnYLevel = worldClick;
				// Replacing the height with the box's centre makes only X and Z decide the result,
				// whatever plane the click came from.
				clickOnYLevel.y = bound.center.y;
				if( bound.Contains( clickOnYLevel ) )
					return true;
			}

			return false;
		}
	}
}
