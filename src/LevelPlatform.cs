/*
 * Reveals a platform by moving it and every descendant onto layer 11 through a recursive,
 * depth-first walk of its children.
 */
using UnityEngine;

public class LevelPlatform : MonoBehaviour
{
    public int PlatformNumber;

    public void Show()
    {
        SetLayer(gameObject, 11);
    }
    public static void SetLayer(GameObject currentGameObject, int layerId)
    {
        currentGameObject.layer = layerId;
        for (var i = 0; i < currentGameObject.transform.childCount; i++)
        {
            SetLayer(currentGameObject.transform.GetChild(i).gameObject, layerId);
        }
    }
}
