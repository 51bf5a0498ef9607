// Stands in for the Ara trails plug-in's AraTrail: the trail keeps its settings and points, adds no points and draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ara
{
    public class AraTrail : MonoBehaviour
    {
        /// <summary>
        /// One point of the trail; life is the time it has left.
        /// </summary>
        public struct Point
        {
            public Vector3 position;
            public Vector3 tangent;
            public Vector3 normal;
            public float life;
        }

        public bool emit = true;
        public float thickness = 1f;
        public List<Material> materials = new List<Material>();
        public List<Point> points = new List<Point>();

        /// <summary>
        /// Raised each frame once the points have been updated.
        /// </summary>
        public event Action onUpdatePoints;

        public void Clear()
        {
            points.Clear();
        }

        private void LateUpdate()
        {
            if (onUpdatePoints != null)
                onUpdatePoints();
        }
    }
}
