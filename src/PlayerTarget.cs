using UnityEngine;

public class PlayerTarget : Photon.PunBehaviour {
    static private PlayerTarget localTarget = null;
    public bool isAerial = false;
    public bool isAerialChanging = false;
    public string storeyShortName { get; private set; }
    public bool isNew = false;
    public bool gotTransform = false;
    public Animator avatar = null;
    public int playerId = -1;

    // Movement and animation parameters:
    public float minDist = 0.001f; // How close to the player we need to be to stop/turn
    public float maxDist = 2f; // We can't get farther away from the player than this (teleport if we need to)
    public float turnSpeed = 90f; // This rotation won't look unnatural above some degree per second
    public float minAngle = 0.5f; // Don't turn if we're over this close to the player's direction
    public float delayBeforeIdle = 0.05f; // When we stop moving/turning, how long until we go back to idle?

    // Teleport parameters:
    public float teleportDuration = 2f; // Total time to take for a teleport
    public float teleportSquashDuration = 0.15f; // Part of teleport time instead of raising/lowering
    public float teleportMaxSpeedRatio = 1.2f; // Mainly for the effect, sometimes move faster than usual

    // Idle timeout:
    private float idleOkTime = 0f; // This is time when idle should be entered
    private float prevVerticalAnim = 0f; // Remember which animation state to set at regrouping time
    private float prevHorizontalAnim = 0f;
    private float prevTurnAnim = 0f;

    // Teleport status:
    private float teleportStartTime = 0f; // If non-zero, we're in the middle of teleporting this avatar
    private Vector3 teleportStartPos;
    private Vector3 teleportDestPos;
    private Vector3 teleportDestRot;

    // Instantiate (locally) with current parameters:
    static public PlayerTarget Instantiate(int netId, int targetPlayerId, bool aerial, string storeyShortName) {
        Multiplayer m = Multiplayer.self;
        GameObject obj = Instantiate(m.targetPrefab);
        if (obj == null) return null;
        obj.name = "PlayerTarget_" + targetPlayerId;
        obj.transform.SetParent(m.transform, false);
        PlayerTarget target = obj.GetComponent<PlayerTarget>();
        target.isAerial = aerial;
        target.isAerialChanging = true;
        target.storeyShortName = storeyShortName;
        target.UpdateTransform();
        target.GetComponent<PhotonView>().viewID = netId;
        target.playerId = targetPlayerId;
        target.avatar = null;
        // Only remote players get a visible avatar; the local target has none, so UpdateAvatar
        // does nothing for it.
        if(targetPlayerId != PhotonNetwork.player.ID) {
            obj = Instantiate(m.playerPrefab);
            if(obj == null) return null;
            obj.name = "Avatar_" + targetPlayerId;
            // It stays inactive until the first teleport turns it on.
            obj.SetActive(false); // Avoid flicker as it starts out in some weird place
            obj.transform.SetParent(m.transform, false);
            obj.transform.localPosition = target.transform.localPosition;
            obj.transform.localRotation = target.transform.localRotation;
            target.avatar = obj.GetComponent<Animator>();
            target.isNew = true;
            target.gotTransform = false;
        }
        return target;
    }

    // Instantiate (for another player) with current parameters
    public void InstantiateForOtherPlayer(PhotonPlayer otherPlayer) {
        if(!Multiplayer.isInRoom) return;
        PhotonView photonView = Multiplayer.self.GetComponent<PhotonView>();
        // The view ID is the player ID, the same as in InstantiateAndSend.
        int netId = playerId;
        photonView.RPC("OnInstantiatePlayer", otherPlayer, netId, playerId, isAerial, storeyShortName);
    }

    // Instantiate targets for peers when we join a room
    static public PlayerTarget InstantiateAndSend() {
        int netId = PhotonNetwork.player.ID;
        int targetPlayerId = netId;
        var cam = CameraController.self;
        // netId and targetPlayerId are equal, so the swapped argument order in the RPC below has
        // no effect.
        var ret = Instantiate(netId, targetPlayerId, cam.aerialMode, cam.currentStorey.ShortName());
        localTarget = ret;
        if(ret != null && Multiplayer.isInRoom) {
            PhotonView photonView = Multiplayer.self.GetComponent<PhotonView>();
            photonView.RPC("OnInstantiatePlayer", PhotonTargets.Others, targetPlayerId, netId, cam.aerialMode, cam.currentStorey.ShortName());
        }
        ret.GetComponent<PhotonView>().RequestOwnership();
        return ret;
    }

