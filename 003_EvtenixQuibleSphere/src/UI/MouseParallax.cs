using UnityEngine;

namespace Evtenix.QuibleSphere.UI
{
	public class MouseParallax : MonoBehaviour
	{
		[SerializeField]
		private float moveModifier = 1;
		[SerializeField]
		private RectTransform rect = null;

		private Camera cam;
		private Vector3 startPosition;

		private void Start()
		{
			cam = Camera.main;
			startPosition = rect.anchoredPosition;
		}

		private void Update()
		{
			// Shifting by 0.5 puts the viewport origin at the screen centre, so the offset runs
			// from -0.5 to 0.5 on each axis.
			Vector3 pos = cam.ScreenToViewportPoint(Input.mousePosition) - new Vector3(0.5f, 0.5f);
			pos.z = 0;

			// The largest shift is half of moveModifier in each direction, around the anchored
			// position saved in Start.
			rect.anchoredPosition = new Vector2(startPosition.x + pos.x * moveModifier, startPosition.y + pos.y * moveModifier);
		}
	}
}
