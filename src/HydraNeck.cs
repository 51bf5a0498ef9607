/*
 * Builds one hydra neck as a chain of nodes laid out straight along the root's forward axis, 18
 * units long in all. Each node after the root is pushed around a circle in the plane given by the
 * caller. A 12-sided cylinder mesh is regenerated along the spline path each fixed update.
 * Initiate must run first: it creates the shape, detaches the mesh object, and sets the segment
 * length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HydraNeckNode
{
  public Transform NodeTrans;
  [HideInInspector]
  public Vector3 BasePos;
  [HideInInspector]
  public Vector3 Pos;
  /// <summary>
  /// Fraction of a full turn added to the caller's circular time, which offsets this node's place
  /// on its circle.
  /// </summary>
  public float CircularMotionOffset;
  public float CircularRadiusMultiplier = 1f;
}

public class HydraNeck : MonoBehaviour
{
  [SerializeField]
  private MeshFilter MeshFilter;
  [SerializeField]
  private MeshRenderer Renderer;
  [SerializeField]
  private SplinePath NeckPath;
  [SerializeField]
  private List<HydraNeckNode> NeckNodeList;
  private const float CircularRadiusBase = 2f;
  private const float OverallNeckLength = 18f;

  private Extrusion.CylinderEXS Shape { get; set; }

  private float NeckSegmentLength { get; set; }

  /// <summary>
  /// Moves the mesh object to the world root at the origin with no rotation. The segment length
  /// splits 18 across the gaps between nodes: 7 nodes give 3 each.
  /// </summary>
  public void Initiate(RunnerStage runnerStage)
  {
    this.Shape = new Extrusion.CylinderEXS();
    this.Shape.CylinderSetup(12);
    this.Shape.TextureMode = Extrusion.TextureMode.StretchedDistance;
    this.Shape.TextureScale = 3f;
    this.MeshFilter.transform.SetParent((Transform) null);
    this.MeshFilter.transform.position = Vector3.zero;
    this.MeshFilter.transform.localEulerAngles = Vector3.zero;
    this.NeckSegmentLength = 18f / (float) (this.NeckNodeList.Count - 1);
  }

  public void UpdateFixed(float circularTime, Vector3 circularUp, Vector3 circularRight)
  {
    this.NeckPath.CalculatePath();
    // The mesh is rebuilt from the path before this call moves the node transforms.
    Mesh mesh = this.Shape.GenerateMesh(this.NeckPath.Nodes, true, this.transform.forward);
    this.MeshFilter.mesh = mesh;
    Vector3 forward = this.transform.forward;
    int nodeIndex = 0;
    foreach (HydraNeckNode neckNode in this.NeckNodeList)
    {
      if (nodeIndex > 0)
      {
        // Node n sits n segment lengths along forward from the neck root; node 0 stays on the root
        // itself.
        neckNode.BasePos = this.transform.position + forward * this.NeckSegmentLength * (float) nodeIndex;
        float phase = circularTime + neckNode.CircularMotionOffset;
        // Wraps the phase into [0,1): a time of 0.9 plus an offset of 0.3 gives 0.2, which is 72°.
        while (phase >= 1.0)
          --phase;
        Vector2 pointAroundCircle = Calculations.GetPointAroundCircle(2f * neckNode.CircularRadiusMultiplier, phase * 360f);
        neckNode.Pos = neckNode.BasePos + circularRight * pointAroundCircle.x + circularUp * pointAroundCircle.y;
      }
      else
        neckNode.Pos = this.transform.position;
      neckNode.NodeTrans.transform.position = neckNode.Pos;
      ++nodeIndex;
    }
  }
}
