/*
 * Plays back recorded Pozyx positions as animated player avatars and shares them over Photon.
 * LoadData parses lines from a stream, a file or the default asset into time-stamped Data records.
 * While in the Playing state, Update drives UpdatePlaying, which advances a clock, wraps it at the
 * end of the data, and feeds each due record to the matching Player, creating players on first
 * sight. State changes go through SetStateLocal, which tears down the old state and then sets up
 * the new one. SetState also broadcasts the change and marks this client master; when connected,
 * only a master runs the loops, while other clients receive UpdatePlayers calls.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

// Displays updating pozyx tracking data

public class Pozyx : Photon.PunBehaviour {

    public enum State {
		Disabled,
		Live,
		Playing,
		Paused
	};

	public enum Type {
        Pos,
    };


	[Header("Serial Port Settings")]
	[Tooltip("Uncheck to use OSC, check to use serial.")]
	public bool useSerial = true;
	[Tooltip("Whether to automatically select the device's serial port.")]
	public bool automaticSerialPortSelect = true;
	[Tooltip("Serial port to use. Only used if automatic port select is unchecked.")]
	public string serialPort = "COM1";

    public TextAsset dataAsset;
	public Transform calibration;
	/// <summary>
	/// Set in Awake; Player uses it for calibration and as the parent of avatar objects.
	/// </summary>
	public static Pozyx self;
	/// <summary>
	/// Created in Start. The static helpers assume it exists, so they cannot run before Start.
	/// </summary>
	public static List<Player> players;
    /// <summary>
    /// Set when this client broadcasts a state change while connected. While connected, Update runs
    /// the state loops only when this is set.
    /// </summary>
    public bool isMaster;
    public bool isTracking;

    /// <summary>
    /// One parsed record: playback time in seconds, record type, player id, and a position already
    /// converted by ToUnity.
    /// </summary>
    public class Data {
		public float time;
		public Type type;
		public string playerId;
		public Vector3 vec;
		public Data(float _time, Type _type, string _playerId, Vector3 _vec) {
			time = _time; type = _type; playerId = _playerId; vec = _vec;
		}
	}

	private List<Data> data;
	private float curTime;
	private int curDataIndex;
	/// <summary>
	/// Replaced by 1 / n when an FPS,n line is parsed. It spaces records without timestamps and
	/// pads the loop length.
	/// </summary>
	private float frameTime = 1 / 13f; // seconds

    /// <summary>
    /// Line colours are picked by player index modulo the array length, so the player with index 6
    /// reuses white.
    /// </summary>
    private static Color[] colors = { Color.white, Color.cyan, Color.green, Color.yellow, Color.blue, Color.red };

	public class Player {
		public string id;
		public int index;
		public GameObject obj;
		public Animator avatar;
        public HeadController head;
        private Vector3 _pos;
		public Vector3 pos {
			get { return _pos; }
			set {
				_pos = value;
				// transform.position should correspond to the "feet" of the player
				if(obj != null)
					obj.transform.position = _pos;
            }
        }
        private Vector3 _oldPos;
        
        /// <summary>
        /// Without a cached prefab the avatar is requested asynchronously, and obj stays null until
        /// the callback creates it; callers check obj for null meanwhile.
        /// </summary>
        public Player(string _id, int _index) {
            id = _id; index = _index;
            if(Multiplayer.self.playerPrefab == null) {
                AvatarHandler.RequestAvatar(OnRequestAvatarFinished, Pozyx.self);
            } else {
                CreatePlayerObject();
            }
		}

        /// <summary>
        /// On success the loaded prefab is cached on Multiplayer, so later players are instantiated
        /// at once.
        /// </summary>
        private void OnRequestAvatarFinished(bool state) {
            AvatarHandler s = new AvatarHandler();
            if (state && s.AvatarPrefab != null) {
                Multiplayer.self.playerPrefab = s.AvatarPrefab;
                CreatePlayerObject();
            }
        }

        private void CreatePlayerObject() {
            // Avatars are parented under the Pozyx object.
            obj = GameObject.Instantiate(Multiplayer.self.playerPrefab, Pozyx.self.transform);
            avatar = obj.GetComponent<Animator>();
            head = obj.GetComponent<HeadController>();
        }

        /// <summary>
        /// The raw position goes through the calibration transform. SmoothDamp, with a fresh zero
        /// velocity and 0.3 s smoothing, moves only part of the way per call. The first call (old
        /// position zero) snaps straight to the target. The look target extrapolates one step:
        /// moving from (1,0,1) to (2,0,1) looks at (3,0,1), facing +x.
        /// </summary>
        public void SetPosAndGuessOrientation(Vector3 _pos) {
            float posSmoothing = 0.3f;
			// _oldPos keeps the previous position for UpdateAvatar's movement check.
			Vector3 oldPos = _oldPos =  pos;
            Vector3 newPos = Pozyx.self.calibration.TransformPoint(_pos);
            Vector3 vel = Vector3.zero;
			pos = Vector3.SmoothDamp(oldPos, newPos, ref vel, posSmoothing);
			if (oldPos == Vector3.zero) // first time?
				pos = newPos;
			if(obj != null)
				obj.transform.LookAt(newPos + (newPos - oldPos));
		}

        public void UpdateAvatar()
        {
            if (obj == null)
                return;

            // Walk speed is a fixed 0.3 when the stored previous position differs from the
            // object's local position, otherwise 0. It drives the Animator's Vertical parameter.
            Vector3 localPos = obj.transform.localPosition;
            float frontSpeed = 0f;
            if (_oldPos != localPos)
            {
				frontSpeed = 0.3f; // in m/s
            }

            if (avatar != null)
                avatar.SetFloat("Vertical", frontSpeed);
          
            if (head != null) {
                // Head yaw and pitch copy the body's Euler angles, which the LookAt in
                // SetPosAndGuessOrientation sets.
                head.heading = obj.transform.eulerAngles.y;
                head.pitch = obj.transform.eulerAngles.x;
            }
		}
    }

    #region Main
    void Awake() {
		self = this;
        gameObject.SetActive(true);
        photonView.viewID = 98; //We assign a static viewID because there will only be a single pozyx object
    }

	/// <summary>
	/// data and players must exist before LoadData, because it starts by clearing the players. With
	/// no stream or file name, LoadData reads dataAsset.
	/// </summary>
	void Start() {
		data = new List<Data>();
		players = new List<Player>();
		LoadData(null, null);
        SetState(state);
	}

    // Logging information

    public void LogData()
    {
        // Logs every record and grows a bounding box over all positions to report their min, max
        // and extent.
        Vector3 min, max;
        Utils.InitMinMax(out min, out max);

        Utils.Log("Pozyx data:");
        for(int i = 0; i < data.Count; i++) {
            Data d = data[i];
            Utils.StretchBBox(ref min, ref max, d.vec);
            Utils.Log(" ID " + d.playerId +  ": " + data[i].vec.ToString("f3"));
        }
        Utils.Log("Min " + min.ToString("f3") + ", max " + max.ToString("f3"));
        Utils.Log("Range " + (max - min).ToString("f3"));
    }
    #endregion

    #region Helper Functions
    /// <summary>
    /// A new player's index is the list count at creation, so indices follow first-seen order and
    /// choose colours. An unknown id always creates a player, which may start an avatar request.
    /// </summary>
    public static Player GetPlayer(string id) {
		// find or create a player object
		for(int i = 0; i < players.Count; i++)
			if(players[i].id == id)
				return players[i];
		Player player = new Player(id, players.Count);
		players.Add(player);
		return player;
	}


	/// <summary>
	/// Also tells Multiplayer to drop its player entry.
	/// </summary>
	public static void ClearPlayers() {
		// destroy all player objects
		for(int i = 0; i < players.Count; i++)
			if(players[i].obj != null)
				Destroy(players[i].obj);
		players.Clear();
		// Make sure Multiplayer has no player listed
		Multiplayer.self.RemovePlayer();
	}

	/// <summary>
	/// Example: (1500, 2000, 300) becomes (1.5, 0.3, 2.0) after the swap and scaling, then (1.5, 0,
	/// 2.0) once height is dropped, keeping every player on the ground plane.
	/// </summary>
	Vector3 ToUnity(Vector3 vec) {
		// convert x/y/z from LENGTH UNITS to Unity's y-up z-forward, meters
		vec = new Vector3(vec.x, vec.z, vec.y) / 1000.0f;
		vec.y = 0;
		return vec;
	}

	Vector3 ReadVector3(ref string[] fields, int index) {
        // x,y,z in LENGTH UNITS
        return ToUnity(new Vector3(float.Parse(fields[index+0]), float.Parse(fields[index+1]), float.Parse(fields[index+2])));
    }

    private Data ReadData(string line) {
        // parses a line of POZYX data
        Data d = null;
		char[] delimiters = { ',' };
		string[] field = line.Split(delimiters);
		// Three line forms are read. POS,id,x,y,z uses the running clock. POS,ms,id,x,y,z uses its
		// own millisecond timestamp, so 2500 gives 2.5 s. FPS,n sets frameTime to 1 / n for later
		// lines. Anything else returns null and is skipped, and an unparseable number makes Parse
		// throw out of LoadData.
		if(field[0] == "POS" && field.Length == 5) {
			d = new Data(curTime, Type.Pos, field[1], ReadVector3(ref field, 2));
			// The running clock advances for both POS forms, so untimestamped lines are spaced one
			// frame apart, 1/13 s by default.
			curTime += frameTime;
		}
		else if(field[0] == "POS" && field.Length == 6) { // with timestamp in ms
			d = new Data(int.Parse(field[1]) / 1000.0f, Type.Pos, field[2], ReadVector3(ref field, 3));
			curTime += frameTime;
        } else if (field[0] == "FPS" && field.Length == 2) {
            frameTime = 1 / float.Parse(field[1]);
        }

        return d;
    }

    private void LoadOneLine(string line) {
        Data d = ReadData(line);
        if(d != null)
            data.Add(d);
    }

    /// <summary>
    /// Sources are tried in order: stream, file name, asset. Returns whether any record was read.
    /// </summary>
    public bool LoadData(Stream stream, string fileName) {
        // loads POZYX data - either from a stream, a filename, or the default asset
        ClearPlayers();
        data.Clear();
        curTime = 0;

        if (stream != null) {
            using (StreamReader reader = new StreamReader(stream)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    LoadOneLine(line);
                }
            }
        } else if (fileName != null) {
            using (StreamReader reader = new StreamReader(fileName)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    LoadOneLine(line);
                }
            }
        } else if (dataAsset != null) {
            string[] lines = dataAsset.text.Split('\n');
            foreach(string line in lines)
                LoadOneLine(line);
        }

        // Parsing moved curTime, so playback is rewound before the current state is re-applied and
        // broadcast.
        curTime = 0;
        curDataIndex = 0;

		SetState(state);
        return data.Count > 0;
    }

    /// <summary>
    /// For each record, draws a debug line to the next record of the same player, tracing each
    /// player's path in its colour. It scans ahead per record and can create players.
    /// </summary>
    public void DrawData() {
        for(int i = 0; i < data.Count; i++) {
            Data d = data[i];
            Player player = GetPlayer(d.playerId);
            for(int j = i + 1; j < data.Count; j++) {
                Data e = data[j];
                if(e.playerId == d.playerId) {
                    Utils.DebugDrawLine(e.vec, d.vec, colors[player.index % colors.Length], 0, calibration);
                    break;
                }
            }
        }
    }
    #endregion

    #region Live Mode Functions
	/// <summary>
	/// The number after 'M' decides: COM12 becomes \\.\COM12, while COM3 is returned unchanged. A
	/// name without 'M', or with no number after it, makes this throw.
	/// </summary>
	string getCorrectCOMPortPath(string COMPortPath) {
		//COM10 and above are not accessible without this change!
		if(int.Parse( COMPortPath.Split('M')[1] ) > 9) {
			return "\\\\.\\" + COMPortPath;
		}
		return COMPortPath;
	}

	public bool StartLive() {
        return true;
	}

	public void StopLive() {
	}

	public void UpdateLive() {
    }

    #endregion

    #region State Stuff
	/// <summary>
	/// Starts as Disabled, the enum default, so Start and LoadData first apply the Disabled setup.
	/// Change it only through SetState or SetStateLocal so teardown and setup both run.
	/// </summary>
	private State state;

    /// <summary>
    /// Remote side of SetState: applies the state locally without re-broadcasting or claiming
    /// master.
    /// </summary>
    [PunRPC]
    public void OnSetState(byte _state)
    {
        SetStateLocal((State)_state);
    }

    /// <summary>
    /// Set the new state and perform RPC on all remote clients to update state.
    /// </summary>
    /// <param name="_state">New state.</param>
	public void SetState(State _state) {

        SetStateLocal(_state);

        // Send RPC on all remote clients
        if (Multiplayer.isConnected)
        {
            // Sent to others only, since this client already applied it above; OnSetState reverses
            // the byte cast.
            gameObject.GetComponent<PhotonView>().RPC("OnSetState", PhotonTargets.Others, (byte)_state);

            // Set the new state to be the master client
            isMaster = true;
        }
    }

    // Helper to actually set state locally
    public void SetStateLocal(State _state) {
        // Termination code
        switch (state)
        {
            // Leaving Disabled shows players again, and leaving Live stops live mode; Playing and
            // Paused need no teardown.
            case State.Disabled:
                {
                    ShowPlayers(true); // Show all player objects
                    break;
                }
            case State.Live:
                {
                    StopLive();
                    break;
                }
            case State.Playing:
                {
                    break;
                }
            case State.Paused:
                {
                    break;
                }
        }

        // Set state
        state = _state;

        // Setup code
        switch (state)
        {
            // Disabled resets both flags, removes all players and rewinds, so a later Playing
            // starts from time zero with fresh players.
            case State.Disabled:
                {
                    isMaster = false;
                    isTracking = false;
                    // destroy all player objects
                    ClearPlayers();
                    ShowPlayers(false);
                    RewindToStart();
                    break;
                }
            case State.Live:
                {
                    StartLive();
                    break;
                }
            case State.Playing:
                {
                    ShowPlayers(true); // show all player objects
                    break;
                }
            case State.Paused:
                {
                    ShowPlayers(false); // hide all player objects
                    break;
                }
        }
    }
	void RewindToStart() {
        curTime = 0;
		curDataIndex = 0;
	}

	/// <summary>
	/// Example: last record at 2.0 s and frameTime 1/13 give maxTime of about 2.077. At curTime
	/// 2.05 with a 0.05 s frame, 2.10 wraps to about 0.023, which is below curTime, so the index
	/// rewinds and records replay from the start.
	/// </summary>
	public void UpdatePlaying() {
        PhotonView photonView = gameObject.GetComponent<PhotonView>();
        if (data == null || data.Count == 0)
            return;
        float maxTime = data[data.Count - 1].time + frameTime;
        float newTime = curTime + Time.deltaTime;
        newTime = newTime % maxTime; // ensures that curTime is in the range 0 .. maxTime
        if (newTime < curTime) // rewind to start?
            RewindToStart();
        curTime = newTime;
        // Applies every record whose time has passed, in list order, so records must be sorted by
        // time; several can apply in one frame.
        while (curDataIndex < data.Count && data[curDataIndex].time < curTime) {
            Player player = GetPlayer(data[curDataIndex].playerId);
            player.SetPosAndGuessOrientation(data[curDataIndex++].vec);
            player.UpdateAvatar();

            // Send info to remote clients
            if (Multiplayer.isConnected && player.obj != null) {
                // Each applied record sends the player's smoothed position and rotation to the
                // other clients.
                photonView.RPC("UpdatePlayers", PhotonTargets.Others, player.id, player.pos, player.obj.transform.rotation);    // Update info
                Debug.Log("PUN RPC: LOCAL, Updating client players.");
            }
        }
	}

    /// <summary>
    /// Runs on non-master clients: gets or creates the player by id and copies the master's pose
    /// with no smoothing. If the avatar is still loading, the update is dropped.
    /// </summary>
    [PunRPC]
    public void UpdatePlayers(string playerID, Vector3 pos, Quaternion rot)
    {
        isTracking = true;
        if (Multiplayer.isConnected)
        {
            Debug.Log("Updating own players from master client.");
            Player player = GetPlayer(playerID);
            if (player.obj == null)
                return;
            player.obj.transform.position = pos;
            player.obj.transform.rotation = rot;
            player.UpdateAvatar();
        }
    }

    /// <summary>
    /// Sets the active state of every existing player object; players whose avatar is still loading
    /// are skipped.
    /// </summary>
    public void ShowPlayers(bool show) {
        if (players.Count < 0)
            return;
        for(int i = 0; i < players.Count; i++)
			if(players[i].obj != null)
				players[i].obj.SetActive(show);
	}


    /// <summary>
    /// Disconnects the pozyx network and call go to the desired state given a threaded method call
    /// </summary>
    /// <param name="state"></param>
    public bool DisconnectPozyxNetworkTracking()
    {
        // When not connected, no popup is shown and false is returned. Choosing Leave Pozyx clears
        // master status and removes and hides all players.
        bool disconnect = false; // If leaving pozyx networked tracking

        if (Multiplayer.isConnected)
        {
            PopupUtility.PopupParameters p = PopupUtility.CreateParameters();
            p.headerTitle = "Hold On!";
            p.description = "Changing pozyx state will disconnect you from Pozyx tracking data";
            p.btn1Str = "Cancel";
            p.btn2Str = "Leave Pozyx";
            p.btn2Method = () =>
            {
                isMaster = false;
                ClearPlayers();
                ShowPlayers(false);

                disconnect = true;
            };
            PopupUtility.Show(p);
        }
        return disconnect;
    }

    #endregion

    #region Main Loops

    void Update() {

        // Checked before the master test, so the M key toggles player targets on every client.
        if(Input.GetKeyDown(KeyCode.M))
            Multiplayer.self.ShowPlayerTargets(!Multiplayer.self.isPlayerTargetsShown);

        // If we are not master client and connected multiple
        if (Multiplayer.isConnected && !isMaster)
            return;

        // State Loops
        switch (state)
        {
            // Only Live and Playing count as tracking. Here the flag is recomputed each frame on a
            // master or unconnected client; other clients set it in UpdatePlayers.
            case State.Live:
                UpdateLive();
                isTracking = true;
                break;
            case State.Playing:
                UpdatePlaying();
                isTracking = true;
                break;
            default:
                isTracking = false;
                break;
        }
    }
    #endregion
}
