/*
 * Runs the camera controller's per-frame work. It polls touch input, reacts to screen resizes, and
 * dispatches keyboard shortcuts, mostly function keys combined with Control and Shift. These
 * shortcuts edit the selected wall, room, stairs, door or object, toggle debug drawing, and copy
 * or paste through ApexFormat. After the editing shortcuts, the method returns early while the
 * sketch, preview or 2D area view is transitioning or active, and again in VR after handling gaze
 * and single-touch walking. Otherwise it keeps the camera at head height, applies wheel and pinch
 * zoom, routes touch to DoSingleTouch and DoSingleTouchEnd, advances the camera animations, and
 * sets hasViewChanged by comparing against the previous frame's pose.
 */
using System;




using System.IO;


using UnityEngine;

using UnityEngine.UI;

using UnityEngine.Networking;

using UnityEngine.SceneManagement;

using UnityEngine.EventSystems;

using DG.Tweening;



public partial class CameraController : MonoBehaviour, IMoveArrowPressed

{

	void Update()

	{

		// Each of the four return paths below pairs a Profile.Record label with Profile.End to
		// match this Start, so any new early return should do the same.
		Profile.Start("CameraController.Update");

		// Runs first so every ApexTouch flag read later this frame (touchEnded, isTouching,
		// numTouches, positions) reflects this frame's input.
		ApexTouch.UpdateTouches();



		// The cached size makes OnScreenSizeChanged run once per resize rather than every frame.
		// The cache is updated before the call, so the handler already sees the new values as
		// cached.
		if (Screen.width != prevScreenWidth || Screen.height != prevScreenHeight)

		{

			prevScreenWidth = Screen.width;

			prevScreenHeight = Screen.height;



			OnScreenSizeChanged();

		}



		if (ApexTouch.touchEnded)

		{

			snapOpening.EndTouchDraw();

		}



		ArchWindowController.CreateOpeningOn(selectedObj);



		UIHelper.UpdateUIScale();



		AspectRatioHandler.UpdateScreenRatio(false);



		UpdateDownloadQueue();



		OnPressEscapeFunction();



		// Despite its name, alt is true while either Shift key is held, so every "alt" branch
		// below is a Shift combination; control covers either Control key.
		var alt = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

		var control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);



		// F12 is not gated by selectKeycodesAllowed. Plain toggles FPS, Control reloads the
		// current scene file, Shift toggles profiling, and both flip the far clip plane. Any far
		// plane other than exactly 150 becomes 150, so it alternates 150 and 500.
		if (Input.GetKeyDown(KeyCode.F12))

		{

			if (!control && !alt)

			{

				ToggleFPS();

			}

			else if (control && !alt)

			{

				LoadSceneCB(sceneFileName, false, "", true);

			}

			else if(alt && !control)

			{

				Profile.enabled = !Profile.enabled;

				Utils.Notify("Profiling " + (Profile.enabled ? "enabled" : "disabled"));

			}

			else

			{

				if (cam.farClipPlane == 150)

				{

					cam.farClipPlane = 500;

				}

				else

				{

					cam.farClipPlane = 150;

				}

			}

		}



		// Read once so every gated shortcut group shares the same answer this frame; F12, plain
		// F9, F11, the VR back button and camera navigation are handled outside this gate.
		bool selectKeycodesAllowed = InputExtension.AreKeycodesAllowed();



		if (selectKeycodesAllowed)

		{

			// Either Control or Shift works as the modifier, so Shift+Z undoes and Shift+Y redoes
			// just like Control.
			if (Input.GetKeyDown(KeyCode.Z) && (control || alt))

			{

				if (UndoAction.CanUndo())

				{

					UndoAction.DoUndo();

				}

				else

				{

					Utils.Notify("Nothing to undo");

				}

			}



			if (Input.GetKeyDown(KeyCode.Y) && (control || alt))

			{

				if (UndoAction.CanRedo())

				{

					UndoAction.DoRedo();

				}

				else

				{

					Utils.Notify("Nothing to redo");

				}

			}

		}



		// Looked up once because both Control+F10 (curvature) and F8 (stair options) use it; each
		// use checks for null first.
		var stairs = GetStairs(selectedObj);



		if (selectKeycodesAllowed)

