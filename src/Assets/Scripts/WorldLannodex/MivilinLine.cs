/*
 * Draws an aim line along a polyline of world points, using objects borrowed from PoolManager.
 * Assigning points rebuilds a cached list of segments and their total length. Each LateUpdate,
 * while the line is on, AddRemoveLineRenderer matches the pooled line renderers, joint sparks and
 * start dot to the segment count. UpdatePos then places those objects on the segments, and the
 * launcher effect is switched on. Turning the line off, destroying the component, or assigning
 * fewer than two points empties the segments, and the pooled objects go back to PoolManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;


namespace QuameVio.Lannodex
{
    public class MivilinLine : MonoBehaviour
    {
        public GameObject linePrefab;
        public GameObject endLinePrefab;

        public GameObject sparkPrefab;
        public GameObject dotsPrefab;

        public Color color;

        public Gradient gradientColor;
        public Gradient endGradientColor;
        /// <summary>
        /// Starts true, so LateUpdate draws as soon as points are assigned, without anyone
        /// switching the line on.
        /// </summary>
        private bool m_isOn = true;
        /// <summary>
        /// Capacity of vectorPos. UpdatePos writes a segment's two ends only while count + 2 stays
        /// below it, so only the first four segments (eight entries) are stored there.
        /// </summary>
        private const int MaxVectorPosisitionsCount = 10;
        Vector3[] vectorPos = new Vector3[MaxVectorPosisitionsCount];
        [SerializeField]
        float m_length;
        [SerializeField]
        Vector3 [] m_points;
        [SerializeField]
        List<LineSegment> m_lineSegments;

        /// <summary>
        /// Enabled and tinted once points exist, and disabled when the line is cleared. Its x
        /// position decides which way each joint spark faces.
        /// </summary>
        [SerializeField]
        private Transform m_rotationEffectLauncher;
        private LineRenderer m_endLineRenderer;
        private GameObject m_dotObject;

        /// <summary>
        /// Pooled sparks placed at the joints, where segment i ends and segment i + 1 starts.
        /// </summary>
        List<GameObject> m_sparkObjects = new List<GameObject>();

        /// <summary>
        /// One pooled line renderer per segment. The last one comes from endLinePrefab, the others
        /// from linePrefab.
        /// </summary>
        List<LineRenderer> m_aimLineObjects = new List<LineRenderer>();

        public bool isOn
        {
            get { return m_isOn; }
			// Only a change from true to false acts here: it clears points and returns every
			// pooled object at once. Switching back on does nothing immediately; LateUpdate
			// resumes drawing on its next run.
			set
			{
				var oldvalue = m_isOn;
				m_isOn = value;
				if(oldvalue != m_isOn && !m_isOn)
				{
					points = null;
					AddRemoveLineRenderer();
                }
            }
        }

        public float length
        {
            get { return m_length; }
            private set { m_length = value; }
        }

        public Vector3[] points
        {
            get { return m_points; }
            // Fewer than two points count as no line. An array of the same length is accepted only
            // when some coordinate differs by more than float.Epsilon, so passing an identical
            // path every frame skips the rebuild. A different length always rebuilds. The array
            // reference is stored as given.
            set
            {
                if (value == null || value.Length < 2)
                {
                    if (m_points != null)
                    {
                        m_points = null;
                        UpdateCaches();
                    }
                }
                else
                {
                    if (m_points != null && m_points.Length == value.Length)
                    {
                        if (PointsChanged(value))
                        {
                            m_points = value;
                            UpdateCaches();
                        }
                    }
                    else
                    {
                        m_points = value;
                        UpdateCaches();
                    }
                }
            }
        }

        List<LineSegment> lineSegments
        {
            // Created lazily, so callers never see null even before any points are set.
            get
            {
                if (m_lineSegments == null)
                {
                    m_lineSegments = new List<LineSegment>();
                }
                return m_lineSegments;
            }
        }

        public Material SharedBeamMaterial
        {
			// Taken from the first end line renderer fetched, then kept for later fetches.
			get; private set;
        }

        private void OnDestroy()
        {
            // Clearing points first makes AddRemoveLineRenderer take its empty branch, which
            // returns every pooled object.
            points = null;
            AddRemoveLineRenderer();
        }

        /// <summary>
        /// Precondition: m_points has the same length as value, which the points setter checks
        /// before calling.
        /// </summary>
        private bool PointsChanged(Vector3[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (Mathf.Abs(m_points[i].x - value[i].x) > float.Epsilon ||
                    Mathf.Abs(m_points[i].y - value[i].y) > float.Epsilon ||
                    Mathf.Abs(m_points[i].z - value[i].z) > float.Epsilon)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: points (0,0,0), (3,4,5), (3,0,0) give segments of length 5 and 4, with
        /// startDistance 0 and 5, and length 9.
        /// </summary>
        void UpdateCaches()
        {
            if (points != null)
            {
                lineSegments.Clear();

                var distance = 0f;
                for (int i = 0; i < points.Length - 1; i++)
                {
                    var lineSegment = new LineSegment();
                    lineSegment.startPoint = points[i];
                    lineSegment.endPoint = points[i + 1];
                    lineSegment.normalizedDirection = (lineSegment.endPoint - lineSegment.startPoint).normalized;
                    // Vector2.Distance drops z, so lengths are planar while normalizedDirection
                    // still includes z.
                    lineSegment.length = Vector2.Distance(lineSegment.startPoint, lineSegment.endPoint);
                    lineSegment.startDistance = distance;
                    lineSegments.Add(lineSegment);
                    distance += lineSegment.length;
                }
            }
            else
            {
                lineSegments.Clear();
            }

            var overallLength = 0f;
            for (int i = 0; i < lineSegments.Count; i++)
            {
                overallLength += lineSegments[i].length;
            }

            length = overallLength;
        }

        void LateUpdate()
        {
            if(!isOn)
            {
                return;
            }
            // Object counts are synced before positioning, so UpdatePos works on this frame's
            // lists.
            AddRemoveLineRenderer();
            UpdatePos();
            UpdateLauncherEffectRotation();
        }

        /// <summary>
        /// Switches the launcher effect on once the line has points, tinting its particle systems
        /// with color only when it goes from inactive to active; no rotation is set here.
        /// </summary>
        void UpdateLauncherEffectRotation()
        {
            if (points != null && points.Length > 1)
            {
                if(!m_rotationEffectLauncher.gameObject.activeSelf)
                {
                    m_rotationEffectLauncher.gameObject.SetActive(true);
                    var tmpPSEffect = m_rotationEffectLauncher.GetComponentsInChildren<ParticleSystem>();
                    foreach (var ps in tmpPSEffect) 
                        ps.startColor = color;
                }
            }
        }

        void UpdatePos()
        {
            int count = 0;
            for (int i = 0; i < lineSegments.Count; i++)
            {
                // After four segments count reaches 8, and 8 + 2 is not below 10, so later
                // segments are not copied.
                if (count + 2 < MaxVectorPosisitionsCount)
                {
                    vectorPos[count] = lineSegments[i].startPoint;
                    count++;
                    vectorPos[count] = lineSegments[i].endPoint;
                    count++;
                }
                // The dot's local up axis is turned along the first segment and stretched to its
                // length. For direction (1,0), Atan2 gives 0°, angle becomes 90 and z rotation
                // -90, which points up toward +x.
                if (i == 0 && m_dotObject != null)
                {
                    m_dotObject.transform.position = lineSegments[i].startPoint;
                    Vector3 vector3 = (lineSegments[i].endPoint - lineSegments[i].startPoint).normalized;
                    var angle = Mathf.Atan2(vector3.y, vector3.x) * -Mathf.Rad2Deg + 90;
                    m_dotObject.transform.eulerAngles = new Vector3(0f, 0f, -angle);
                    var dist = (lineSegments[i].endPoint - lineSegments[i].startPoint).magnitude;
                    m_dotObject.transform.localScale = new Vector3(1f, dist, 1f);
                }
                

                int segmentCounts = lineSegments.Count;

                if (m_aimLineObjects.Count > i)
                {
                    // Each segment gets its own two-point renderer, so segments can use different
                    // prefabs and gradients.
                    m_aimLineObjects[i].positionCount = 2;
                    var vectorPos = new Vector3[2];
                    vectorPos[0] = lineSegments[i].startPoint;
                    vectorPos[1] = lineSegments[i].endPoint;
                    m_aimLineObjects[i].SetPositions(vectorPos);
                }

                // Update spark
                if (i < segmentCounts - 1 && m_sparkObjects.Count > i)
                {
                    // Sparks sit only at joints, so the last segment gets none. x scale becomes -1
                    // when the joint lies left of the launcher, mirroring the effect.
                    m_sparkObjects[i].transform.position = lineSegments[i].endPoint;
                    var sinceDot = m_sparkObjects[i].transform.position;
                    var sign = sinceDot.x < m_rotationEffectLauncher.transform.position.x ? -1 : 1;
                    m_sparkObjects[i].transform.localScale = new Vector3(sign, 1.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// The empty branch disables the launcher effect and returns all renderers, sparks and the
        /// dot to the pool. Otherwise the branch fetches objects so their counts follow the current
        /// segment count.
        /// </summary>
        void AddRemoveLineRenderer()
        {
            if (points == null || points.Length == 0)
            {
                if (m_rotationEffectLauncher)
                {
                    m_rotationEffectLauncher.gameObject.SetActive(false);
                }
                
                foreach (var renderer in m_aimLineObjects)
                {
                    PoolManager.PoolObject(renderer.gameObject);
                }
                m_aimLineObjects.Clear();
                if (m_sparkObjects.Count > 0)
                {
                    foreach (var renderer in m_sparkObjects)
                    {
                        PoolManager.PoolObject(renderer);
                    }
                    m_sparkObjects.Clear();
                }
                if (m_dotObject != null)
                {
                    PoolManager.PoolObject(m_dotObject);
                    m_dotObject = null;
                }
            }
            else
            {
                var newCount = lineSegments.Count;
                // The dot marks the first segment, so it is fetched only when at least one segment
                // exists.
                if (m_dotObject == null && newCount > 0)
                {
                    m_dotObject = GetDotsPrefab();
                }

                if (m_sparkObjects.Count > 0)
                {
                    for (int i = 0; i < m_sparkObjects.Count; i++)
                    {
                        if (i >= newCount - 1)
                        {
                            PoolManager.PoolObject(m_sparkObjects[i]);
                            m_sparkObjects.RemoveAt(i);
                        }   
                    }
                }

                // At most one spark is added here per call.
                if (m_sparkObjects.Count < newCount - 1)
                {
                    m_sparkObjects.Add(GetSparkObject());
                }

                // A change in segment count pools every line renderer and rebuilds the set. For
                // three segments, the loop gives two linePrefab lines and one endLinePrefab line,
                // and requests two sparks for the two joints.
                if (m_aimLineObjects.Count != newCount)
                {
                    foreach (var renderer in m_aimLineObjects)
                    {
                        PoolManager.PoolObject(renderer.gameObject);
                    }
                    m_aimLineObjects.Clear();
                    if (m_aimLineObjects.Count <= 0)
                    {
                        for (int i = 0; i < newCount; i++)
                        {
                            if (newCount == 1)
                            {
                                m_aimLineObjects.Add(GetEndLineRendererObject());
                            }
                            else if (i == (newCount - 1))
                            {
                                m_aimLineObjects.Add(GetEndLineRendererObject());
                            }
                            else
                            {
                                m_aimLineObjects.Add(GetLineRendererObject());
                            }

                            if (i < (newCount - 1))
                            {
                                m_sparkObjects.Add(GetSparkObject());
                            }
                        }
                    }
                }
            }
        }

        GameObject GetSparkObject()
        {
            // Tinted with color and parked at (-99, -99, 0) until UpdatePos moves it onto a joint.
            var spark = PoolManager.GetInstance(sparkPrefab);
            var particleSystem = spark.GetComponent<ParticleSystem>();
            particleSystem.startColor = color;
            spark.transform.position = new Vector3(-99, -99, 0f);
            return spark;
        }

        GameObject GetDotsPrefab()
        {
            // Same parking as sparks, but the particle system is looked up on a child of the
            // pooled object.
            var dots = PoolManager.GetInstance(dotsPrefab);
            var particleSystem = dots.GetComponentInChildren<ParticleSystem>();
            particleSystem.startColor = color;
            dots.transform.position = new Vector3(-99, -99, 0f);
            return dots;
        }

        LineRenderer GetLineRendererObject()
        {
            var lineObject = PoolManager.GetInstance(linePrefab);
            var lineRenderer = lineObject.GetComponent<LineRenderer>();
            // Inner segments use gradientColor, while the final segment gets endGradientColor.
            lineRenderer.colorGradient = gradientColor;
            return lineRenderer;
        }

        LineRenderer GetEndLineRendererObject()
        {
            // Also records the shared material of the first end line fetched in
            // SharedBeamMaterial.
            var lineObject = PoolManager.GetInstance(endLinePrefab);
            var lineRenderer = lineObject.GetComponent<LineRenderer>();
            lineRenderer.colorGradient = endGradientColor;
            if(SharedBeamMaterial == null)
            {
                SharedBeamMaterial = lineRenderer.sharedMaterial;
            }
            return lineRenderer;
        }
    }
}
