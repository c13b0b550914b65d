/*
 * Each physics step, casts a ray from the mouse to find the hexagon under it, raises that hexagon
 * and lowers the one before it. When the hovered tile is White, its neighbour slots are shown. The
 * shown group stays open while the cursor moves among that tile and its slots, and closes once the
 * cursor leaves them or hits no hexagon. A left click calls Modify on the hovered tile, and a
 * right click tries to remove it.
 */
using UnityEngine;
using System.Linq;

public class MapBuilderController : MonoBehaviour
{
    [SerializeField] private Camera playerCamera;

    private BuilderHexagon currentHex;
    /// <summary>
    /// The array from the last successful Expand: the owning tile first, then its slots.
    /// </summary>
    private GameObject[] currentExpands;

    private void FixedUpdate()
    {
        RaycastHit hit;
        
        if (Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out hit))
        {
            if (hit.transform.GetComponent<BuilderHexagon>() != null)
            {
                if (hit.transform.GetComponent<BuilderHexagon>() != currentHex)
                {
                    if (currentHex != null) currentHex.Lower();
                    // Moving onto the owner or one of its slots keeps the group open; element 0 is
                    // the owner, and Unexpand has to be called on the owner.
                    if (currentExpands != null && !currentExpands.Contains(hit.transform.gameObject))
                    {
                        currentExpands[0].GetComponent<BuilderHexagon>().Unexpand();
                        currentExpands = null;
                    }

                    currentHex = hit.transform.GetComponent<BuilderHexagon>();
                    currentHex.Rise();

                    // Grey and Magic tiles return null, so the open group is kept.
                    currentExpands = currentHex.Expand() ?? currentExpands;
                }
            }
            else
            {
                ClearCurrentData();
            }
        }
        else
        {
            ClearCurrentData();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Mouse0) && currentHex != null) currentHex.Modify();
        if (Input.GetKeyDown(KeyCode.Mouse1) && currentHex != null)
            if (currentHex.Remove())
                currentExpands = null;
    }

    /// <summary>
    /// Runs whenever the ray misses or hits something that is not a hexagon.
    /// </summary>
    private void ClearCurrentData()
    {
        if (currentHex != null) {
            currentHex.Lower();
            currentHex = null;
        }

        if (currentExpands != null) {
            currentExpands[0].GetComponent<BuilderHexagon>().Unexpand();
            currentExpands = null;
        }
    }

    private void UpdateControls()
    {

    }
}
