/*
 * Outlines every grid cell on each render pass, in red when IsVacant says it is blocked and in
 * green when it is vacant, using immediate-mode GL lines. It draws only while the static IsVisible
 * is true and m_grid is set. Awake destroys the component itself, so it does not stay in place to
 * draw.
 */
namespace QuameVio.Lannodex
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	///     Shows an indicator of which tiles are occupied or available based
	///     on the BasePlacematGrid settings.
	/// </summary>
	[RequireComponent(typeof(PlacematViewModel))]
	public class GridDebugDisplay : MonoBehaviour
	{
		private Material m_lineMaterial;

		private PlacematViewModel m_grid;

		/// <summary>
		/// These lists are refilled on every render, so each frame shows the current occupancy;
		/// keeping them as fields lets their storage be reused.
		/// </summary>
		private readonly List<int2> m_cachedBlockedPositions = new List<int2>();
		private readonly List<int2> m_cachedVacantPositions = new List<int2>();

		// HACK: This class needs a way to turn off rendering, so visibility is controlled
		// through a public static property.
		public static bool IsVisible { get; set; }

		/// <summary>
		/// Unity carries out Destroy after the current Update loop and before rendering, so the
		/// component is gone before OnRenderObject can run.
		/// </summary>
		private void Awake()
		{
			// This object serves no purpose outside of debugging.
			Destroy(this);
		}

		private void OnRenderObject()
		{
			if (m_grid == null || !IsVisible)
			{
				return;
			}

			m_cachedBlockedPositions.Clear();
			m_cachedVacantPositions.Clear();

			for (var row = 0; row < m_grid.GridSize.y; row++)
			{
				for (var column = 0; column < m_grid.GridSize.x; column++)
				{
					var currentGridIndex = new int2(column, row);

					// Each cell is tested as a single 1x1 tile.
					if (m_grid.IsVacant(currentGridIndex, int2.one, null))
					{
						m_cachedVacantPositions.Add(currentGridIndex);
					}
					else
					{
						m_cachedBlockedPositions.Add(currentGridIndex);
					}
				}
			}

			// Make a box the size of one unit regardless of grid size
			var x = 0.45f * m_grid.GridUnitSize.x * Vector3.right;
			// Each half-width is 45 percent of a cell, so every outline covers 90 percent of its
			// cell and neighbouring boxes stay apart; with 0.5-unit cells a box is 0.45 wide.
			var xi = -x;
			var y1 = 0.45f * m_grid.GridUnitSize.y * Vector3.up;
			var y0i = -y1;

			CreateLineMaterial();

			// The material pass must be set before GL.Begin so that the lines use its colour and
			// blend state.
			m_lineMaterial.SetPass(0);

			GL.PushMatrix();
			// Vertices are given in this transform's local space. The matrix maps them to world
			// space, and InverseTransformPoint below undoes that for the world positions.
			GL.MultMatrix(transform.localToWorldMatrix);

			// GL.LINES takes vertices in pairs and draws one segment per pair.
			GL.Begin(GL.LINES);

			GL.Color(Color.red);

			foreach (var indexPosition in m_cachedBlockedPositions)
			{
				var worldPosition = m_grid.GetWorldCenterPosition(indexPosition, int2.one);
				var local = new Vector3
				{
					x = worldPosition.x,
					y = worldPosition.y,
					z = 0f
				};
				var p0 = local + y1 + xi;
				var p1 = local + y1 + x;
				var p2 = local + y0i + xi;
				var p3 = local + y0i + x;
				
				var p0Perspective = transform.InverseTransformPoint(p0);
				var p1Perspective = transform.InverseTransformPoint(p1);
				var p2Perspective = transform.InverseTransformPoint(p2);
				var p3Perspective = transform.InverseTransformPoint(p3);

				// The four pairs draw the top, right, bottom and left edges.
				GL.Vertex3(p0Perspective.x, p0Perspective.y, p0Perspective.z);
				GL.Vertex3(p1Perspective.x, p1Perspective.y, p1Perspective.z);
				GL.Vertex3(p1Perspective.x, p1Perspective.y, p1Perspective.z);
				GL.Vertex3(p3Perspective.x, p3Perspective.y, p3Perspective.z);
				GL.Vertex3(p3Perspective.x, p3Perspective.y, p3Perspective.z);
				GL.Vertex3(p2Perspective.x, p2Perspective.y, p2Perspective.z);
				GL.Vertex3(p2Perspective.x, p2Perspective.y, p2Perspective.z);
				GL.Vertex3(p0Perspective.x, p0Perspective.y, p0Perspective.z);
			}

			GL.End();

			GL.Begin(GL.LINES);

			GL.Color(Color.green);
			foreach (var indexPosition in m_cachedVacantPositions)
			{
				var worldPosition = m_grid.GetWorldCenterPosition(indexPosition, int2.one);
				var local = new Vector3
				{
					x = worldPosition.x,
					y = worldPosition.y,
					z = 0f
				};
				var p0 = local + y1 + xi;
				var p1 = local + y1 + x;
				var p2 = local + y0i + xi;
				var p3 = local + y0i + x;

				var p0Perspective = transform.InverseTransformPoint(p0);
				var p1Perspective = transform.InverseTransformPoint(p1);
				var p2Perspective = transform.InverseTransformPoint(p2);
				var p3Perspective = transform.InverseTransformPoint(p3);

				GL.Vertex3(p0Perspective.x, p0Perspective.y, p0Perspective.z);
				GL.Vertex3(p1Perspective.x, p1Perspective.y, p1Perspective.z);
				GL.Vertex3(p1Perspective.x, p1Perspective.y, p1Perspective.z);
				GL.Vertex3(p3Perspective.x, p3Perspective.y, p3Perspective.z);
				GL.Vertex3(p3Perspective.x, p3Perspective.y, p3Perspective.z);
				GL.Vertex3(p2Perspective.x, p2Perspective.y, p2Perspective.z);
				GL.Vertex3(p2Perspective.x, p2Perspective.y, p2Perspective.z);
				GL.Vertex3(p0Perspective.x, p0Perspective.y, p0Perspective.z);
			}

			GL.End();
			// Restores the matrix pushed before drawing.
			GL.PopMatrix();
		}

		/// <summary>
		/// Builds the material once and keeps it for later frames.
		/// </summary>
		private void CreateLineMaterial()
		{
			if (m_lineMaterial != null)
			{
				return;
			}
			// Unity has a built-in shader that is useful for drawing
			// simple colored things.
			var shader = Shader.Find("Hidden/Internal-Colored");
			m_lineMaterial = new Material(shader);
			// HideAndDontSave keeps the material out of the hierarchy and out of saved scenes, and
			// it is not unloaded with the scene.
			m_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			// Turn on alpha blending
			m_lineMaterial.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
			m_lineMaterial.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			// Turn backface culling off
			m_lineMaterial.SetInt("_Cull", (int) UnityEngine.Rendering.CullMode.Off);
			// Turn off depth writes
			m_lineMaterial.SetInt("_ZWrite", 0);
		}
	}
}
