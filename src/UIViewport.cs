/*
 * Each LateUpdate, fits this camera's viewport to the screen rectangle between two world anchors
 * as seen by a source camera. The rect is in normalized screen units, and the orthographic size
 * scales with its height. An inactive top-left anchor disables the camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1.0f;

    Camera mCam;

    void Start()
    {
        mCam = GetComponent<Camera>();
        // Falls back to the main camera when no source camera is set.
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            if (topLeft.gameObject.activeInHierarchy)
            {
                Vector3 topLeftPos = sourceCamera.WorldToScreenPoint(topLeft.position);
                Vector3 bottomRightPos = sourceCamera.WorldToScreenPoint(bottomRight.position);

                // Screen y grows upward, so the bottom-right point gives the rect's y origin and
                // the height is top minus bottom.
                Rect rect = new Rect(
                    topLeftPos.x / Screen.width,
                    bottomRightPos.y / Screen.height,
                    (bottomRightPos.x - topLeftPos.x) / Screen.width,
                    (topLeftPos.y - bottomRightPos.y) / Screen.height);

                // Example: an anchor box half the screen tall, with fullSize 1, gives an
                // orthographic size of 0.5.
                float size = fullSize * rect.height;

                // Assigned only when the value differs, so camera properties are not rewritten
                // every frame.
                if (rect != mCam.rect) mCam.rect = rect;
                if (mCam.orthographicSize != size) mCam.orthographicSize = size;
                mCam.enabled = true;
            }
            else mCam.enabled = false;
        }
    }
}