		{

			// Control+Left/Right steps the recorded joint node display one state backward or
			// forward.
			if (control)

			{

				if (Input.GetKeyDown(KeyCode.LeftArrow))

				{

					RecordedJointNodes.ShowNextState(-1);

				}

				else if (Input.GetKeyDown(KeyCode.RightArrow))

				{

					RecordedJointNodes.ShowNextState(1);

				}

			}



			if (Input.GetKeyDown(KeyCode.F3))

			{

				// Plain F3 dumps walls and joints while a joint is being moved, otherwise the
				// selected objects; Shift+F3 dumps all objects, and Control combinations do
				// nothing.
				if (!control && !alt)

				{

					if (WallJoint.isMoving)

					{

						Wall.LogAllWalls();

						WallJoint.LogJoints ();

					}

					else

					{

						LogSelectedObjects();

					}

				}

				else if(alt && !control)

				{

					ObjectInfo.LogObjects();

				}

			}

			

			if (Input.GetKeyDown (KeyCode.F10)) {

				if (selectedObj != null) {

					highlighter.RemoveHighlight (selectedObj);

				}



				// Plain F10 acts on the first match among the selected wall, the selected room,
				// and finally the current storey. On a wall it cycles ceiling modes: auto-follows
				// → follows → doesn't follow → auto-follows, recording undo first.
				if (!control && !alt)

				{

					var room = GetSelectedRoom(null, true);

					var wall = GetSelectedWall(null);



					if (wall != null)

					{

						UndoAction.Add(UndoType.ChangeWall, wall.gameObject);



						if (wall.autoReachCeiling)

						{

							wall.autoReachCeiling = false;

							wall.reachesCeiling = true;

							Utils.Notify("Ceiling follows wall");

						}

						else if(wall.reachesCeiling)

						{

							wall.reachesCeiling = false;

							Utils.Notify("Ceiling doesn't follow wall");

						}

						else

						{

							wall.reachesCeiling = true;

							wall.autoReachCeiling = true;

							Utils.Notify("Ceiling auto-follows wall");

						}

					}

					else if (room != null)

					{

						UndoAction.Add(UndoType.FloorHeight, room.gameObject);



						// The floor offset steps by 0.2 and wraps: 0 → 0.2 → 0.4 → about 0.6 →
						// 0.8, which exceeds 0.61 and resets to 0. The 0.61 limit leaves room for
						// float rounding on the 0.6 step.
						var offset = room.floorHeightOffset + 0.2f;



						if (offset > 0.61f)

						{

							offset = 0;

						}



						room.floorHeightOffset = offset;

					}

					else if(currentStorey != null)

					{

                        // With nothing selected, the loop finds the first two storey joints that
                        // each have exactly one wall vec and stops at the second. A new wall then
                        // joins their points at the height of the first joint's wall; with fewer
                        // than two such joints nothing is created.
                        var j1 = null as WallJoint;                        

                        var j2 = null as WallJoint;



						for(int i = 0; i < currentStorey.joints.Count; i++)

						{

							var j = currentStorey.joints[i];



							if(j.GetNumWallVecs() == 1)

							{

								if (j1 == null)

								{

									j1 = j;

								}

								else

								{

									j2 = j;

									break;

								}

							}

						}



                        if(j1 != null && j2 != null)

                        {

							wall = j1.firstWall.wall;

                            Wall.CreateWall(j1.pt, j2.pt, -1, wall.internalHeight, currentStorey);

                        }

					}

				}

				else if(alt && !control && selectedObj != null)

				{

					var room = GetSelectedRoom(null, true);

					var wall = GetSelectedWall(null);



					if(wall != null)

					{

						UndoAction.Add(UndoType.ChangeWall, wall.gameObject);



						// Shift+F10 aligns at most one end per press, checked in a fixed order:
						// side 0 start, side 1 end, side 0 end, side 1 start, so repeated presses
						// fix the rest. Unlike Control+F10, the wall is checked before the room
						// here.
						if (wall.wallVecs[0].Misaligned(WhichEnd.Start))

						{

							wall.wallVecs[0].Align(WhichEnd.Start);

						}

						else if(wall.wallVecs[1].Misaligned(WhichEnd.End))

						{

							wall.wallVecs[1].Align(WhichEnd.End);

						}

						else if(wall.wallVecs[0].Misaligned(WhichEnd.End))

						{

							wall.wallVecs[0].Align(WhichEnd.End);

						}

						else if(wall.wallVecs[1].Misaligned(WhichEnd.Start))

						{

							wall.wallVecs[1].Align(WhichEnd.Start);

						}

					}

					else if(room != null)

					{

						// Passes the current hidden state back to ShowFloor, so each press flips
						// floor visibility.
						room.ShowFloor(room.IsFloorHidden());

					}



				}

				else if(!alt && control && selectedObj != null)

				{

					var room = GetSelectedRoom(null, true);

					var wall = GetSelectedWall(null);



					if(room != null)

					{

						room.ShowCeiling(room.IsCeilingHidden());

					}

					else if(wall != null)

					{

						UndoAction.Add(UndoType.ChangeWall, wall.gameObject);



						// Each press moves the arc to the next preset fraction of the wall length:
						// −0.75, −0.5, −0.25, −0.05, 0, 0.05, 0.25, 0.5, 0.75, 1, then wraps to
						// −1. The 0.001 margin makes a value already on a preset advance rather
						// than stay. Example with length 4: arc 0 fails every test up to "<
						// 0.199", so it becomes 0.2; next press 0.2 becomes 1.0; at 4 it wraps to
						// −4, then −3.
						var dist = wall.Length ();

						var arc = wall.sideArcHeight;



						//increase between flat, minor, quite small, small and large

						if (arc < -dist * 0.75f - 0.001f)

						{

							arc = -dist * 0.75f;

						}

						else if(arc < -dist * 0.5f - 0.001f)

						{

							arc = -dist * 0.5f;

						}

						else if(arc < -dist * 0.25f - 0.001f)

						{

							arc = -dist * 0.25f;

						}

						else if(arc < -dist * 0.05f - 0.001f)

						{

							arc = -dist * 0.05f;

						}

						else if(arc < 0 - 0.001f)

						{

							arc = 0;

						}

						else if(arc < dist * 0.05f - 0.001f)

						{

							arc = dist * 0.05f;

						}

						else if(arc < dist * 0.25f - 0.001f)

						{

							arc = dist * 0.25f;

						}

						else if(arc < dist * 0.5f - 0.001f)

						{

							arc = dist * 0.5f;

						}

						else if(arc < dist * 0.75f - 0.001f)

						{

							arc = dist * 0.75f;

						}

						else if(arc < dist - 0.001f)

						{

							arc = dist;

						}

						else

						{

							arc = -dist;

						}



						// Computed from the new arc before it is assigned, as a ratio to the
						// straight distance between the wall's endpoints.
						debugText.text = "arcHeight ratio " + (arc / (wall.endPt - wall.startPt).magnitude);



						wall.sideArcHeight = arc;

					}



					// Checked independently of the room and wall branches. Curvature cycles ≤0 → 5
					// → 2 → 1 → 1.1 → 2.1 → 5.1 → −1 and back to 5. The second argument is true
					// for the first three and for −1. Matches use exact float equality, so any
					// radius not on this list resets to −1.
					if (stairs != null)

					{

						UndoAction.Add (UndoType.ChangeObject, selectedObj);



						if (stairs.radius <= 0) 

						{

							//cornered

							stairs.SetCurvature (5, true);

						} 

						else if (stairs.radius == 5) 

						{

							stairs.SetCurvature (2, true);

						} 

						else if (stairs.radius == 2) 

						{

							stairs.SetCurvature (1, true);

						} 

						else if (stairs.radius == 1) 

						{

							stairs.SetCurvature (1.1f, false);

						} 

						else if (stairs.radius == 1.1f) 

						{

							stairs.SetCurvature (2.1f, false);

						} 

						else if (stairs.radius == 2.1f) 

						{

							stairs.SetCurvature (5.1f, false);

						} 

						else 

						{

							//no curve

							stairs.SetCurvature (-1, true);

						}

					}

				}

				else if(alt && control && selectedObj != null)

				{

					var wall = GetSelectedWall(null);



					if(wall != null)

					{

						UndoAction.Add(UndoType.WallHeight, wall.gameObject);



						// Flips the internal height around 1.7: h becomes 3.4 − h, so 2.4 → 1.0 →
						// 2.4.
						wall.SetInternalHeight (3.4f - wall.internalHeight, true, true);

					}

				}

			}



			if (Input.GetKeyDown(KeyCode.J))

			{

				MainSystem.userPrefs.LoadJSON();

				Utils.Notify("Reloaded JSON file");

			}



			if (Input.GetKeyDown(KeyCode.L))

			{

				SnapItems.enabled = ! SnapItems.enabled;

				Utils.Notify("Snapping to alignment lines " + 

				                (SnapItems.enabled ? "enabled" : "disabled"));

			}



			if (Input.GetKeyDown(KeyCode.M))

			{

				// Unity unloads unused assets asynchronously; nothing here waits for it.
				Resources.UnloadUnusedAssets();

			}



			if (Input.GetKeyDown(KeyCode.R) && (control && alt))

			{

				Utils.Notify("Re-applying all room names");



				var room = null as ArchRoom;



				// ForEachRoom is walked by passing the previous room, starting from null and
				// stopping when it returns null; room.ForEachWallVec below follows the same
				// pattern.
				while((room = ForEachRoom(room)) != null)

				{

					if (room.isInterior)

					{

						var name = room.name;



						// Changing the name first means SetRoomName is handed a name that differs
						// from the current one, so it is applied again. Non-interior rooms instead
						// refresh each wall vec's materials from the room type.
						room.name = "<Anything Different>";

						room.SetRoomName(name);

					}

					else

					{

						var wallVec = null as WallVec;



						while((wallVec = room.ForEachWallVec(wallVec)) != null)

						{

							wallVec.UpdateMaterialsFromRoomType();

						}

					}

				}

			}



			if (Input.GetKeyDown(KeyCode.T))

			{

				enableAutoWallThickness = !enableAutoWallThickness;

				Utils.Notify("Auto wall thickness " + (enableAutoWallThickness ? "enabled" : "disabled"));

			}



			if (Input.GetKeyDown(KeyCode.U))

			{

				if (control && alt)

				{

					Utils.Notify("Unlocking all materials");



					var room = null as ArchRoom;



					while((room = ForEachRoom(room, false)) != null)

					{

						// Clears locks on every room visited, then on both sides of every wall;
						// plain U only unhides all walls.
						room.lockMask = ArchRoom.LockMask.None;

					}



					var wall = null as Wall;



					while((wall = ForEachWall(wall)) != null)

					{

						wall.wallVecs[0].lockMask = WallVec.LockMask.None;

						wall.wallVecs[1].lockMask = WallVec.LockMask.None;

					}

				}

				else

				{

					Wall.ShowAllWalls();

					Utils.Notify("All walls unhidden");

				}

			}			

		}



