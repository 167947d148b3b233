/*
 * Keeps this object 11 units along the main camera's ray through the mouse pointer.
 */
using UnityEngine;

public class MouseFollow : MonoBehaviour
{

    private void Update()
    {
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        transform.position = ray.GetPoint(11f);
    }
}
