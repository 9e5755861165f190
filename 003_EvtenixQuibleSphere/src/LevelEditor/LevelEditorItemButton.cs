using Evtenix.HertzLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Attached to an item button.
	/// </summary>
    internal class LevelEditorItemButton : MonoBehaviour, IUpdate, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private TextMeshProUGUI m_ItemName;
		[SerializeField]
		private RawImage m_ItemIcon;
		[SerializeField]
		private Vector2Int m_PreviewIconSize = new Vector2Int(256, 256);
		private int m_PreviewLayer;
		private ObjectData m_Object;
		private Camera m_PreviewCamera;
		private float m_CameraRotateSpeed = 50f;
		private bool m_DoSpin;
		private GameObject m_Instance;
		private Quaternion m_CameraRotation;
		private Texture2D m_PreviewImage;
		private RenderTexture m_RenderTexture;
		/// <summary>
		/// Gets RenderTexture for this specific item
		/// </summary>
		private RenderTexture ThisRenderTexture
		{
			get
			{
				if (m_RenderTexture == null)
				{
					// The texture is created once and kept; Release only frees its GPU memory, so
					// later renders reuse the same object at the inspector size.
					m_RenderTexture = new RenderTexture(m_PreviewIconSize.x, m_PreviewIconSize.y, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
					{
						autoGenerateMips = false,
						useMipMap = false
					}; //Create the texture with no mipmaps
				}
				return m_RenderTexture;
			}
		}

		/// <summary>
		/// Init the item
		/// </summary>
		public void Init(ObjectData data, Camera previewCamera, Quaternion cameraPreviewAngle, int previewLayer)
		{
			m_PreviewLayer = previewLayer;
			m_Object = data;
			m_PreviewCamera = previewCamera;
			m_CameraRotation = cameraPreviewAngle;
			m_ItemName.text = data.ObjectName;
			
			//Create the preview image and use it as the default image
			m_PreviewImage = new Texture2D(m_PreviewIconSize.x, m_PreviewIconSize.y);
			// A prefab with no Renderer leaves the icon without a texture rather than showing a
			// blank white one.
			if (!SetupAndRenderPreview(m_PreviewImage))
			{
				Destroy(m_PreviewImage);
				m_PreviewImage = null;
			}
			m_ItemIcon.texture = m_PreviewImage;
		}

        private void OnEnable()
        {
			UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
			UpdateManager.RemoveUpdate(this);
        }

        /// <summary>
        /// Spins the camera and calls RenderPreview while the mouse hovers the item.
        /// </summary>
        public void GameUpdate()
		{
			if (m_DoSpin)
			{
				// The instance is centred on the origin, so orbiting the world origin keeps the
				// object in view.
				m_PreviewCamera.transform.RotateAround(Vector3.zero, Vector3.up, m_CameraRotateSpeed * Time.deltaTime);
				RenderPreview();
			}
		}

		/// <summary>
		/// Renders the preview
		/// </summary>
		private void RenderPreview()
		{
			RenderTexture.active = ThisRenderTexture;
			// The instance is only active during its own render, so hidden preview objects never
			// show up in other cameras or other buttons' previews.
			m_Instance.SetActive(true);
			m_PreviewCamera.Render();
			m_Instance.SetActive(false);
		}

		private void SetLayers(GameObject go, int layer)
		{
			Transform[] transforms = go.GetComponentsInChildren<Transform>(true);

			foreach (Transform item in transforms)
			{
				item.gameObject.layer = layer;
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Each hover spawns a fresh instance, which OnPointerExit destroys; the spin starts
			// only if one was spawned.
			if (!SetupPreviewRender())
			{
				return;
			}
			m_ItemIcon.texture = ThisRenderTexture;
			m_DoSpin = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Guards against an exit without a successful enter, when there is no instance to
			// render or destroy.
			if (!m_DoSpin)
			{
				return;
			}

			m_DoSpin = false;
			// Keeps the angle the spin stopped at, so the next hover and the static icon continue
			// from there.
			m_CameraRotation = m_PreviewCamera.transform.localRotation;

			RenderPreview();
			//Render the image onto the texture
			m_PreviewImage.ReadPixels(new Rect(0, 0, ThisRenderTexture.width, ThisRenderTexture.height), 0, 0);
			//Apply it so the texture can be rendered
			m_PreviewImage.Apply();
			m_ItemIcon.texture = m_PreviewImage;
			RenderTexture.active = null; //Added to revert changes to RenderTexture.active

			ThisRenderTexture.DiscardContents();
			ThisRenderTexture.Release();
			Destroy(m_Instance); // cleanup our instantiated renderer gameobject

		}

		/// <summary>
		/// Renders and takes a snapshot of the preview model
		/// </summary>
		private bool SetupAndRenderPreview(Texture2D texture)
		{
			if (!SetupPreviewRender())
			{
				return false;
			}

			RenderPreview();

			//Render the image onto the texture
			texture.ReadPixels(new Rect(0, 0, ThisRenderTexture.width, ThisRenderTexture.height), 0, 0);
			//Apply it so the texture can be rendered
			texture.Apply();


			RenderTexture.active = null; //Added to revert changes to RenderTexture.active

			ThisRenderTexture.DiscardContents();
			ThisRenderTexture.Release();
			Destroy(m_Instance); // cleanup our instantiated renderer gameobject

			return true;
		}

		/// <summary>
		/// Sets up the preview render
		/// </summary>
		private bool SetupPreviewRender()
		{
			// Without a Renderer there are no bounds to centre or frame, so nothing is spawned.
			if (m_Object.Prefab.GetComponentInChildren<Renderer>() == null)
			{
				return false;
			}

			//Spawn the item
			m_Instance = Instantiate(m_Object.Prefab, Vector3.zero, Quaternion.identity);

			// Scripts on the copy are switched off so gameplay logic does not run on a preview
			// object.
			MonoBehaviour[] scripts = m_Instance.GetComponentsInChildren<MonoBehaviour>();

			if (scripts.Length > 0)
			{
				//If the instance has any custom scripts, disable them so they don't run.
				for (int i = 0; i < scripts.Length; i++)
				{
					scripts[i].enabled = false;
				}
			}

			Renderer renderer = m_Instance.GetComponentInChildren<Renderer>();
			// Moves the visual centre to the origin, which the camera orbits and aims at.
			m_Instance.transform.position = -renderer.bounds.center;
			SetLayers(m_Instance, m_PreviewLayer);

			//Set up the camera
			m_PreviewCamera.transform.localRotation = m_CameraRotation;

			//Prepare the camera to fit the item properly
			PrepareCamera(m_PreviewCamera, m_Instance, m_PreviewIconSize.x, m_PreviewIconSize.y);
			m_PreviewCamera.targetTexture = ThisRenderTexture;
			return true;
		}

		/// <summary>
		/// Prepares the camera so it sees the item correctly
		/// </summary>
		private bool PrepareCamera(Camera cam, GameObject target, int width, int height)
		{
			if (target == null)
			{
				return false;
			}

			Bounds bounds;

			MeshFilter mesh = target.GetComponentInChildren<MeshFilter>();
			if (mesh != null && mesh.sharedMesh != null)
			{
				bounds = new Bounds(mesh.sharedMesh.bounds.center, Vector3.Scale(mesh.sharedMesh.bounds.size, mesh.transform.lossyScale));
			}
			else
			{
				Renderer renderer = target.GetComponentInChildren<Renderer>();

				if (renderer == null)
				{
					return false;
				}

				bounds = renderer.bounds;
			}

			float dist = CalcMinDistanceToBounds(cam, bounds);

			// The camera sits on its own backward axis through the origin, with 4 units of margin
			// past the fitted distance.
			cam.transform.position = cam.transform.forward * -(4f + dist);

			return true;
		}

		/// <summary>
		/// Calculates the distance
		/// </summary>
		private float CalcMinDistanceToBounds(Camera cam, Bounds bounds)
		{
			// Half the largest extent over tan(half FOV): a 2-unit object with a 60 degree FOV
			// gives 1 / 0.577, about 1.73.
			return (Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) * 0.5f) /
				   Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		}
	}
}