		// Debug overlays are redrawn every frame while any of their flags is set.
		if (showWallJoints || showJointPts || showJointHeights)

		{

			WallJoint.DrawJoints();



			MovingRoom.DebugDraw();

		}



		if (showWallIds || showWallLengths || showThicknessLocks || showHeightLocks || showAlreadyBrokenFlags || showEndOfLockedSpans)

		{

			Wall.DrawWallIds();

		}



		// A negative value turns this off. 0 or 1 draws that half, 2 draws both, and 3 passes −1;
		// larger values draw nothing. A selected wall limits drawing to that wall, otherwise the
		// whole storey is drawn.
		if (showHalfWallPolygons >= 0 && currentStorey != null)

		{

			var selectedWall = GetSelectedWall (null);



			if (selectedWall != null) 

			{

				if (showHalfWallPolygons <= 1) 

				{

					selectedWall.DrawHalfWall (showHalfWallPolygons);

				}

				else if (showHalfWallPolygons == 2) 

				{

					selectedWall.DrawHalfWall (0);

					selectedWall.DrawHalfWall (1);

				}

				else if (showHalfWallPolygons == 3) 

				{

					selectedWall.DrawHalfWall (-1);

				}



			} 

			else 

			{

				if (showHalfWallPolygons <= 1) 

				{

					currentStorey.DrawHalfWalls (showHalfWallPolygons);

				} 

				else if (showHalfWallPolygons == 2) 

				{

					currentStorey.DrawHalfWalls (0);

					currentStorey.DrawHalfWalls (1);

				}

				else if (showHalfWallPolygons == 3) 

				{

					currentStorey.DrawHalfWalls (-1);

				}

			}

		}



