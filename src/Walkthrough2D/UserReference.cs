/*
 * Attaches an entity to a user's GameObject and builds that user's minimap marker. A user with no
 * multiplayer target counts as local. CreateMinimapPlayer creates a following 2D view on the
 * entity and stores it. It then instantiates the local or multiplayer prefab under that view,
 * colouring it with the theme's selection focus colour or grey. Both colours are resolved on first
 * use and cached in static nullable fields.
 */
using UnityEngine;

namespace Walkthrough2D
{
	internal sealed class UserReference : BaseComponent {
		public static Color localUserColor {
			get {
				if (mLocalUserColor == null) {
					mLocalUserColor = UIThemeBindExtension.Get_SELECTION_BackgroundFocus();
				}
				return mLocalUserColor.Value;
			}
		}
		public static Color multiUserColor {
			get {
				if (mMultiUserColor == null) {
					mMultiUserColor = Color.gray;
				}
				return mMultiUserColor.Value;
			}
		}

		static Color? mLocalUserColor, mMultiUserColor;

		public View2D view2D { get; private set; }
		public PlayerTarget multiplayerUser;

		/// <summary>
		/// True when multiplayerUser is missing according to W2DUtils.IsMissing.
		/// </summary>
		public bool isLocalUser => W2DUtils.IsMissing(multiplayerUser);

		public static UserReference Create(GameObject target) {
			BaseEntity entity = BaseEntity.Create();
			var userReference = entity.cached.userReference = entity.AddComponent<UserReference>();
			entity.core.SetCore(target);
			return userReference;
		}
		private static GameObject GenerateUser(Transform parentPlayer, GameObject prefab, Color? color) {
			GameObject newUser = UnityEngine.Object.Instantiate(prefab);
			// Reading .material gives each renderer its own material instance, so the prefab asset
			// is not recoloured. A null colour falls back to the local user colour.
			foreach (var mesh in newUser.GetComponentsInChildren<MeshRenderer>()) {
				mesh.material.color = color == null ? localUserColor :  color.Value;
			}
			var userTransform = newUser.transform;
			// The marker sits at the view's origin with unit scale.
			userTransform.SetParent(parentPlayer);
			userTransform.localPosition = Vector3.zero;
			userTransform.localScale = Vector3.one;
			return newUser;
		}

		public static GameObject CreateMinimapPlayer(UserReference userReference) {
			var view2D = View2D.CreateNew(null, userReference.entity, null);
			view2D.isFollowing = true;
			userReference.view2D = view2D;
			Transform viewTransform = W2DUtils.GetTransform(view2D);
			if (userReference.isLocalUser) {
				GenerateUser(viewTransform, Resources.Load<GameObject>("Minimap/PlayerObject"), localUserColor);
			} else {
				GenerateUser(viewTransform, Resources.Load<GameObject>("Minimap/MultiplayerUser"), multiUserColor);
			}
			return viewTransform.gameObject;
		}
	}
}