    // Destructor (called remotely too - owner destroyed us)
    public void Destroy() {
        // Clear the static so local RPC helpers stop sending through a destroyed view.
        if(this == localTarget) localTarget = null;
        if(avatar != null) {
            Utils.DestroyObject(avatar.gameObject, true, false);
        }
        Utils.DestroyObject(gameObject, true, false);
    }

    // Find a player target from a player ID
    static public PlayerTarget Find(int playerID) {
        Multiplayer m = Multiplayer.self;
        // Only the direct children of the Multiplayer object are searched; the first match wins,
        // and null is returned if there is none.
        foreach(Transform t in m.transform) {
            PlayerTarget target = t.GetComponent<PlayerTarget>();
            if(target != null && target.playerId == playerID) return target;
        }
        return null;
    }

    // Aerial mode changed
    [PunRPC]
    public void OnAerialMode(bool aerial, PhotonMessageInfo info) {
        int peerID = info.sender.ID;
        // The check is only that the sender has a target, not that it is this one.
        if(Find(peerID) == null) return;
        isAerial = aerial;
        isAerialChanging = true;
    }
    
    // Change storey
    [PunRPC]
    public void OnChangeStorey(string shortName, PhotonMessageInfo info) {
        int peerID = info.sender.ID;
        if(Find(peerID) == null) return;
        storeyShortName = shortName;
    }

    // Local call to set aerial mode
    static public void LocalAvatarAerialMode(bool aerial) {
        // Abort if still waiting to be told our ID, or not in a room
        PlayerTarget localTarget = PlayerTarget.localTarget;
        if(localTarget == null || !Multiplayer.isInRoom) return;
        PhotonView photonView = localTarget.GetComponent<PhotonView>();
        // PhotonTargets.All includes this client, so the local target changes its own state
        // through the same RPC path.
        photonView.RPC("OnAerialMode", PhotonTargets.All, aerial);
    }

    static public void LocalAvatarStorey(Storey storey) {
        PlayerTarget localTarget = PlayerTarget.localTarget;
        if(localTarget == null || !Multiplayer.isInRoom) return;
        PhotonView photonView = localTarget.GetComponent<PhotonView>();
        photonView.RPC("OnChangeStorey", PhotonTargets.All, storey.ShortName());
    }

    // Update the target transform to match what the sender sent
    public void UpdateTransform() {
        // Only the local player updates them - OnPhotonSerializeView handles it
        if(playerId != PhotonNetwork.player.ID) return;
        CameraController cam = CameraController.self;
        Transform trans = cam.GetCameraTransform();
        Vector3 pos = trans.position;
        // Use the destination of a running camera animation, so peers see where the player will
        // end up.
        if(cam.camPosAnim.IsActive()) pos = cam.camPosAnim.GetTarget(); // AnimateTo coming
        pos.y -= cam.HeadHeight; // Tile coords are at the player's feet
        transform.position = pos;
        transform.rotation = trans.rotation;
        gotTransform = true;
    }