		// Any nonzero value enables this, and its sign picks the mode: −2 draws at height 2 with
		// only unusable areas, while 2 draws all areas at height 2.
		if (showLowCeilingHeight != 0 && currentStorey != null)

		{

			var saveHeight = showLowCeilingHeight;

			var onlyUnusableAreas = false;



			if (showLowCeilingHeight < 0) 

			{

				saveHeight = -showLowCeilingHeight;

				onlyUnusableAreas = true;

			}



			var room = GetSelectedRoom (null, true);



			if (room != null) 

			{

				room.DebugDrawLowCeiling (saveHeight, onlyUnusableAreas);

			} 

			else 

			{

				currentStorey.DebugDrawLowCeilings (saveHeight, onlyUnusableAreas);

			}

		}



		// Draws for the selected object, or else walks the storey's object list from firstObject
		// through nextInStorey until null.
		if (showUnusableAreas > 0 && currentStorey != null)

		{

			var objInfo = GetObjectInfo (null);



			if (objInfo != null) 

			{

				objInfo.DebugDrawUnusableAreas (showUnusableAreas);

			} 

			else 

			{

				objInfo = currentStorey.firstObject;



				while (objInfo != null) 

				{

					objInfo.DebugDrawUnusableAreas (showUnusableAreas);



					objInfo = objInfo.nextInStorey;

				}

			}

		}



		// During a view transition only the camera animations advance; all remaining shortcuts,
		// height following and touch navigation are skipped.
		if (sketch.isTransitioning ||

		    preview.isTransitioning ||

		    MainSystem.area2D.isTransitioning)

		{

			camPosAnim.Update ();

			camRotAnim.Update ();



			Profile.Record ("End 1 Cam.Update");

			Profile.End ();



			return;

		}



		// While one of these views is active, even the camera animations are left alone.
		if (sketch.isActive ||

		    preview.isActive ||

		    MainSystem.area2D.isActive)

		{

			Profile.Record ("End 2 Cam.Update");

			Profile.End ();



			return;

		}



		if(selectKeycodesAllowed)

