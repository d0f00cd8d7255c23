// Stand-in for the third-party Quick Outline component (draws an outline around a selected
// object's mesh): here it only holds its colour and width.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public Color OutlineColor = Color.white;
    public float OutlineWidth = 2f;
}
