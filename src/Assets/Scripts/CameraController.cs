/*
 * Moves the camera every frame from input. The scroll wheel changes its height and the horizontal
 * and vertical axes pan it over the ground plane, and both stay inside fixed bounds.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private Vector3 origin;
    private Vector3 difference;
    private Vector3 resetCamera;

    private bool drag = false;

    private void Start()
    {
        resetCamera = transform.position;
    }

    private void Update()
    {
        UpdateZoom();
        UpdateMovement();
    }


    private void UpdateZoom()
    {
        // Scrolling up (positive delta) lowers the camera, and the height stays between 2 and 20.
        Vector3 newPos = transform.position + new Vector3(0, -Input.mouseScrollDelta.y * Time.deltaTime * 100, 0);

        newPos.y = Mathf.Clamp(newPos.y, 2, 20);

        transform.position = newPos;
    }

    private void UpdateMovement()
    { 
        // Pans at up to 10 units per second, with x held to -1..18 and z held to -1..15.
        Vector3 newPos = transform.position + new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")) * Time.deltaTime * 10;
        newPos.x = Mathf.Clamp(newPos.x, -1, 18);
        newPos.z = Mathf.Clamp(newPos.z, -1, 15);

        transform.position = newPos;
    }
}