		{

			if (Input.GetKeyDown (KeyCode.F2)) 

			{

				string[] msgs = {"Player N joined the session", "Player N disconnected from the session"};

				// Random.Range with integers returns 0 to 99, so values 71 to 99 count as joined:
				// 29 chances in 100.
				bool joined = UnityEngine.Random.Range (0, 100) > 70;



				NotificationController.ShowMultiplayerConnect (joined ? msgs [0] : msgs [1], joined);

			}



			//object modification

			var objInfo = null as ObjectInfo;



			if (selectedObj != null) 

			{

				objInfo = selectedObj.GetComponent<ObjectInfo> ();

			}



			var xOrY = new Vector3(.5f, 0, .5f);



			// The target is the selection, else the current storey, and a selected wall overrides
			// both. Control alone copies; every other combination pastes when something has been
			// copied.
			if (Input.GetKeyDown (KeyCode.F4))

			{

				var objToCopy = selectedObj;



				if (objToCopy == null)

				{

					objToCopy = currentStorey.gameObject;

				}



				var wall = GetSelectedWall(null);



				if(wall != null)

				{

					objToCopy = wall.gameObject;

				}



				if (control && !alt)

				{

					if (objToCopy != null)

					{

						var apex = new ApexFormat(Vector3.zero, ApexDebugLevel.None);



						// If WriteObject fails, the writer is closed but copiedObject keeps its
						// previous contents.
						if (apex.StartSave(null))

						{

							if (!apex.WriteObject(objToCopy))

							{

								apex.Close();

							}

							else

							{

								copiedObject = apex.Close();



								Utils.Notify("Copied " + objToCopy.name);

							}

						}

					}

				}

				else if (copiedObject != null)

				{

					var groupToken = Token.Undefined;

					var wallSide = -1;



					// Shift skips the group lookup, so groupToken stays Undefined and wallSide
					// stays −1, and neither group is pushed below.
					if (!alt)

					{

						//If we are pasting into a group (e.g groups of content) reload the exact group

						groupToken = ApexFormat.GetGroupToken(objToCopy, out wallSide);

					}



					var apex = new ApexFormat(Vector3.zero, ApexDebugLevel.None);



					if(apex.StartLoad(ref copiedObject, "Pasting object"))

					{

						if(groupToken != Token.Undefined)

						{

							// Groups are pushed outer first and popped in reverse after Read,
							// keeping pushes and pops balanced around the read.
							apex.PushGroup(groupToken, objToCopy, -1);

						}



						if(wallSide >= 0)

						{

							apex.PushGroup(Token.CurrentWallSideIndex, null, wallSide);

						}



						var readType = ReadType.None;



						if(!alt)

						{

							Utils.Notify("Pasting");

							readType = ReadType.Paste;

						}

						else if(!control)

						{

							Utils.Notify("Pasting properties");

							readType = ReadType.PasteProperties;

						}

						else

						{

							Utils.Notify("Deleting copied object");

							readType = ReadType.Undo; //special case for deleting the copied object if we have passed in shift+control+F4

						}



						apex.Read(readType);



						if(wallSide >= 0)

						{

							apex.PopGroup();

						}



						if(groupToken != Token.Undefined)

						{

							apex.PopGroup();

						}



						apex.Close();

					}

				}

			}



			if (Input.GetKeyDown (KeyCode.F5))

			{

				// Each modifier combination selects one state of the self singleton: plain
				// Disabled, Control Live, Shift Playing, both Paused.
				if(!control && !alt)

				{

					Pozyx.self.SetState(Pozyx.State.Disabled);

				}

				else if(control && !alt)

				{

					Pozyx.self.SetState(Pozyx.State.Live);

				}

				else if(alt && !control)

				{

					Pozyx.self.SetState(Pozyx.State.Playing);

				}

				else if(control && alt)

				{

					Pozyx.self.SetState(Pozyx.State.Paused);

				}

			}



			//window height

			if (Input.GetKeyDown (KeyCode.F6) && objInfo != null) 

			{

				// F6 changes dimensions.z by 0.3. Plain grows, Control shrinks, and Shift makes
				// the second SetSize argument (0.5, 0, 1) instead of (0.5, 0, 0).
				var offset = 0.3f;



				highlighter.RemoveHighlight (selectedObj);



				var dims = objInfo.dimensions;



				if (!control && !alt) 

				{

					dims.z += offset;



					objInfo.SetSize (dims, new Vector3 (.5f, 0, 0), xOrY, false);	

				} 

				else if (control && !alt) 

				{

					dims.z -= offset;



					objInfo.SetSize (dims, new Vector3 (.5f, 0, 0), xOrY, false);	

				} 

				else if (!control && alt) 

				{

					dims.z += offset;



					objInfo.SetSize (dims, new Vector3 (.5f, 0, 1), xOrY, false);	

				} 

				else if (control && alt) 

				{

					dims.z -= offset;



					objInfo.SetSize (dims, new Vector3 (.5f, 0, 1), xOrY, false);	

				}



			}



			// F7 works the same way on dimensions.x in steps of 1.0, with Shift making the second
			// argument (1, 0, 0.5) instead of (0, 0, 0.5).
			if (Input.GetKeyDown (KeyCode.F7) && objInfo != null) 

			{

				var offset = 1.0f;



				highlighter.RemoveHighlight (selectedObj);



				var dims = objInfo.dimensions;



				if (!control && !alt) 

				{

					dims.x += offset;



					objInfo.SetSize (dims, new Vector3 (0, 0, .5f), xOrY, false);	

				} 

				else if (control && !alt) 

				{

					dims.x -= offset;



					objInfo.SetSize (dims, new Vector3 (0, 0, .5f), xOrY, false);	

				} 

				else if (!control && alt) 

				{

					dims.x += offset;



					objInfo.SetSize (dims, new Vector3 (1, 0, .5f), xOrY, false);	

				} 

				else if (control && alt) 

				{

					dims.x -= offset;



					objInfo.SetSize (dims, new Vector3 (1, 0, .5f), xOrY, false);	

				}

			}



			if (Input.GetKeyDown (KeyCode.F8) && stairs != null)

			{

				highlighter.RemoveHighlight (selectedObj);



				if (!control && !alt) 

				{

					UndoAction.Add (UndoType.ChangeStairs, selectedObj);



					// The wrap limits of 4 support types, 3 under-stair styles and, further on, 7
					// door types are written as numbers, so they must match the enum counts.
					var supportType = (int)stairs.supportType;



					if ((++supportType) >= 4) 

					{

						supportType = 0;

					}



					stairs.supportType = (StairSupport)supportType;

				

					Utils.Notify ("Changed stair support to " + stairs.supportType);

				} 

				else if (control && !alt) 

				{

					UndoAction.Add (UndoType.ChangeStairs, selectedObj);



					var style = (int)stairs.underType;



					if ((++style) >= 3) 

					{

						style = 0;

					}



					stairs.underType = (UnderStairs)style;



					Utils.Notify ("Changed style under stairs to " + stairs.underType);

				} 

				else if (!control && alt) 

				{

					UndoAction.Add (UndoType.ChangeStairs, selectedObj);



					stairs.hasRisers = !stairs.hasRisers;



					Utils.Notify ("Toggled risers to " + (stairs.hasRisers ? "on" : "off"));

				} 

				else 

				{

					UndoAction.Add (UndoType.ChangeStairs, selectedObj);



					// Toggles between a cornered winder and the unmodified curve based on the
					// current curve modifier.
					if (stairs.curve.modifier == CurveModifier.None) 

					{

						stairs.SetCornered ();

					}

					else 

					{

						// Reinstate the original curve

						stairs.SetCurveUnmodified ();

					}



					Utils.Notify ("Changed winder to " + (stairs.curve.modifier == CurveModifier.Cornered ? "cornered" : "curved"));

				}

			}



			var opening = GetOpening (selectedObj, false);



			var door = opening == null ? null : opening.door;



			// Door F8 handling is separate from stairs. Plain adds one panel to both counts,
			// Control removes one from each when the guard passes, and Shift cycles the door type.
			// Each edit calls Create to rebuild, while Control+Shift does nothing.
			if (Input.GetKeyDown (KeyCode.F8) && door != null)

			{

				highlighter.RemoveHighlight (selectedObj);



				if (!control && !alt) 

				{

					UndoAction.Add (UndoType.ChangeOpening, selectedObj);



					door.SetType (door.type, door.numPanels1 + 1, door.numPanels2 + 1);



					door.Create ();



					Utils.Notify ("Increasing number of door panels");

				} 

				else if (control && !alt) 

				{

					UndoAction.Add (UndoType.ChangeOpening, selectedObj);



					if (door.numPanels1 >= 1 && door.numPanels2 >= 0) 

					{

						door.SetType (door.type, door.numPanels1 - 1, door.numPanels2 - 1);

					}



					door.Create ();



					Utils.Notify ("Decreasing number of door panels");

				} 

				else if (alt && !control) 

				{

					UndoAction.Add (UndoType.ChangeOpening, selectedObj);



					var doorType = (int)door.type;



					if ((++doorType) >= 7) 

					{

						doorType = 0;

					}



					door.SetType ((Door.Type)doorType, door.numPanels1, door.numPanels2);



					door.Create ();



					Utils.Notify ("Changed door type to " + door.type);

				}

			}



			// Inside the gate, Shift+Control and Shift log the undo list with true or false, and
			// Control logs multiplayer ids. Plain F9 is handled outside the gate below.
			if (Input.GetKeyDown (KeyCode.F9) && (alt || control))

			{

				if (alt)

				{

					if (control)

					{

						UndoAction.LogAll("", true);

					}

					else

					{

						UndoAction.LogAll("", false);						

					}

				}

				else if(control)//ctrl + F9

				{

					Multiplayer.LogAllIds();

				}

			}

		}



