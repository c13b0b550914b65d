/*
 * Exposes an Inspector-assigned array of fields through a getter-only property.
 */
using UnityEngine;

public class SinglePlayer : MonoBehaviour
{
    [SerializeField] Field[] empire;

    public Field[] Empire { get { return empire; } }

}
