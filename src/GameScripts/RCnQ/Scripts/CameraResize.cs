/*
 * Forces the camera's aspect ratio to the one given by the reference resolution, for example
 * 1080x1920 gives 0.5625, whatever the screen size.
 */
using UnityEngine;

public class CameraResize : MonoBehaviour 
{
    public Vector2 referenceResoulation;

	// Use this for initialization
	void Start () 
    {
        Camera cam = GetComponent<Camera>();
        cam.aspect = referenceResoulation.x/referenceResoulation.y;
	}
}