		//multiplayer!!!

		if (Input.GetKeyDown (KeyCode.F9) && !alt && !control) 

		{

			if (Multiplayer.isConnected) 

			{

				Multiplayer.LeaveMultiplayer ();

			}

			else

			{

				// Searches each direct child's subtree of the canvas and opens only the first
				// connect view found.
				foreach (Transform child in newCanvas.transform)

				{

					var view = child.GetComponentInChildren<MultiplayerConnectView> ();



					if (view != null)

					{

						view.Open ();



						break;

					}

				}

			}

		}



		//wall thickness

		if (Input.GetKeyDown (KeyCode.F11) && selectedObj != null) 

		{

			// F11 ignores the key gate. Plain moves the wall F11MoveWallDist along side 0's normal
			// at the midpoint plus F11MoveWallSideways along its direction, and Control negates
			// both. Shift flips thickness t to 0.8 − t, so 0.3 → 0.5 → 0.3.
			if (!alt) 

			{

				//move wall forward

				var wall = GetSelectedWall (null);



				if (wall != null) 

				{

					float forward = F11MoveWallDist;

					float sideways = F11MoveWallSideways;



					if (control) 

					{

						forward = -forward;

						sideways = -sideways;

					}



					var center = wall.midpoint;

					var pt = center + wall.wallVecs [0].GetNormal (center) * forward;



					pt += wall.wallVecs [0].dir * sideways;



					wall.MoveWall (pt, center);

				}

			} 

			else 

			{

				var wall = GetSelectedWall (null);



				if (wall != null) 

				{

					wall.SetThickness (0.8f - wall.thickness, AnchorSide.Auto, false, false, null, true);

				}

			}

		}



