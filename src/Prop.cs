/*
 * A prop whose particle systems and lights follow whether it is in view. InitiateProp prepares the
 * lights and then hides everything at once. ConnectToSurface pulls the prop onto a nearby surface
 * in front of it.
 */
using UnityEngine;

public class Prop : AreaDependant
{
    public ParticleSystem[] PTFX;
    public LightControl[] Lights;

    public float SurfaceOffset = 0.05f;

    public void InitiateProp( RunnerStage runnerStage )
    {
        foreach ( LightControl light in Lights )
        {
            light.Initiate();
        }

        BecameInView( false, true );
    }

    public override void BecameInView( bool inView, bool isInstant )
    {
        float fadeDuration = 0.35f;

        foreach ( ParticleSystem pt in PTFX )
        {
            if ( inView )
            {
                pt.Play();
            }
            else
            {
                pt.Stop();
            }
        }

        // Instant changes set light visibility directly; otherwise lights fade over 0.35 s.
        if ( !isInstant )
        {
            foreach ( LightControl light in Lights )
            {
                if ( inView )
                {
                    light.FadeInLight( fadeDuration );
                }
                else
                {
                    light.FadeOutLight( fadeDuration );
                }
            }
        }
        else
        {
            foreach ( LightControl light in Lights )
            {
                light.IsVisible = inView;
            }
        }
    }

    public void ConnectToSurface()
    {
        // The ray tests only layer 8.
        int mask = 1 << 8;

        Vector3 dir = transform.forward;
        // The ray starts 1 unit behind the prop and runs 5 units along its forward, covering 1
        // unit behind to 4 ahead. On a hit, the prop ends SurfaceOffset short of the hit point;
        // with no hit it stays put.
        Vector3 pos = transform.position - ( dir * 1f );

        float rayCastDist = 5f;

        RaycastHit hit;

        if ( Physics.Raycast( pos, dir, out hit, rayCastDist, mask, QueryTriggerInteraction.Ignore ) )
        {
            transform.position = hit.point - ( dir * SurfaceOffset );
        }
    }
}
