/*
 * Each frame, also in edit mode, sets the global shader float globalUnscaledTime to Time.time
 * divided by 20.
 */
namespace AllIn1SpriteShader
{
    using UnityEngine;

    [ExecuteInEditMode]
    public class SetGlobalTime : MonoBehaviour
    {
        private int globalTime;

        void Start()
        {
            globalTime = Shader.PropertyToID("globalUnscaledTime");
        }

        void Update()
        {
            Shader.SetGlobalFloat(globalTime, (Time.time / 20));
        }
    }
}