		if (Cardboard.SDK != null) 

		{

			// The back button leaves VR only when the SDK exists and the VR reference is set to
			// use it.
			if (vrRef.useCardboardSDK && Cardboard.SDK.BackButtonPressed) 

			{

				SetVR (false);

			}

		}



		if (selectKeycodesAllowed)

		{

			if (Input.GetKeyDown (KeyCode.Delete) || Input.GetKeyDown (KeyCode.Backspace)) 

			{

				if (CanDelete (selectedObj))

				{

					DeleteSelectedObj ();

				}

			}



			//vr discovery

			if (Input.GetKeyDown (KeyCode.V)) 

			{

				SetVR (!vrRef.IsVR ());

			}

		}



		// Outside aerial mode and camera animations, the camera follows the surface below. A
		// standable hit targets that hit's height plus HeadHeight, a non-standable hit keeps the
		// current height, and no hit targets HeadHeight. Changes over 0.01 are blended in using
		// cameraDampen.
		if (!camPosAnim.IsActive () && !aerialMode) 

		{

			float height;



			//there's an issue here where if you're dragging a roof or floor

			//a raycast hit is returned on that object, and we need to ignore that

			var ray = new Ray();

			RaycastHit hit;



			ray.origin = transform.position;

			ray.direction = Vector3.down;



			height = transform.position.y;



			if (Physics.Raycast (ray, out hit)) 

			{

				if (this.CanStandOn (hit))

				{

					height = hit.point.y + HeadHeight;

				}

			}

			else

			{

				height = HeadHeight;

			}



			if (!Utils.AlmostEqual (height, transform.position.y, 0.01f)) 

			{

				height = Utils.Interp (height, transform.position.y, cameraDampen);

				transform.position = new Vector3 (transform.position.x,

					height, transform.position.z);

			}

		}

		

		// Starts true and is cleared by wheel, pinch or touch input. If it is still true at the
		// end of the frame, the target velocity is zeroed so movement stops without input.
		var scrolling = true;



		// The wheel is ignored over UI or when the mouse is off screen. In aerial mode the stored
		// wheel distance is recomputed from the new camera height after zooming.
		if (Input.mouseScrollDelta.y != 0 &&

		    !isOverUI &&

		    !EventSystem.current.IsPointerOverGameObject () &&

		    ApexTouch.IsMouseOnScreen ()) 

		{

			float dist = Input.mouseScrollDelta.y * settings.mouseWheelDist.FloatValue;



			SetTargetVelocity (Vector3.zero);

			CamForward (dist, false, Input.mousePosition);



			scrolling = false;



			//if aerialMode, then we want to update the camera's target height

			if (aerialMode)

			{

				mouseWheelCameraDistance = cameraStoreyPosition.y - transform.position.y + mouseWheelCameraDistanceOffset;

			}

		}



		// The VR path handles single touch and gaze only and returns before opening placement,
		// pinch and the camera animations. Holding a touch without having moved walks forward at
		// ForwardSpd per second.
		if (vrRef.IsVR()) 

