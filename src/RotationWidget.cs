/*
 * Shows a flat ring around the selected object as a rotation handle, with thinner shadow rings
 * inside and outside it. Meshes are built in Awake and materials read in Start, and each
 * LateUpdate follows the object and resizes the rings through shader radii. Raycast accepts only
 * points on the ring, so objectRadius must be set by UpdateObjectRadius first. Grab and Release
 * switch colour, and releasing also refreshes the object's snap and the scale widget.
 */
using UnityEngine;

public class RotationWidget : MonoBehaviour
{
		//Preferred aspect ratio for arrows
		[TooltipAttribute("Preferred aspect ratio for arrows")]
		public float arrowAspect = 6.65f;

		//Width of the ring
		[TooltipAttribute("Width of the ring")]
		public float ringWidth = 0.3f;

		public float shadowWidth = 0.15f;
		public Transform innerShadow;
		public Transform outerShadow;

		//Adjust where the rotation widget is off the ground
		[HideInInspector]
		public float yOffset = 0f;
		
		private Material material;
		private Material innerMaterial;
		private Material outerMaterial;

		private float objectRadius;
		private bool isGrabbed;
		private GameObject _selectedObj;

		public void Awake()
		{
				CreateMeshes();
		}

		public void Start()
		{
				material = GetComponent<MeshRenderer>().sharedMaterial;
				innerMaterial = innerShadow.GetComponent<MeshRenderer>().sharedMaterial;
				outerMaterial = outerShadow.GetComponent<MeshRenderer>().sharedMaterial;
				ApplyTheme(false);
		}

		public void CreateMeshes()
		{
				// Ring mesh is two quads on the XZ plane spanning x -1..1, one for z 0..1 and one
				// for z -1..0; the shader radii set in UpdateWidget cut the ring out of them.
				Mesh mesh = new Mesh();
				mesh.vertices = new[]
				{
						new Vector3(-1f, 0f, 0f),
						new Vector3(-1f, 0f, 1f),
						new Vector3(1f, 0f, 1f),
						new Vector3( 1f, 0f, 0f),

						new Vector3(-1f, 0f,-1f),
						new Vector3(-1f, 0f, 0f),
						new Vector3( 1f, 0f, 0f),
						new Vector3( 1f, 0f,-1f),
				};
				mesh.uv = new[]
				{
						new Vector2( 1f, 0f),
						new Vector2( 1f,-1f),
						new Vector2(-1f,-1f),
						new Vector2(-1f, 0f),
						new Vector2(-1f,-1f),
						new Vector2(-1f, 0f),
						new Vector2( 1f, 0f),
						new Vector2( 1f,-1f),
				};
				mesh.triangles = new[]
				{
						0, 1, 2,
						0, 2, 3,
						4, 5, 6,
						4, 6, 7,
				};
				Utils.SetObjectMesh(gameObject, mesh);

				// One quad from -1 to 1, shared by both shadows.
				mesh = new Mesh();
				mesh.vertices = new[]
				{
						new Vector3(-1f, 0f, -1f),
						new Vector3(-1f, 0f,  1f),
						new Vector3( 1f, 0f,  1f),
						new Vector3( 1f, 0f, -1f),
				};
				mesh.uv = new[]
				{
						new Vector2(-1f,-1f),
						new Vector2(-1f, 1f),
						new Vector2( 1f, 1f),
						new Vector2( 1f,-1f),
				};
				mesh.triangles = new[]
				{
						0, 1, 2,
						0, 2, 3,
				};
				Utils.SetObjectMesh(innerShadow.gameObject, mesh);
				Utils.SetObjectMesh(outerShadow.gameObject, mesh);
		}

		public void ApplyTheme(bool grabbed)
		{
				Color color;
				if (grabbed)
						color = UITheme.model.scene_colors.element_selected.color;
				else
						color = UITheme.model.scene_colors.scene_widgets.color;

				// sharedMaterial is changed, so every renderer using that material takes the
				// colour.
				material.SetColor("_Color", color);
		}

		public void Grab()
		{
				isGrabbed = true;
				ApplyTheme(true);
		}

		public void Release()
		{
				isGrabbed = false;
				ApplyTheme(false);
				UpdateObjectSnap();
		}

		/// <summary>
		/// Hits a horizontal plane at the widget's height and accepts only points between
		/// objectRadius and objectRadius + ringWidth. With radius 1 and width 0.3, a point 1.2 away
		/// hits; 0.9 or 1.4 away misses.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDist = Mathf.Infinity)
		{
				hit = new RaycastHit();

				Plane plane = new Plane(Vector3.up, new Vector3(0f, transform.position.y, 0f));

				float dist;
				if (!plane.Raycast(ray, out dist) || dist > maxDist)
						return false;

				hit.point = ray.GetPoint(dist);
				hit.distance = dist;

				float sqrLength = (hit.point - transform.position).sqrMagnitude;

				if (sqrLength < objectRadius * objectRadius)
						return false;

				float collRadius = objectRadius + ringWidth;

				if (sqrLength > collRadius * collRadius)
						return false;

				return true;
		}
		
