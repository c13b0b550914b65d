/*
 * An editor camera rig. The Horizontal and Vertical input axes pan it over the map, the scroll
 * wheel raises and lowers it, and two text fields set the field of view and the downward tilt.
 * Input is read in Update and applied in FixedUpdate. SwitchCamera hides this rig and shows the
 * other camera object.
 */
using UnityEngine;
using TMPro;

public class MapBuilderCamera : MonoBehaviour
{
    [SerializeField] private float movementSpeed;
    private Vector3 input;

    [Header("References")]
    [SerializeField] private Camera editorCamera;
    [SerializeField] private GameObject otherCamera;

    [SerializeField] private TMP_InputField fovInput;
    [SerializeField] private TMP_InputField rotationInput;

    private void Update()
    {
        input = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        // Y axis is height so no movement should be done
        float zoom = Input.mouseScrollDelta.y;

        // Scrolling up lowers the camera toward the map by one unit per scroll notch.
        if (zoom != 0) transform.position = new Vector3(transform.position.x, transform.position.y - zoom, transform.position.z);
    }

    private void FixedUpdate()
    {
        // The input vector is added in world X and Z, so panning does not follow the camera's
        // rotation.
        transform.position += input * movementSpeed * Time.deltaTime;
    }

    public void ChangeFOV()
    {
        try
        {
            float newVal = float.Parse(fovInput.text);

            editorCamera.fieldOfView = newVal;
        }
        catch
        {
            // An unparsable entry puts the current field of view back into the field.
            fovInput.text = editorCamera.fieldOfView.ToString();
        }
    }

    public void ChangeRotation()
    {
        try
        {
            float newVal = float.Parse(rotationInput.text);

            transform.rotation = Quaternion.Euler(newVal, 0, 0);
        }
        catch
        {
            // An unparsable entry falls back to a 70 degree tilt in both the field and the
            // transform.
            rotationInput.text = "70";
            transform.rotation = Quaternion.Euler(70, 0, 0);
        }
    }

    public void SwitchCamera()
    {
        gameObject.SetActive(false);
        otherCamera.SetActive(true);
    }
}