		{

			if (ApexTouch.numTouches == 1) 

			{

				DoSingleTouch (ApexTouch.touchPos, ApexTouch.deltaPos, ApexTouch.touchBegan);



				if (ApexTouch.isTouching && !hasMoved) 

				{

					CamForward (Time.deltaTime * ForwardSpd);

				}



				if (ApexTouch.touchEnded)

				{

					DoSingleTouchEnd (ApexTouch.touchPos, Vector3.zero);

				}



				scrolling = false;

			}



			// The look-at trigger time depends on whether auto-forward is on: the stop time while
			// walking, the go time otherwise.
			if (isAutoForward) 

			{

				WidgetLookedAt (settings.vrWalkStopTriggerTime.FloatValue);

			} 

			else 

			{

				WidgetLookedAt (settings.vrWalkGoTriggerTime.FloatValue);

			}



			if (scrolling) 

			{

				SetTargetVelocity (Vector3.zero);

			}



			Profile.Record ("End 3 Cam.Update");

			Profile.End ();



			return;

		}



		if (openingHandler.HasCreatedOpening) 

		{

			var createdTransform = openingHandler.createdOpening.GetTransform ();



			// Until its placement is good, the new opening is repositioned every frame with
			// isPlacingObject set only around that call. Once good, it becomes a move of an
			// existing object and is dropped.
			if (!openingHandler.IsOpeningOnGoodPlacement) 

			{

				isPlacingObject = true;

				openingHandler.FindGoodPlacement();

				isPlacingObject = false;

			} 

			else 

			{

				if (createdTransform != null)

				{

					//we are going to move it now, so record it

					hasMoved = isMovingExistingObject = true;

					isOverUI = abortTouch = false;

					isPlacingObject = isDragAndDroppingObject = false;



					//avoid flickery junk

					ApexTouch.touchPos = ApexTouch.startTouchPos = ApexTouch.prevTouchPos = ApexTouch.prevMousePos;



					touchingObj = GetMainObject (createdTransform.gameObject);

					touchingParent = touchingObj.transform.parent.gameObject;



					SetLastGoodPos (null);



					Select (createdTransform.gameObject, null);



					SelectionMenuDelegate3D.Instance.ForceAssignSelected (selectedObj);

				}



				openingHandler.DropOpening ();

			}

		} 



		if (isDragAndDroppingPlaceObject && touchingObj != null) 

		{

			AttachObjectToMouse ();

		}



		//pinch zoom

		if (ApexTouch.numTouches == 2 && !IsOverUI ()) 

		{

			// Pinch zoom uses the change in finger distance divided by the larger screen side,
			// times pinchSpeed, clamped to ±pinchMaxDist. Example: fingers spreading 96 pixels on
			// a 1920-wide screen gives 0.05 × pinchSpeed, and the zoom moves toward the midpoint
			// between the fingers.
			float prevDist = (ApexTouch.prevTouchPos2 - ApexTouch.prevTouchPos).magnitude, curDist;



			curDist = (ApexTouch.touchPos2 - ApexTouch.touchPos).magnitude - prevDist;

			curDist /= Mathf.Max (Screen.width, Screen.height);

			curDist *= pinchSpeed;



			if (curDist > pinchMaxDist) 

			{

				curDist = pinchMaxDist;

			} 

			else if (curDist < -pinchMaxDist) 

			{

				curDist = -pinchMaxDist;

			}



			var pointBetween = (Vector3) (ApexTouch.touchPos + ApexTouch.touchPos2) / 2;

			CamForward (curDist, false, pointBetween);



			if (aerialMode)

			{

				mouseWheelCameraDistance = cameraStoreyPosition.y - transform.position.y + mouseWheelCameraDistanceOffset;

			}



			scrolling = false;

		} 



		if (ApexTouch.isTouching) 

		{

			DoSingleTouch (ApexTouch.touchPos, ApexTouch.deltaPos, ApexTouch.touchBegan);

			scrolling = false;

		} 



		if (ApexTouch.touchEnded) 

		{

			DoSingleTouchEnd (ApexTouch.touchPos, Vector3.zero);

			scrolling = false;

		}



		if (scrolling) 

		{

			SetTargetVelocity (Vector3.zero);

		}



		camPosAnim.Update ();

		camRotAnim.Update ();



		// Selected dimensions are refreshed every frame while the rotation animation runs.
		if (camRotAnim.IsActive()) 

		{

			UpdateSelectedDimensions();

		}



		hasViewChanged = false;



		// Uses exact equality on position and Euler angles, so any change counts; the previous
		// pose is stored after the comparison for next frame.
		if (prevPosition != transform.position || prevRotation != transform.rotation.eulerAngles) 

		{

			hasViewChanged = true;

		}



		prevPosition = transform.position;

		prevRotation = transform.rotation.eulerAngles;



		Profile.Record("End 4 Cam.Update");

		Profile.End();

	}

}
