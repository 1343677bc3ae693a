/*
 * Gizmo preview of a path defined by two Dreamteck splines. previewMesh is drawn at points on
 * mainSpline, turned to face away from the matching point on lookAtSpline. Normally it draws
 * sampleSteps+1 evenly spaced copies plus an optional anchor sphere. In path-tracing mode it draws
 * a single copy at PathProgress, which TweenRoutine advances from 0 to 1 in play mode. Separately,
 * it can scatter random Voronoi sites over a plane, relax them, and mark the sites and their
 * centroids.
 */
using System.Collections;
using Dreamteck.Splines;
using SharpVoronoiLib;
using UnityEngine;

namespace NORDEVEX
{
    [ExecuteInEditMode]
    public class PathVisualizer : MonoBehaviour
    {
        [SerializeField]
        private SplineComputer mainSpline;
        
        [SerializeField]
        private SplineComputer lookAtSpline;

        [SerializeField]
        private int sampleSteps = 100;

        [SerializeField]
        private float meshScale = 1f;

        #region Mesh
        [SerializeField]
        private Mesh previewMesh;

        [SerializeField]
        private bool drawWireMesh;

        float PathProgress { get; set; }

        [Header("Color")]
        [SerializeField]
        private Color meshColor = Color.blue;

        #endregion

        #region Voronoi

        [SerializeField]
        private bool pathTracingMode;

        [SerializeField]
        private bool drawVoronoi;

        [SerializeField]
        private bool drawCentroid;

        [SerializeField]
        private int voronoiPointCount = 10;

        /// <summary>
        /// Bounds of the Voronoi plane, passed to VoronoiPlane in x, y, z, w order.
        /// </summary>
        [SerializeField]
        private Vector4 _plane;

        [SerializeField] private bool uniformGenerateMode = true;
        
        [SerializeField] private int relaxIteration;

        #endregion
        
        [SerializeField]
        private float anchorValue = .5f;

        [SerializeField]
        private bool visualizeAnchor;

        bool CanDrawGizmo()
        {
            // Any missing reference skips every gizmo, the Voronoi drawing included.
            return mainSpline != null && lookAtSpline != null && previewMesh != null;
        }


        void Tween(float duration = .25f)
        {
            // Coroutines only run in play mode, so outside it only a log message is written.
            if (Application.isPlaying)
            {
                StartCoroutine(TweenRoutine(duration));
            }
            else
            {
                Debug.Log("Not playing.");
            }
        }

        IEnumerator TweenRoutine(float duration)
        {
            // A non-positive duration ends at once, which avoids dividing by zero below and leaves
            // PathProgress unchanged.
            if (duration <= 0f)
            {
                yield break;
            }

            float time = 0;

            while (time < duration)
            {
                time += Time.deltaTime;
                // Switches the gizmos to the single-mesh view; the flag stays set after the tween
                // finishes.
                pathTracingMode = true;
                // The clamp matters because the last step can overshoot: with duration 0.25 and
                // time 0.26, progress becomes 1.
                PathProgress = Mathf.Clamp(time / duration, 0f, 1f);
                yield return null;
            }

        }

        void DrawVoronoiPts()
        {
            if (!drawVoronoi) return;
            VoronoiPlane voronoiPlane = new VoronoiPlane(_plane.x, _plane.y, _plane.z, _plane.w);
            // Sites are regenerated randomly on every gizmo draw, so they are not stable between
            // repaints.
            voronoiPlane.GenerateRandomSites(voronoiPointCount, uniformGenerateMode ? PointGenerationMethod.Uniform : PointGenerationMethod.Gaussian);
          
            voronoiPlane.Tessellate(BorderEdgeGeneration.MakeBorderEdges);    
            
            // Applies one relaxation pass per iteration, relaxIteration times in all; with 0 the
            // sites stay as generated.
            for (int i = 0; i < relaxIteration; i++)
            {
                voronoiPlane.Relax(1, 1f, true);
            }

            foreach (VoronoiSite site in voronoiPlane.Sites)
            {
                Gizmos.color = Color.red;
                // Site X and Y map to world X and Z at height 0.
                Gizmos.DrawWireSphere(new Vector3((float)site.X, 0f, (float)site.Y), .1f);
                if (drawCentroid)
                {   
                    Gizmos.color = Color.green;
                    VoronoiPoint c = site.Centroid;
                    Gizmos.DrawWireSphere(new Vector3((float)c.X, 0f, (float)c.Y), .1f);
                }
            }
        }    

        void OnDrawGizmos()
        {
            if (!CanDrawGizmo())
            {
                return;
            }
            
            DrawVoronoiPts();
            
            DrawGizmoSpline(mainSpline, Color.green);
            DrawGizmoSpline(lookAtSpline, Color.cyan);

            if (pathTracingMode)
            {
                float samplePoint = Mathf.Clamp(PathProgress, 0, 1);
                DrawGizmoMesh(samplePoint);
            }
            else
            {
                // Step for evenly spaced samples. With sampleSteps 100, the loop draws 101 meshes
                // at 0, 0.01, …, 1, so both ends are included.
                float delta = 1f / sampleSteps;

                for (int i = 0; i <= sampleSteps; i++)
                {
                    float val = i * delta;
                    DrawGizmoMesh(val);
                }

                if (visualizeAnchor)
                {
                    // anchorValue is clamped to 0..1 before the spline is evaluated.
                    Gizmos.DrawWireSphere((mainSpline.Evaluate(Mathf.Clamp01(anchorValue))).position, .25f);
                }
            }

        }

        private void DrawGizmoMesh(float val)
        {
            // Both splines are evaluated at the same percent, so their points are matched by
            // parameter.
            SplineSample sample = mainSpline.Evaluate(val);
            SplineSample lookAtSample = lookAtSpline.Evaluate(val);
            Gizmos.color = meshColor;

            Vector3 scale = Vector3.one * meshScale;
            var position = sample.position;
            // Forward points from the lookAt sample toward the main sample, so the mesh faces away
            // from lookAtSpline.
            Quaternion rotation = Quaternion.LookRotation(position-lookAtSample.position);
            if (drawWireMesh)
            {
                // Submesh index -1 draws every submesh of previewMesh.
                Gizmos.DrawWireMesh(previewMesh, -1, position, rotation , scale);
            }
            else
            {
                Gizmos.DrawMesh(mesh: previewMesh, -1, position: position, rotation, scale);
            }

        }
        
        
        // This function is for visualizing the SplineComputer
        private void DrawGizmoSpline(SplineComputer spline, Color color)
        {
            Gizmos.color = color;

            // Draws a fixed 100 segments from 0 to 1. The loop starts at 1 so that each segment
            // has a previous sample to connect from.
            const int sampleSize = 100;
            const float delta = 1f / sampleSize;
          
            for (int i = 1; i <= sampleSize; i++)
            {
                float val = i * delta;
                float lastVal = (i - 1) * delta;
                SplineSample valSample = spline.Evaluate(val);
                Gizmos.DrawLine(spline.Evaluate(lastVal).position, valSample.position);
            }
        }
    }
}
