/*
 * Builds a flame cone from mesh extrusions along a chain of bones. Start finds the Stage, and
 * SetupFlamethrower creates six nested bones along local Z, hands the root to DynamicBone and
 * prepares each mesh data entry. Each late update, UpdateFunction samples a Catmull-Rom spline
 * through the bones, computes a rotation and a radius for each node, and regenerates every mesh. A
 * separate routine scrolls the texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlamethrowerOld : MonoBehaviour
{
    [SerializeField]
    private FlamethrowerMeshData[] FlamethrowerMeshDataArray;
    [SerializeField]
    private DynamicBone DynamicBone;
    [SerializeField]
    private ParticleSystem FlamePTFX;

    private const int BetweenNodeCount = 2;

    private Stage Stage { get; set; }

    private Transform[] BoneArray { get; set; }
    private int NodeTotal { get; set; }
    private Vector3[] PointArray { get; set; }
    private float[] RadiusArray { get; set; }
    private Quaternion[] RotationArray { get; set; }



    // Use this for initialization
    void Start()
    {
        Stage = GameObject.FindGameObjectWithTag("GameController").GetComponent<Stage>();

        SetupFlamethrower();
    }
    private void SetupFlamethrower()
    {
        int baseNodeCount = 6;
        // Six bone points plus two in-between points in each of the five gaps: 6 × 3 − 2 = 16
        // nodes.
        NodeTotal = baseNodeCount * (BetweenNodeCount + 1) - BetweenNodeCount;

        PointArray = new Vector3[NodeTotal];
        RadiusArray = new float[NodeTotal];
        RotationArray = new Quaternion[NodeTotal];

        float length = 8;
        // Bone i sits at ease-in(0.2 × i) × 8 along Z, so the bones bunch near the nozzle and
        // spread out toward the 8-unit tip.
        float nodeSpacing = 1.0f / (baseNodeCount - 1);

        BoneArray = new Transform[baseNodeCount];
        for (int i = 0; i < baseNodeCount; i++)
        {
            GameObject boneObj = new GameObject("Bone " + i.ToString());
            boneObj.transform.SetParent(transform);

            float t = Calculations.GetEaseValue(i * nodeSpacing, EaseType.EaseInSine) * length;
            boneObj.transform.localPosition = new Vector3(0, 0, t);

            BoneArray[i] = boneObj.transform;
            if (i > 0)
            {
                // Each bone after the first is parented to the previous one, forming the chain
                // DynamicBone moves.
                boneObj.transform.SetParent(BoneArray[i - 1]);
            }
        }
        DynamicBone.m_Root = BoneArray[0];

        foreach (FlamethrowerMeshData m in FlamethrowerMeshDataArray)
        {
            m.Initiate();
        }

        StartCoroutine(RoutineUpdate());
        StartCoroutine(RoutineUpdateTexture());

        // LateUpdater runs UpdateFunction in the late update phase, so the mesh is rebuilt there
        // each frame.
        gameObject.AddComponent<LateUpdater>().LateUpdateFunction = UpdateFunction;
    }

    private IEnumerator RoutineUpdate()
    {
        while (true)
        {
            yield return null;
        }
    }
    private void UpdateFunction()
    {
        float totalDistance = 0;
        int totalNodeCount = 2;
        IEnumerable<Vector3> e = Interpolate.NewCatmullRom(BoneArray, totalNodeCount, false);

        List<float> distanceCurrentList = new List<float>();
        List<float> distanceTotalList = new List<float>();

        Vector3 prevBoneNode = BoneArray[0].transform.position;
        float distance = 0;
        int NodeCountCurrent = 0;
        // Points are written into PointArray by index, so the spline must produce no more than
        // NodeTotal points.
        foreach (Vector3 v in e)
        {
            PointArray[NodeCountCurrent] = v;

            float d = Vector3.Distance(prevBoneNode, v);
            distanceCurrentList.Add(d);
            distance += d;
            distanceTotalList.Add(distance);

            prevBoneNode = v;

            NodeCountCurrent++;
        }



        float minRadius = 0.08f;
        float maxRadius = 1.3f;
        float distanceBetweenNodeRatio = 1.0f / (NodeTotal - 1);
        Quaternion nodeRotation = Quaternion.identity;


        for (int i = 0; i < NodeTotal; i++)
        {
            // The last node has no next point, so it reuses the previous node's rotation.
            if (i < NodeTotal - 1)
            {
                Vector3 dir = Calculations.GetDirBetween2Vectors(PointArray[i], PointArray[i + 1]);
                Vector3 up = Quaternion.AngleAxis(-90, transform.right) * dir;
                nodeRotation = Quaternion.LookRotation(dir, up);
            }
            RotationArray[i] = nodeRotation;

            // Node i uses the fraction i/15, so the radius eases from 0.08 at the nozzle to 1.3 at
            // the tip.
            float easeValue = Calculations.GetEaseValue(i * distanceBetweenNodeRatio, EaseType.EaseInOutSine);
            RadiusArray[i] = Mathf.Lerp(minRadius, maxRadius, easeValue);
        }


        foreach (FlamethrowerMeshData fd in FlamethrowerMeshDataArray)
        {
            List<SplineNode> sNL = new List<SplineNode>();
            // NodeCutOff shortens this mesh by dropping nodes from its end.
            for (int i = 0; i < NodeTotal - fd.NodeCutOff; i++)
            {
                SplineNode sN = new SplineNode(i, PointArray[i], RotationArray[i], RadiusArray[i] * fd.RadiusMultiplier, distanceCurrentList[i], distanceTotalList[i], totalDistance, totalDistance);
                sNL.Add(sN);
            }
            fd.MeshFilter.mesh = fd.ExtrusionShape.GenerateMesh(sNL, true, Vector3.zero);
        }
    }
    private IEnumerator RoutineUpdateTexture()
    {
        Vector2 texOffset = Vector2.zero;
        Vector2 offsetSpeed = new Vector2(-3, 0);
        while (true)
        {
            if (Stage.CanUpdate)
            {
                texOffset += offsetSpeed * Time.deltaTime;

                // Adding 1 keeps the X offset between 0 and 1 while it scrolls at −3 per second.
                if (texOffset.x < 0) texOffset.x++;

                // Only the first two mesh data entries are scrolled, and the array must hold at
                // least two.
                FlamethrowerMeshDataArray[0].MeshRenderer.material.SetTextureOffset("_MainTex", texOffset);
                FlamethrowerMeshDataArray[1].MeshRenderer.material.SetTextureOffset("_MainTex", texOffset);
            }

            yield return null;
        }
    }


    private void OnDestroy()
    {
        for (int i = 0; i < FlamethrowerMeshDataArray.Length; i++)
        {
            // The renderers were detached in Initiate, so they are not destroyed with this object
            // and must be removed here.
            if (FlamethrowerMeshDataArray[i].MeshRenderer.gameObject != null)
            {
                Destroy(FlamethrowerMeshDataArray[i].MeshRenderer.gameObject);
            }
        }
    }
}
