/*
 * Lets the player pick a field to attack. On non-handheld devices, a raycast from the mouse raises
 * the hovered attackable field, and a click attacks it. On handheld devices, a touch that begins
 * over an attackable object attacks at once. Enabling the component marks every field from the
 * game manager as attackable and caches them. One attack clears that flag on all of them and
 * disables the component, so it must be enabled again for the next pick.
 */
using System.Collections.Generic;
using UnityEngine;

public class FieldSelector : MonoBehaviour
{
    [Header("Player Components")]
    [SerializeField] Camera playerCamera;
    [SerializeField] SinglePlayer player;
    [Header("Managers")]
    [Space]
    [SerializeField] SingleplayerGameManager gameManager;
    [Space]
    [SerializeField] Field field1;

    /// <summary>
    /// The field currently raised under the cursor, or null when nothing is highlighted; only an
    /// attackable field is assigned here.
    /// </summary>
    Field currentField;
    Field[] attackableFields;

    private void OnEnable()
    {
        List<Field> fields = new List<Field>();

        foreach (Field field in gameManager.fields)
        {
            field.Attackable = true;
            fields.Add(field);
        }

        attackableFields = fields.ToArray();
    }



    private void FixedUpdate()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            return;
        }

        if(Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            if (hit.transform.GetComponent<Field>() != null)
            {
                // React only when the hovered field changes, so Rise and Lower run once per change
                // rather than on every physics step.
                if(hit.transform.GetComponent<Field>() != currentField)
                {
                    // Lowering happens before the attackable check, so moving onto a
                    // non-attackable field still drops the previous highlight.
                    if(currentField != null)
                    {
                        currentField.Lower();
                    }
                    if (hit.transform.GetComponent<Field>().Attackable)
                    {
                        currentField = hit.transform.GetComponent<Field>();
                        currentField.Rise();
                    }
                }
            }
            else
            {
                // The ray hit something that is not a field, so the highlight is cleared the same
                // way as when nothing is hit.
                if(currentField != null)
                {
                    currentField.Lower();
                    currentField = null;
                }
            }
           
        }       
        else
        {
            if (currentField != null)
            {
                currentField.Lower();
                currentField = null;
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            if (currentField != null)
            {
                if (SystemInfo.deviceType != DeviceType.Handheld)
                {
                    // Lower first, because disabling the component stops FixedUpdate and would
                    // otherwise leave the chosen field raised.
                    currentField.Lower();
                    AttackField();
                    gameManager.AttackField(currentField);
                }
            }
        }

        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began && SystemInfo.deviceType == DeviceType.Handheld)
            {
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(playerCamera.ScreenPointToRay(Input.GetTouch(0).position), out hit)
                    && hit.transform.GetComponent<Hexagon>() != null && hit.transform.GetComponent<Hexagon>().Attackable)
                {
                    AttackField();
                    gameManager.AttackField(hit.transform.GetComponent<Field>());
                }
            }
        }
    }

    /// <summary>
    /// Stops hover, click and touch handling until OnEnable runs again, which also restores the
    /// attackable flags.
    /// </summary>
    private void AttackField()
    {
        enabled = false;
        foreach(Field field in attackableFields)
        {
            field.Attackable = false;
        }
    }
}