    // This is how transforms are actually moved around
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if(stream.isWriting) {
            // The write order must match the read order below.
            stream.SendNext(transform.localPosition);
            stream.SendNext(transform.localRotation);
        } else {
            transform.localPosition = (Vector3)stream.ReceiveNext();
            transform.localRotation = (Quaternion)stream.ReceiveNext();
            // This makes remote avatars wait in UpdateAvatar until the first position arrives.
            gotTransform = true;
        }
    }

    // Update the avatar to follow the target
    public void UpdateAvatar() {
        // No avatar? Nothing to do
        if(avatar == null) return;
        // Find what we'll be working with...
        CameraController cam = CameraController.self;
        Vector3 pos = avatar.transform.localPosition;
        Vector3 rot = avatar.transform.eulerAngles;
        // New managers need one frame in their proper place
        //  We can't set it positioned (in Instantiate) because local coords won't be valid
        if(isNew) {
            if(gotTransform) {
                pos = transform.localPosition;
                // Start the avatar maxDist + 0.5 above the target, so next frame's distance check
                // exceeds maxDist and the avatar's first appearance is a teleport in. That
                // teleport is also what activates it.
                pos.y += maxDist + 0.5f;
                rot = transform.eulerAngles;
                // Only the heading is kept; pitch would tilt the whole avatar.
                rot.x = 0;
                avatar.transform.localPosition = pos;
                avatar.transform.eulerAngles = rot;
                isNew = false;
            } else {
                return;
            }
        }
        // Teleport animations are second priority, can override player movement
        if(teleportStartTime != 0) {
            float t = Time.time - teleportStartTime;
            pos = teleportDestPos;
            rot = teleportDestRot;
            Vector3 scale = avatar.transform.localScale;
            // With the defaults (2 s total, 0.15 s squash): 0 to 0.15 s squash at the start, 0.15
            // to 1 s hidden, 1 to 1.15 s unsquash at the destination, then finish.
            if(t < teleportSquashDuration) {
                pos = avatar.transform.localPosition;
                float f = t / teleportSquashDuration;
                scale.y = Mathf.Lerp(1f, 0f, f);
                pos.y = Mathf.Lerp(teleportStartPos.y, teleportStartPos.y + cam.HeadHeight / 2f, f);
                // Leave rotation unchanged
                rot = avatar.transform.eulerAngles;
            } else if(t < teleportDuration / 2f) {
                // Hard to teleport a squashed, translucent avatar
                avatar.gameObject.SetActive(false);
            } else if(t < teleportDuration / 2f + teleportSquashDuration) {
                // The avatar only reappears when not aerial.
                avatar.gameObject.SetActive(!isAerial);
                float tg = teleportDuration / 2f;
                float f = (t - tg) / teleportSquashDuration;
                scale.y = Mathf.Lerp(0f, 1f, f);
                pos.y = Mathf.Lerp(teleportDestPos.y + cam.HeadHeight / 2f, teleportDestPos.y, f);
            } else {
                avatar.gameObject.SetActive(!isAerial);
                scale.y = 1f;
                teleportStartTime = 0f;
                // The teleport's end is what completes an aerial mode change.
                isAerialChanging = false;
            }
            avatar.transform.localPosition = pos;
            avatar.transform.eulerAngles = rot;
            avatar.transform.localScale = scale;
            return;
        }
        // No avatar to manage, or started from some weird place before it turned up? Stop here
        if(!avatar.gameObject.activeSelf && !isAerialChanging) return;
        // Every time we're not busy teleporting:
        // - Make the avatar's head point in the same direction as the player's head
        HeadController headController = avatar.GetComponent<HeadController>();
        if(headController != null) {
            headController.heading = transform.eulerAngles.y;
            headController.pitch = transform.eulerAngles.x;
        }
        // Normal animation stuff
        float anim_vertical = 0f;
        float anim_horizontal = 0f;
        float anim_turn = 0f;
        // Try to turn towards player direction
        float angle = transform.eulerAngles.y - rot.y;
        float turnDir = Mathf.Sign(angle);
        if(turnDir < 0) angle = -angle;
        // Wrap the unsigned difference into 0..180 and flip the direction if the short way is the
        // other way round. Example: target yaw 10, avatar yaw 350 gives -340, so turnDir -1 and
        // angle 340; past 180 that becomes 20 with turnDir +1.
        angle = angle % 360f;
        if(angle > 180) {
            angle = 360f - angle;
            turnDir = -turnDir;
        }
        // ... adjust direction variables
        if(angle < minAngle) {
            rot = transform.eulerAngles;
        } else {
            float da = turnSpeed * Time.deltaTime;
            // Clamp so the turn never overshoots the target heading.
            if(da > angle) da = angle;
            rot.y += da * turnDir;
            // The animator's turn value has the opposite sign to the rotation applied.
            anim_turn = -turnDir;
        }
        // Try to get closer to target
        Vector3 vdiff = transform.localPosition - pos;
        float dist = vdiff.magnitude;
        if(dist > maxDist) {
            // If avatar is too far behind, teleport forward
            GameObject fx = Instantiate(Multiplayer.self.teleportPrefab);
            // Lift both ends to mid-body height for the effect.
            pos.y += cam.HeadHeight / 2f; // Marker points don't have head compensation
            fx.transform.localPosition = pos;
            Vector3 dest = transform.position;
            dest.y += cam.HeadHeight / 2f;
            fx.transform.LookAt(dest);
            var ps = fx.GetComponent<ParticleSystem>();
            ps.Stop();
            float a = (dest - pos).magnitude;
            var main = ps.main;
            float dur = teleportDuration / 2f;
            main.duration = dur;
            main.startLifetime = dur;
            var speed = main.startSpeed;
            // Particles must cover the distance in the hidden half of the teleport. Example: 3
            // units over 1 s gives a speed of 1, up to 1.2 with the default ratio.
            speed.constantMin = a / dur;
            speed.constantMax = speed.constantMin * teleportMaxSpeedRatio;
            main.startSpeed = speed;
            ps.Play();
            teleportStartTime = Time.time;
            // Keep the avatar where it is this frame; the teleport branch above takes over from
            // the next frame.
            pos = avatar.transform.localPosition;
            rot = avatar.transform.eulerAngles;
            teleportStartPos = pos;
            teleportDestPos = transform.localPosition;
            teleportDestRot = transform.eulerAngles;
            // Only the heading is kept; pitch would tilt the whole avatar.
            teleportDestRot.x = 0;
        } else if(dist < minDist) {
            pos = transform.localPosition; // No need to move
        } else {
            vdiff /= dist; // Normalise direction
            float dd = cam.ForwardSpd * Time.deltaTime;
            // Clamp so the step never overshoots the target.
            if(dd > dist) dd = dist;
            Vector3 dmove = dd * vdiff;
            // Work out: forward, backward, left, right
            Vector3 dir = avatar.transform.forward;
            float fwd = Vector3.Dot(dir, dmove);
            // The sign of the cross product's up component tells which side of the facing
            // direction the step goes.
            float lft = Vector3.Dot(Vector3.Cross(dir, dmove), Vector3.up);
            // Only the dominant axis drives the animation, so one of vertical or horizontal is
            // set.
            if(Mathf.Abs(fwd) > Mathf.Abs(lft)) {
                anim_vertical = Mathf.Sign(fwd);
            } else {
                anim_horizontal = Mathf.Sign(lft);
            }
            pos += dmove;
        }
        // See if we need to change the animation
        if(anim_vertical == 0f && anim_horizontal == 0f && anim_turn == 0f) {
            // Player has no relevant input, and no turning to do...
            // - Keep doing what we were doing for a while, to avoid flicker
            if(Time.time < idleOkTime) {
                // Replay the last non-idle state until idleOkTime, so brief pauses of under
                // delayBeforeIdle don't flicker to idle.
                anim_vertical = prevVerticalAnim;
                anim_horizontal = prevHorizontalAnim;
                anim_turn = prevTurnAnim;
            }
        } else {
            idleOkTime = Time.time + delayBeforeIdle;
            prevVerticalAnim = anim_vertical;
            prevHorizontalAnim = anim_horizontal;
            prevTurnAnim = anim_turn;
            // We only need one of vertical or horizontal anims
            if(anim_vertical != 0 || anim_horizontal != 0) anim_turn = 0f;
        }
        // Forget about any roll and pitch - only left-right rotation counts
        // - Note: head rotation is derived from the old orientation, but this is after that step
        if(avatar.isInitialized) {
            avatar.SetFloat("Vertical", anim_vertical);
            avatar.SetFloat("Horizontal", anim_horizontal);
            avatar.SetFloat("VerticalTurn", anim_turn);
        }
        rot.x = 0f;
        rot.z = 0f;
        // Apply everything
        avatar.transform.localPosition = pos;
        avatar.transform.eulerAngles = rot;
    }

    void Update() {
        // The target is updated first, so the avatar chases this frame's position.
        UpdateTransform();
        UpdateAvatar();
    }
}