		/// <summary>
		/// Radius is half the horizontal diagonal, ignoring height: dimensions 2 by 1.5 give 1 and
		/// 0.75, so 1.25.
		/// </summary>
		public void UpdateObjectRadius(GameObject obj)
		{
				ObjectInfo info = obj.GetComponent<ObjectInfo>();
				float rad = 1f;

				if (info != null)
				{
						Vector3 dimensions = info.dimensions / 2f;
						dimensions.y = 0f;
						rad = dimensions.magnitude;
				}
				else 
				{
						Vector3 min, max;
						Utils.GetBBox(obj, out min, out max);

						Vector3 dimensions = (max - min) / 2f;
						dimensions.y = 0f;

						rad = dimensions.magnitude;
				}

				objectRadius = rad;
		}

		void UpdateObjectSnap()
		{
				if(_selectedObj != null)
				{
						ObjectInfo oi = _selectedObj.GetComponent<ObjectInfo>();
						if (oi != null)
						{
								oi.UpdateSnap(true, false, true);
						}
						
						CameraController.self.scaleWidget.UpdateOrigTransform(null);
						CameraController.self.scaleWidget.UpdateWidget();
				}
		}
		
		public void UpdateObjectRadius()
		{
				GameObject obj = CameraController.self.selectedObj;
				if (obj == null)
						return;
				UpdateObjectRadius(obj);
		}
		
		public void SetObjectToFollow(GameObject obj)
		{
				_selectedObj = obj;
		}

		//Follows the object along it's parent hierarchy and rotation.
		//This can cause the position to change
		public void FollowSelectedObject()
		{
				// In walk-through or aerial mode the followed object always tracks the current
				// selection.
				CameraController cc = CameraController.self;
				if (cc.walkThroughMode || cc.aerialMode)
				{
						_selectedObj = CameraController.self.selectedObj;
				}
				
				if (_selectedObj != null && gameObject.activeSelf)
				{
						var follow = _selectedObj;
						// While grabbed only the rotation is copied. Otherwise the position sits
						// just above the storey floor and, for ceiling objects, just below the
						// ceiling.
						if (!isGrabbed)
						{
								Vector3 followPosition = follow.transform.position;
								followPosition.y += yOffset+ 0.001f;


								Storey storey = CameraController.self.GetStorey(follow);

								if (storey != null)
								{
										float storeyPosition = storey.GetElevation();
										if (followPosition.y < storeyPosition)
										{
												followPosition.y = storeyPosition + 0.001f;
										}

										if (CameraController.IsOnCeiling(follow))
										{
												float ceilingPosition = storeyPosition + storey.GetCeilingHeight();
												if (followPosition.y > ceilingPosition - 0.001f)
												{
														followPosition.y = ceilingPosition - 0.001f;
												}
										}
								}
	
								transform.localPosition = followPosition;
						}
						transform.eulerAngles = follow.transform.eulerAngles;
				}
		}

		//Called at the end of update
		public void UpdateWidget()
		{
				// Scale equals the outer radius, so the shader radii are fractions of it. With rad
				// 1 and ringWidth 0.3: scale 1.3, min 0.769, max 1, and repeats
				// round((2.3π/0.3/6.65)/2)*2 = 4, always even and at least 2.
				float rad = objectRadius;

				float rw = rad + ringWidth;

				float scale = rw;

				transform.localScale = new Vector3(scale, scale, scale);
				material.SetFloat("_MinRadius", rad / scale);
				material.SetFloat("_MaxRadius", rw / scale);

				//The .5 at the end is because the material only repeats every half circle
				float repeats = Mathf.Round(((rad + rw) * Mathf.PI / ringWidth / arrowAspect) / 2f) * 2f;
				if (repeats < 2)
						repeats = 2;
				material.SetFloat("_NumRepeats", repeats);

				// Local scale is divided by the parent's, so the outer shadow's world radius is
				// outerWidth (1.45 in the example); radii become 0.897 and 1.
				float outerWidth = rw + shadowWidth;
				float outerScale = outerWidth / scale;
				outerShadow.localScale = new Vector3(outerScale, outerScale, outerScale);
				outerScale = outerWidth;

				outerMaterial.SetFloat("_MinRadius", rw / outerScale);
				outerMaterial.SetFloat("_MaxRadius", outerWidth / outerScale);

				// Inner shadow's world radius is rad; _MinRadius becomes 1 and _MaxRadius (rad -
				// shadowWidth)/rad, 0.85 in the example.
				float innerWidth = rad - shadowWidth;
				float innerScale = rad / scale;
				innerShadow.localScale = new Vector3(innerScale, innerScale, innerScale);

				innerScale = rad;

				innerMaterial.SetFloat("_MinRadius", rad / innerScale);
				innerMaterial.SetFloat("_MaxRadius", innerWidth / innerScale);
				
				// While grabbed, the active scale widget is refreshed every frame to follow the
				// rotation.
				if (isGrabbed)
				{
						ScaleWidget sw = CameraController.self.scaleWidget;
						if (sw.gameObject.activeSelf)
						{
								sw.UpdateOrigTransform(null);
								sw.UpdateWidget();
						}
				}
		}

		void LateUpdate()
		{
				if (!gameObject.activeSelf)
						return;

				FollowSelectedObject();
				UpdateWidget();
		}
}
