/*
 * Base popup that shows or hides a separate target object rather than itself.
 */
using UnityEngine;

public class PopUp : MonoBehaviour
{
    [SerializeField] private GameObject target;

    public void Open() => target.SetActive(true);
    public void Close() => target.SetActive(false);
}
