/*
 * Highlights a widget the same way a wall is highlighted: its GameObject is cloned into a
 * "Highlight" child, raised 0.2 on local Y and recoloured by HighlightFinalize. An optional second
 * IHighlight is shown and hidden along with it. When alwaysHighlight is set, Hide returns at once,
 * so both highlights stay once they have been shown. After finalizing, the clone's VectorObject3D
 * is removed.
 */
using Walkthrough2D.Sketch;
using UnityEngine;

namespace Walkthrough2D {
	public sealed class HighlightWidget:IHighlight {

        private GameObject highlightable;
        private HighlightFinalize defaultHighlight;
        private Color highlightColor;
        public bool isHighlighted { get; set; }
        private bool _alwaysHighlight;
        private IHighlight _attachedObjHighlight;

        public HighlightWidget( GameObject obj, IHighlight attachedObjHighlight = null, bool alwaysHighlight = false ) {
            highlightable = obj;
            _attachedObjHighlight = attachedObjHighlight;
            defaultHighlight = new HighlightFinalize( obj );
            _alwaysHighlight = alwaysHighlight;
        }

        /// <summary>
        /// Takes effect only if called before Show, because HighlightFinalize applies the colour
        /// while showing.
        /// </summary>
        public void SetHighlightColor( Color color ) {
            defaultHighlight.SetHighlightColor( color );
        }




        ///////////////////////////////////////////////////////////////////////////////////
        // IHighlight
        ///////////////////////////////////////////////////////////////////////////////////

        public void Hide() {
            if( _alwaysHighlight )
                return;

            isHighlighted = false;
            defaultHighlight.Hide();
            HideAttachedObj();
        }

        public void Show() {
            isHighlighted = true;
            if( highlightable == null )
                return;

            GameObject highlight = GameObject.Instantiate( highlightable );
            highlight.name = "Highlight";

            Transform parent = highlightable.transform;
            Transform child = highlight.transform;
            child.parent = parent;

            PositionHighlightAndOffsetHigher( highlight.transform );

            defaultHighlight.Show();
            ShowAttachedObj();
            // Unity's Destroy is deferred to the end of the frame, so the component still exists
            // when Show returns.
            DeleteUnnecessaryComponents(child);

        }

        static void PositionHighlightAndOffsetHigher( Transform highlight ) {
            Vector3 localPos = Vector3.zero;
            localPos.y = 0.2f;
            highlight.localPosition = localPos;
        }

        public void ShowAttachedObj() {
            if( _attachedObjHighlight != null )
                _attachedObjHighlight.Show();
        }

        public void HideAttachedObj() {
            if( _attachedObjHighlight != null ) {
                _attachedObjHighlight.Hide();
            }
        }

        /// <summary>
        /// Only the first VectorObject3D found in the clone's hierarchy is removed.
        /// </summary>
        private void DeleteUnnecessaryComponents( Transform obj ) {
            var vectorLine3D = obj.GetComponentInChildren<Vectrosity.VectorObject3D>();
            if( vectorLine3D != null )
                GameObject.Destroy( vectorLine3D );
        }
	}
}
