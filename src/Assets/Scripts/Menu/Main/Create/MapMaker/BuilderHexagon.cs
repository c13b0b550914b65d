/*
 * A hexagon tile in the map editor. It rises and lowers under the cursor, can show its six
 * surrounding placement slots, and changes state when clicked. Grey tiles are empty placement
 * slots; White and Magic tiles are placed ones, and Magic also shows a question mark. On enable, a
 * White tile hides any tile overlapping it, and a Grey slot hides itself when a non-Grey tile sits
 * on it, so slots do not appear over placed tiles. Clicking a Grey slot spawns a new hexagon
 * prefab at that spot, gives it the slot's grid coordinates and registers it with
 * MapBuilderManager, which keeps the list that is saved.
 */
using System.Linq;
using UnityEngine;

public class BuilderHexagon : MonoBehaviour
{
    /// <summary>
    /// Grid column and row in an offset hex layout; SetNeighbours derives every neighbour slot's
    /// coordinates from this.
    /// </summary>
    [SerializeField] public Vector2 coordinates;

    /// <summary>
    /// Lower and upper height bounds for the hover animation in Lower and Rise.
    /// </summary>
    [SerializeField] private float minY;
    [SerializeField] private float maxY;

    [SerializeField] public State state;
    public enum State
    {
        Grey,
        White,
        Magic
    }

    [Header("References")]
    [SerializeField] private GameObject[] expands;
    [SerializeField] private GameObject questionMark;

    private MapBuilderManager mapBuilderManager;

    private void Start()
    {
        // Found by tag in Start, so Remove and AddHexagon only work once Start has run.
        mapBuilderManager = GameObject.FindGameObjectWithTag("MapBuilderManager").GetComponent<MapBuilderManager>();
    }

    private void OnEnable()
    {
        if (state == State.White) RemoveGreys();
        else if (state == State.Grey) RemoveIfWhites();
    }

    private void RemoveGreys()
    {
        // A 0.2 radius reaches only colliders at almost the same position, that is tiles
        // overlapping this one; this tile's own collider is skipped below.
        Collider[] nearby = Physics.OverlapSphere(transform.position, 0.2f);

        foreach (Collider hit in nearby) {
            if (hit != GetComponent<Collider>())
                hit.gameObject.SetActive(false);
        }
    }

    private void RemoveIfWhites()
    {
        Collider[] nearby = Physics.OverlapSphere(transform.position, 0.2f);

        foreach (Collider hit in nearby) {
            // The sphere also returns this slot's own Grey collider, so the slot only hides when
            // another tile at the same spot is White or Magic.
            if (hit.GetComponent<BuilderHexagon>().state != State.Grey) {
                gameObject.SetActive(false);
                return;
            }
        }
    }

    public void Rise()
    {
        // Rise and Lower re-schedule themselves through Invoke, so the opposite loop is cancelled
        // first to keep the two from running at once when the cursor moves quickly.
        CancelInvoke("Lower");

        if (transform.position.y < maxY) {
            // Moves 0.1 units about every 16 ms; a step can pass maxY, and the next call then
            // takes the else branch and snaps the tile back to maxY.
            transform.position += new Vector3(0, 0.1f, 0);
            Invoke("Rise", 0.016f);
        } else {
            transform.position = new Vector3(transform.position.x, maxY, transform.position.z);
        }
    }

    public void Lower()
    {
        CancelInvoke("Rise");
        
        if (transform.position.y > minY) {
            transform.position -= new Vector3(0, 0.1f, 0);
            Invoke("Lower", 0.016f);
        } else {
            transform.position = new Vector3(transform.position.x, minY, transform.position.z);
        }
    }

    public GameObject[] Expand()
    {
        if (state == State.White) {
            foreach (GameObject expand in expands) {
                expand.SetActive(true);
            }

            // Returns this tile first, then its slots; MapBuilderController calls Unexpand on
            // element 0 and uses Contains to tell whether the cursor is still inside this group.
            return new GameObject[] { gameObject }.Concat(expands).ToArray();
        }

        // Grey and Magic tiles return null, and the controller then keeps its previous group.
        return null;
    }

    public void Unexpand()
    {
        if (state == State.White) {
            foreach (GameObject expand in expands) {
                expand.SetActive(false);
            }
        }
    }

    public bool Remove()
    {
        // The component sits on the prefab's MAIN child, so the whole parent is destroyed; the
        // manager refuses when only one tile is left, so the last tile stays.
        if (state != State.Grey && mapBuilderManager.RemoveHexagon(transform.parent.gameObject)) {
            Destroy(transform.parent.gameObject);
            return true;
        }

        return false;
    }

    public void Modify()
    {
        switch (state)
        {
            case State.Grey:
                AddHexagon();
                break;

            case State.White:
                MakeMagic();
                break;

            case State.Magic:
                MakeWhite();
                break;
        }
    }

    private void AddHexagon()
    {
        Vector3 position = new Vector3(transform.position.x, 0, transform.position.z);
        // Height is set to 0 so the new tile starts at ground level, however high this slot has
        // risen.
        GameObject instHex = Instantiate(Resources.Load<GameObject>("Map Builder/Hexagon"), position, Quaternion.identity);

        instHex.transform.Find("MAIN").GetComponent<BuilderHexagon>().coordinates = coordinates;
        // Coordinates have to be set before SetNeighbours, because the neighbour coordinates are
        // computed from them.
        instHex.transform.Find("MAIN").GetComponent<BuilderHexagon>().SetNeighbours();

        mapBuilderManager.AddHexagon(instHex);

        // The slot hides itself because the new tile now occupies its spot.
        gameObject.SetActive(false);
    }

    private void MakeMagic()
    {
        questionMark.SetActive(true);
        state = State.Magic;
    }

    private void MakeWhite()
    {
        questionMark.SetActive(false);
        state = State.White;
    }

    /// <summary>
    /// Odd rows sit half a tile to the left, as in MapBuilderManager.SpawnHexagon, so the diagonal
    /// neighbours depend on row parity. From (3,2), an even row, the tiles above are (3,3) and
    /// (4,3). From (3,3), an odd row, they are (2,4) and (3,4). A negative odd row gives -1 here
    /// and also takes the odd branch.
    /// </summary>
    public void SetNeighbours()
    {
        expands[2].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x - 1, coordinates.y);
        expands[3].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x + 1, coordinates.y);

        if (coordinates.y % 2 == 0)
        {
            expands[0].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x, coordinates.y + 1);
            expands[1].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x + 1, coordinates.y + 1);

            expands[4].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x, coordinates.y - 1);
            expands[5].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x + 1, coordinates.y - 1);
        }
        else
        {
            expands[0].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x - 1, coordinates.y + 1);
            expands[1].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x, coordinates.y + 1);

            expands[4].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x - 1, coordinates.y - 1);
            expands[5].GetComponent<BuilderHexagon>().coordinates = new Vector2(coordinates.x, coordinates.y - 1);
        }
    }
}
