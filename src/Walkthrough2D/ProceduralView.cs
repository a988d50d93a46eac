using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	/// <summary>
	/// If a given Container allows Creation/Destruction of objects then this logic will suit the given
	/// procedure.
	/// </summary>
	public sealed class ProceduralView : BaseComponent {
        //These Are default Creator/destroyer/Refresher

        public static ViewCreator DefaultCreator = new NullCreator();
		/// <summary>
		/// These null-object defaults hold no state and are shared by every view.
		/// </summary>
		public static ViewDestroyer DefaultDestroyer = new NullDestroyer();
		public static StateChecker FalseStateChecker = new NullStateChecker();
		public static ViewRefresher DefaultRefresher = new NullViewRefresher();


        public ViewCreator creator { get; private set; }
		public ViewDestroyer destroyer;


        public ProceduralView SetCreator(ViewCreator obj) {
			creator = obj;
			return this;
		}

		public  ProceduralView SetDestroyer(ViewDestroyer obj) {
			destroyer = obj;
			return this;
		}

		/// <summary>
		/// If data affects the process of creating procedural gameobjects.  For example, if a wall is "adjacent" to
		/// object that requires destroying a subreference that needs to refresh;
		/// 
		/// In normal case situations, its handled by the viewmanager; but in those cases where there's no reference
		/// or other way
		/// </summary>
		public StateChecker needsModifyUpdate { get; private set; }
		public  ProceduralView SetNeedsModifyChecker(StateChecker obj) {
			needsModifyUpdate = obj;
			return this;
		}



		public ViewRefresher refresher { get; private set; }
		public  ProceduralView SetRefresher(ViewRefresher obj) {
			refresher = obj;
			return this;
		}


		/// <summary>
		/// Replaces any creator, destroyer, refresher or checker already set, even on an existing
		/// component, with the no-op defaults.
		/// </summary>
		public static ProceduralView AddorGetDefaultProceduralView(BaseEntity entity) {
			ProceduralView view = AddOrGetProceduralView(entity);
			view.creator = DefaultCreator;
			view.destroyer = DefaultDestroyer;
			view.refresher = DefaultRefresher;
			view.needsModifyUpdate = FalseStateChecker;
			return view;
		}



		/// <summary>
		/// Reuses an existing component if there is one, and always stores the result in
		/// entity.cached.proceduralView.
		/// </summary>
		public static ProceduralView AddOrGetProceduralView(BaseEntity entity){
			ProceduralView view = entity.GetComponent<ProceduralView>();
			if( view == null )
				view = entity.AddComponent<ProceduralView>();

			entity.cached.proceduralView = view;
			return view;
		}





        private class NullCreator : ViewCreator {
			/// <summary>
			/// Always returns null, so callers that read createdView from a default view get no
			/// object.
			/// </summary>
			public GameObject createdView {
				get {
					return null;
				}
			}

			public void Create() { }
		}

		private class NullDestroyer : ViewDestroyer {
			public void Destroy() {
			}
		}

		private class NullStateChecker : StateChecker {
			public bool IsTrue() {
				// A default view never reports that it needs a modify update.
				return false;
			}
		}

		private class NullViewRefresher : ViewRefresher {
			public void Refresh() {
			}
		}

	}

    public class IsSourceDestroyed : StateChecker {
		GameObject sourceGo;

		public IsSourceDestroyed( GameObject go ) {
			sourceGo = go;
		}

		public bool IsTrue() {
			// Unity's overloaded == also returns true once the object has been destroyed, not only
			// for a real null.
			return sourceGo == null; 
		}
	}


    public class IsSourceModified : StateChecker{

		public GameObject sourceGo;
		public HashSet<GameObject> modifiedSet;

		/// <summary>
		/// Leaves modifiedSet null, so IsTrue returns false until the fields are set.
		/// </summary>
		public IsSourceModified() {
		}
		
		public IsSourceModified( GameObject sourceGo, HashSet<GameObject> modifiedSet ) {
			this.sourceGo = sourceGo;
			this.modifiedSet = modifiedSet;
		}
			
		public bool IsTrue() {
			if( modifiedSet == null )
				return false;

			return modifiedSet.Contains( sourceGo );
		}
	}
}
