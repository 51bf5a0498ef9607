/*
 * Drops a large pipe once ET_Explode is called: it hides the listed objects, starts cable-end and
 * leak effects, then for 8 seconds of updating time moves the rigidbody down and left while
 * spinning it about X, before stopping the effects and destroying itself. ET_PreExplode only
 * starts the rim smoke.
 */
using System.Collections;
using UnityEngine;

public class HugeFallingPipe : MonoBehaviour
{
    [SerializeField] private Rigidbody RB=null;
    [SerializeField] private RunnerStage RunnerStage=null;
    [SerializeField] private ParticleSystem RimSmokePTFX=null;
    [SerializeField] private Transform CableEndHolder=null;
    [SerializeField] private PooledPTFX CableEndPTFX=null;
    [SerializeField] private PooledPTFX PipeEndLeakPTFX=null;
    [SerializeField] private GameObject[] HideObjArray=null;

    public void ET_PreExplode()
    {
        RimSmokePTFX.Play();
    }

    public void ET_Explode()
    {
        StartCoroutine(RoutineFall());

        foreach(GameObject tmpGO in HideObjArray)
        {
            tmpGO.gameObject.SetActive(false);

        }
    }

    private IEnumerator RoutineFall()
    {
        Vector3 pos = transform.position;

        // Starts moving diagonally down-left at 1.5 units per second and eases toward falling
        // straight down at 2, changing by 0.2 per second; z stays 0, so only x and y change.
        Vector3 fallVel = new Vector2(-1, -1).normalized * 1.5f;
        Vector3 fallVelTarget = new Vector2(0, -2);
        float acc = 0.2f;

        float rotSpeed = 0;
        float rotSpeedTarget = 20f;
        float rotSpeedAcc = 1f;
        float rotAngle = transform.localEulerAngles.x;
        Vector3 rotBase = transform.localEulerAngles;

        CableEndHolder.gameObject.SetActive(true);
        CableEndPTFX.Go(RunnerStage, true);
        PipeEndLeakPTFX.Go(RunnerStage, true);

        float timer = 0;

        while(timer < 8)
        {
            if (Stage.CanUpdate)
            {
                fallVel = Vector2.MoveTowards(fallVel, fallVelTarget, Time.deltaTime * acc);
                pos += fallVel * Time.deltaTime;

                RB.MovePosition(pos);

                rotSpeed = Mathf.MoveTowards(rotSpeed, rotSpeedTarget, Time.deltaTime * rotSpeedAcc);
                rotAngle += rotSpeed * Time.deltaTime;
                // Only the X angle changes; Y and Z keep their starting values.
                RB.MoveRotation(Quaternion.Euler(rotAngle, rotBase.y, rotBase.z));

                timer += Time.deltaTime;
            }

            // Steps once per fixed update, matching the rigidbody moves.
            yield return RunnerStage.YieldFixedUpdate;
        }

        RimSmokePTFX.Stop();
        CableEndPTFX.Stop(2.5f);

        // The leak effect keeps running 3.5 seconds after the fall ends, then the pipe is
        // destroyed.
        yield return new WaitForSeconds(3.5f);

        PipeEndLeakPTFX.Stop();

        Destroy(gameObject);
    }
}
