/*
 * Holds a route node index, an Id limited to 0–10 in the inspector, and a BarricadeSideType.
 */
using UnityEngine;

public class RouteSplineBarricadeNode : MonoBehaviour
{
    public int Node;
    [Range(0,10)]
    public int Id;
    public BarricadeSideType Side;
}
