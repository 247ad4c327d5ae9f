/*
 * Friend map marker; SetTexture shows a loaded profile picture on its placeholder.
 */
using UnityEngine;

public class MetaMapFriendIndicator : MonoBehaviour
{
    public GameObject picPlaceholder;
    public tk2dTextMesh text;

    public void SetTexture(Texture texture)
    {
        picPlaceholder.GetComponent<Renderer>().material.mainTexture = texture;
    }
}
