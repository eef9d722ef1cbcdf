/*
 * Draws an aim line as a row of pooled circle sprites spaced along a polyline that scroll forward
 * each frame. Assigning `points` rebuilds the cached segments and total length only when the array
 * actually changes. LateUpdate then adds circles where there is room at either end, returns
 * circles that have run past the end to the pool, and advances the rest by circleSpeed. All
 * circles share one material copy, so `color` tints the whole line. Turning isOn off clears the
 * points and pools every circle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
  public class NormalAimLine : MonoBehaviour
  {
    public GameObject circlePrefab;
    public Material circleMaterial;

    private Material m_circleMaterialInstance;
    /// <summary>
    /// Copies circleMaterial once, on first use, and hands the same copy to every circle, so
    /// changing `color` affects all circles without touching the shared asset.
    /// </summary>
    private Material circleMaterialInstance
    {
      get
      {
        if (m_circleMaterialInstance == null)
        {
          m_circleMaterialInstance = new Material (circleMaterial);
        }
        return m_circleMaterialInstance;
      }
    }

    public Color color
    {
      get { return circleMaterialInstance.color; }
      set { circleMaterialInstance.color = value; }
    }

    [SerializeField]
    private float m_length;

    [SerializeField]
    private Vector3[] m_points;

    [SerializeField]
    private List<LineSegment> m_lineSegments;

    [SerializeField]
    private List<AimLineCircle> m_aimLineCircles;

    [SerializeField]
    private float m_minScale = 0.85f;

    [SerializeField]
    private float m_maxScale = 1.15f;

    private bool m_isOn = true;
    public bool isOn
    {
      get { return m_isOn; }
      // Only a change from on to off clears the line; turning it back on just lets LateUpdate
      // resume once points are assigned again.
      set
      {
        bool oldVal = m_isOn;
        m_isOn = value;
        if (oldVal != m_isOn && m_isOn == false)
        {
          points = null;
          AddRemoveCircles ();
        }
      }
    }

    /// <summary>
    /// Must be greater than zero, or the loop that prepends circles in AddRemoveCircles never ends.
    /// </summary>
    public float distanceBetweenCircles = 0.5f;
    public float circleSpeed = 1f;

    public float length
    {
      get { return m_length; }
      private set { m_length = value; }
    }

    public Vector3[] points
    {
      get { return m_points; }
      // A line needs at least two points, so a shorter or null array clears the cache, but only if
      // points were set before.
      set
      {
        if (value == null || value.Length < 2)
        {
          if (m_points != null)
          {
            m_points = null;
            UpdateCaches ();
          }
          return;
        }
        // Arrays of the same length are compared value by value so that an unchanged aim does not
        // rebuild the segments every frame. Because the reference is stored, assigning the same
        // array again after editing it in place compares equal to itself and does not rebuild.
        if (m_points != null && m_points.Length == value.Length)
        {
          if (PointsDiffer (m_points, value))
          {
            m_points = value;
            UpdateCaches ();
          }
        }
        else
        {
          m_points = value;
          UpdateCaches ();
        }
      }
    }

    private List<LineSegment> lineSegments
    {
      get
      {
        if (m_lineSegments == null)
        {
          m_lineSegments = new List<LineSegment> ();
        }
        return m_lineSegments;
      }
    }

    private List<AimLineCircle> aimLineCircles
    {
      get
      {
        if (m_aimLineCircles == null)
        {
          m_aimLineCircles = new List<AimLineCircle> ();
        }
        return m_aimLineCircles;
      }
    }

    private AimLineCircle firstCircle
    {
      get { return aimLineCircles.Count <= 0 ? null : aimLineCircles [0]; }
    }

    private AimLineCircle lastCircle
    {
      get { return aimLineCircles.Count <= 0 ? null : aimLineCircles [aimLineCircles.Count - 1]; }
    }

    /// <summary>
    /// Expects arrays of equal length. float.Epsilon is the smallest positive float, so any
    /// difference at all counts.
    /// </summary>
    private static bool PointsDiffer (Vector3[] a, Vector3[] b)
    {
      for (int i = 0; i < a.Length; i++)
      {
        if (Mathf.Abs (a [i].x - b [i].x) > float.Epsilon ||
          Mathf.Abs (a [i].y - b [i].y) > float.Epsilon ||
          Mathf.Abs (a [i].z - b [i].z) > float.Epsilon)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Each segment records its start distance as the running length of the segments before it. For
    /// points (0,0), (3,0) and (3,4), segment 0 starts at 0 with length 3, segment 1 starts at 3
    /// with length 4, and the total length is 7.
    /// </summary>
    private void UpdateCaches ()
    {
      if (points != null)
      {
        lineSegments.Clear ();
        float theTotalLength = 0f;
        for (int i = 0; i < points.Length - 1; i++)
        {
          var segment = new LineSegment ();
          segment.startPoint = points [i];
          segment.endPoint = points [i + 1];
          segment.normalizedDirection = (segment.endPoint - segment.startPoint).normalized;
          // The length is measured in the xy plane, because the Vector2 conversion drops z.
          segment.length = Vector2.Distance (segment.startPoint, segment.endPoint);
          segment.startDistance = theTotalLength;
          lineSegments.Add (segment);
          theTotalLength += segment.length;
        }
      } else
      {
        lineSegments.Clear ();
      }

      float l = 0f;
      for (int i = 0; i < lineSegments.Count; i++)
      {
        l += lineSegments [i].length;
      }
      length = l;
    }

    /// <summary>
    /// Maps a distance along the line to a position on the line, and logs and falls back when there
    /// are no segments.
    /// </summary>
    private Vector2 GetPoint (float distanceFromOrigin)
    {
      if (points == null || points.Length <= 0)
      {
        LogIt.Error (this, "no points");
        return Vector2.zero;
      }
      if (points.Length == 1)
      {
        LogIt.Error (this, "Only one point");
        return points [0];
      }
      if (distanceFromOrigin < 0f)
      {
        LogIt.Error (this, "(distanceFromOrigin < 0f)");
        distanceFromOrigin = -distanceFromOrigin;
      }

      //If its positive, look for the right lineSegment               
      if (distanceFromOrigin >= 0f)
      {
        int lineSegmentIndex = -1;
        // Past the end, the last segment is extended along its direction. With the example above,
        // a distance of 8 gives (3,4) plus (0,1) times 5, which is (3,5).
        if (distanceFromOrigin > length)
        {
          lineSegmentIndex = lineSegments.Count - 1;
        } else
        {
          for (int i = 0; i < lineSegments.Count; i++)
          {
            if (lineSegments [i] == null)
            {
              LogIt.Error (this, "null lineSegments[i]");
              continue;
            }
            // The first segment whose range contains the distance wins, so a distance of exactly 3
            // resolves to the end of segment 0.
            if (lineSegments [i].startDistance <= distanceFromOrigin &&
              lineSegments [i].startDistance + lineSegments [i].length >= distanceFromOrigin)
            {
              lineSegmentIndex = i;
              break;
            }
          }
        }
        if (lineSegments == null || lineSegmentIndex < 0 || lineSegmentIndex >= lineSegments.Count ||
          lineSegments [lineSegmentIndex] == null)
        {          
          LogIt.Error (this, "Could not return lineSegments [lineSegmentIndex]");
          return Vector2.zero;
        }
        return lineSegments [lineSegmentIndex].startPoint +
          lineSegments [lineSegmentIndex].normalizedDirection *
        (distanceFromOrigin - lineSegments [lineSegmentIndex].startDistance);
      }        

      //Its negative, place it accordingly to the first segment
      if (lineSegments == null || lineSegments.Count <= 0 || lineSegments [0] == null)
      {
        LogIt.Error (this, "Could not return lineSegments[0]");
        return Vector2.zero;
      }
      return lineSegments [0].startPoint - lineSegments [0].normalizedDirection *
      Mathf.Abs (distanceFromOrigin - lineSegments [0].startDistance);    
    }

    /// <summary>
    /// Runs after every Update, so points assigned earlier in the same frame are already cached
    /// when circles are spawned and placed.
    /// </summary>
    private void LateUpdate ()
    {
      if (!isOn)
      {        
        return;
      }
      AddRemoveCircles ();
      MoveCircles ();
    }

    private void MoveCircles ()
    {
      foreach (AimLineCircle circle in aimLineCircles)
      {
        // Move..
        circle.distanceFromOrigin += circleSpeed * Time.deltaTime;

        //Place on the right place
        var point = GetPoint (circle.distanceFromOrigin);
        circle.transform.position = point;
      }
    }

    private void AddRemoveCircles ()
    {
      if (points == null || points.Length == 0)
      {
        foreach (AimLineCircle circle in aimLineCircles)
        {
          PoolManager.PoolObject (circle);
        }
        aimLineCircles.Clear ();
        return;
      }
      // The first fill places floor(length / spacing) + 1 circles starting at 0. For a length of
      // 2.2 and a spacing of 0.5 that gives 5 circles, at 0, 0.5, 1.0, 1.5 and 2.0.
      if (aimLineCircles.Count == 0)
      {
        int circlesCount = (int)(length / distanceBetweenCircles) + 1;
        for (int i = 0; i < circlesCount; i++)
        {
          var circle = GetCircle ();
          circle.distanceFromOrigin = distanceBetweenCircles * i;
          aimLineCircles.Add (circle);
          //Place the circle     
          var point = GetPoint (circle.distanceFromOrigin);
          circle.transform.position = point;
        }
        return;
      }

      // Did we +
      if (lastCircle.distanceFromOrigin + distanceBetweenCircles <= length)
      {
        var firstCircleDistance = lastCircle.distanceFromOrigin;
        int circlesCount = (int)((length - lastCircle.distanceFromOrigin) / distanceBetweenCircles) + 1;
        for (int i = 0; i < circlesCount; i++)
        {
          var circle = GetCircle ();
          circle.distanceFromOrigin = firstCircleDistance + distanceBetweenCircles * i;
          aimLineCircles.Add (circle);
          //Place the circle     
          var point = GetPoint (circle.distanceFromOrigin);
          circle.transform.position = point;
        }
      }

      // Remove the quit ones
      for (int i = aimLineCircles.Count - 1; i >= 0; i--)
      {
        var circle = aimLineCircles [i];
        if (circle.distanceFromOrigin > length)
        {
          aimLineCircles.RemoveAt (i);
          PoolManager.PoolObject (circle);
        } else
        {
          break;
        }
      }

      // This keeps circles streaming in from the origin. If the first circle is at 0.7 with a
      // spacing of 0.5, a circle is inserted at 0.2, and the loop stops because 0.2 - 0.5 is below
      // 0.
      while (firstCircle != null && firstCircle.distanceFromOrigin - distanceBetweenCircles >= 0f)
      {
        var circle = GetCircle ();
        circle.distanceFromOrigin = firstCircle.distanceFromOrigin - distanceBetweenCircles;
        aimLineCircles.Insert (0, circle);
        //Place the circle     
        var point = GetPoint (circle.distanceFromOrigin);
        circle.transform.position = point;
      }
    }

    /// <summary>
    /// Each pooled circle gets the shared material plus a random scale between m_minScale and
    /// m_maxScale and a random rotation about z.
    /// </summary>
    AimLineCircle GetCircle ()
    {
      var circle = PoolManager.GetInstance (circlePrefab).GetComponent<AimLineCircle> ();
      circle.spriteRenderer.material = circleMaterialInstance;
      circle.transform.localScale = Vector3.one * Random.Range (m_minScale, m_maxScale);
      circle.transform.localRotation = Quaternion.Euler (0f, 0f, Random.Range (0f, 360f));
      return circle;
    }
  }
}
