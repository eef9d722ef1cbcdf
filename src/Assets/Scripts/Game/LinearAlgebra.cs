/*
 * Traces a grid path between two cells one axis step at a time and returns every cell after the
 * start, up to and including the destination. Equal points give an empty list.
 */
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

public static class LineOverlapCheck
{
	public static List<int2> GetSquaresInPath(int2 start, int2 destination)
	{
		int deltaX = destination.x - start.x;
		int deltaY = destination.y - start.y;
		int absDeltaX = Mathf.Abs(deltaX);
		int absDeltaY = Mathf.Abs(deltaY);
		int stepX = ((deltaX <= 0) ? (-1) : 1);
		int stepY = ((deltaY <= 0) ? (-1) : 1);
		int2 current = new int2(start.x, start.y);
		List<int2> list = new List<int2>();
		int stepsTakenX = 0;
		int stepsTakenY = 0;
		while (stepsTakenX < absDeltaX || stepsTakenY < absDeltaY)
		{
			// Steps along whichever axis is less far along at its next half-step, and ties go to
			// y. For example, (0,0) to (2,1) yields (1,0), (1,1), (2,1).
			if (((float)stepsTakenX + 0.5f) / (float)absDeltaX < ((double)stepsTakenY + 0.5) / (double)absDeltaY)
			{
				current.x += stepX;
				stepsTakenX++;
			}
			else
			{
				current.y += stepY;
				stepsTakenY++;
			}
			list.Add(new int2(current.x, current.y));
		}
		return list;
	}
}
