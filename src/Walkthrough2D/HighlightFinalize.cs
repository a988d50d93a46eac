using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D {
    #region comment
    /// <summary>
    /// Handling of highlightable. Applies the highlight color or material to every child
    /// of the target's "Highlight" child.
    /// 
    /// 1. find.child of "highlight"
    /// 2. text gets the highlight color
    /// 3. if components is MeshRenderer - the applied or shared highlight material is assigned.
    /// 4. if components is Sprite - the highlight color, or the applied material if there is one.
    /// 
    /// Attach this to ShapeHighlight components for handling; put this in AFTER creating
    /// /Generating highlight for the respective IHighlights;
    /// </summary>
    #endregion
    internal sealed class HighlightFinalize {
		/// <summary>
		/// Must match the child name the highlighters give their holder or clone ("Highlight");
		/// Show and Hide both look the child up by this name.
		/// </summary>
		public const string HIGHLIGHT_NAME = "Highlight";
		public Color? highlightColor;

		static readonly Color _defaultColor = new Color( 1f, 0.92f, 0.016f, 0.65f );
		GameObject target;
		Material appliedHighlight;
		public static Color sharedColor{ get{ return UITheme.element_selected.color; } }

		static Material mSharedHighlightMaterial = null;
		/// <summary>
		/// Created once on first access and shared by every highlight, so a later change to
		/// sharedColor does not reach this material.
		/// </summary>
		public static Material sketchHighlightMaterial {
			get {
					if( mSharedHighlightMaterial == null )
						mSharedHighlightMaterial = W2DUtils.CreateUnlitMaterial( sharedColor );
					return mSharedHighlightMaterial;
			}
		}

		static Material mSharedHighlightMaterialTransparent = null;
		/// <summary>
		/// Same color as sketchHighlightMaterial but with alpha 0.4; also created once and shared.
		/// </summary>
		public static Material sketchHighlightMaterialTransparent {
			get {
					if( mSharedHighlightMaterialTransparent == null ) {
						float alpha = 0.4f;
						Color color = sharedColor;
						color.a = alpha;
						mSharedHighlightMaterialTransparent = W2DUtils.CreateUnlitTransparentMaterial( color );
					}
					return mSharedHighlightMaterialTransparent;
			}
		}

		public static Color unusableColor {
			get {
				float alpha = 0.5f;
				// Lerp at 0.25 from black to red gives (0.25, 0, 0), and alpha is then set to 0.5.
				Color color = Color.Lerp( Color.black, Color.red, 0.25f );
				color.a = alpha;
				return color;
			}
		}

		static Material mSharedUnusable;
		public static Material unusableMaterial {
			get {
				mSharedUnusable = mSharedUnusable ?? W2DUtils.CreateUnlitTransparentMaterial( unusableColor );
				return mSharedUnusable;
			}
		}

		static Material mShareColumn = null;
		public static Material columnMaterial {
			get {
					if( mShareColumn == null )
						mShareColumn = W2DUtils.CreateUnlitTransparentMaterial( Color.white * 0.95f );
					return mShareColumn;
			}
		}

        public static Color lowCeilingColor {
			get {
				float alpha = 0.9f;
				// Lerp at 0.7 from black to white gives (0.7, 0.7, 0.7), and alpha is then set to
				// 0.9.
				Color color = Color.Lerp( Color.black, Color.white, 0.7f );
				color.a = alpha;
				return color;
			}
		}

		static Material mSharedLowCeiling = null;
		public static Material lowCeilingMaterial {
			get {
				if( mSharedLowCeiling == null )
					mSharedLowCeiling = W2DUtils.CreateUnlitTransparentMaterial(lowCeilingColor);
					return mSharedLowCeiling;
			}
		}


		/// <summary>
		/// Generic/Default Initialzier. IF you want to have additional specific rendering
		///  use a different material.
		/// </summary>
		/// <param name="obj"></param>
		public HighlightFinalize( GameObject obj, Material appliedHighlight = null ) {
			target = obj;
			this.appliedHighlight = appliedHighlight;
			// Starts non-null so highlightColor.Value in AssignMaterial has a value;
			// SetHighlightColor can only replace it with another color.
			highlightColor = sharedColor;
			isHighlighted = false;
		}

		public void SetHighlightColor(Color color) {
			highlightColor = color;
		}

        public bool isHighlighted {
			get;
			private set;
		}

		public void Show() {
			isHighlighted = true;

			// The "Highlight" child must already exist; the result of FindChild is used without a
			// null check. The search includes inactive children and the holder itself.
			Transform[] highlightChilds = FindHighlightChilds();
			AssignMaterial( highlightChilds );
		}

		private Transform[] FindHighlightChilds() {
			// Assuming Specific Highlighter child is the Direct Name
			return Utils.FindChild( target, HIGHLIGHT_NAME ).GetComponentsInChildren<Transform>(true);
		}

		private void AssignMaterial( Transform[] highlightChilds ) {
			
			for( int x=0, xEnd=highlightChilds.Length; x < xEnd; ++x ) {

				// Each copy takes the target's layer so cameras and culling treat it like the
				// target.
				highlightChilds[x].gameObject.layer = target.layer;

				TextMeshPro field = highlightChilds[x].GetComponent< TextMeshPro>();
				// The checks run text, then mesh, then sprite, and only the first component found
				// is styled.
				if( field != null ) {
                    field.color = highlightColor.Value;
                    continue;
                }


                MeshRenderer renderer = highlightChilds[x].GetComponent<MeshRenderer>();
				if( renderer != null ) {
					// sharedMaterial is assigned, so no per-renderer material copy is made.
					renderer.sharedMaterial = appliedHighlight ?? sketchHighlightMaterial;
					continue;
				}

				SpriteRenderer spriteR = highlightChilds[x].GetComponent<SpriteRenderer>();
				if( spriteR != null ) {
					if( appliedHighlight == null )
						spriteR.color = highlightColor.Value;
					else
						spriteR.material = appliedHighlight;
				}
					
			}
		}


		public void Hide() {
			isHighlighted = false;
			
			// Hide removes the whole holder, so the next Show needs the owner to rebuild it first.
			// DestroyImmediate makes it gone before any later FindChild in the same frame.
			GameObject highlightHolder = Utils.FindChild( target, HIGHLIGHT_NAME );
			if( highlightHolder != null )
				GameObject.DestroyImmediate( highlightHolder );

		}



    }
}
