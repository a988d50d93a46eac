/*
 * Keeps minimap user icons present. It recreates the local user's icon when its view is gone,
 * removes avatars whose player has gone, and rebuilds avatar icons whose view or game object was
 * destroyed, keeping followingViews in step.
 */
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    class TrackMinimapUsers : IUpdateWalkthrough2D {
        public void Update(W2DStructure wStructure) {
            var minimap = wStructure as MinimapStructure;
            if (minimap.user.view2D == null) {
                minimap.followingViews.Remove(minimap.user.view2D);
                GameObject newUserView = UserReference.CreateMinimapPlayer(minimap.user);
                newUserView.transform.SetParent(minimap.userHolder.transform);
                // The local user icon gets local y 0.05 under the user holder, above the 0.001
                // given to avatars.
                SetupGlobalHolderChildren.SetLocalY(newUserView.transform, 0.05f);
                minimap.followingViews.Add(minimap.user.view2D);
            }
            // Iterates backwards because avatars are removed from the list inside the loop.
            for (int i = minimap.avatarUsers.Count - 1; i >= 0; i--) {
                var avatar = minimap.avatarUsers[i];
                if (avatar.multiplayerUser == null) {
                    Object.Destroy(avatar.view2D.GetGameObject());
                    minimap.avatarUsers.Remove(avatar);
                    minimap.followingViews.Remove(avatar.view2D);
                    continue;
                }
                //Some view stuff is null or materials are destroyed because deactivated for very long
                if (avatar.view2D == null || avatar.view2D.GetGameObject() == null) {
                    minimap.followingViews.Remove(avatar.view2D);
                    GameObject newUserView = UserReference.CreateMinimapPlayer(avatar);
                    newUserView.transform.SetParent(minimap.userHolder.transform);
                    SetupGlobalHolderChildren.SetLocalY(newUserView.transform, 0.001f);
                    minimap.followingViews.Add(avatar.view2D);
                }
            }
        }
    }
}
