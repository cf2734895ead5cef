/*
 * Turns control points into a densely sampled Catmull-Rom curve and answers position and heading
 * queries by distance along it. SetPoints pads the control points, samples every segment through
 * CatmullRom and PointOnCurve, and builds a cumulative distance table alongside the samples.
 * GetPointForDistance finds the sample pair that brackets a distance and blends between them. The
 * caller keeps searchIndex between calls, so each lookup starts near where the last one stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CatmulRomSplineData
{
	/* The points after the catmull rom spline math is done */
	public Vector3[] points;
	/// <summary>
	/// Cumulative arc length at each sample: entry i is the summed straight-line distance from
	/// points[0] to points[i]. It is filled only by SetPoints, which must run before any lookup.
	/// </summary>
	float[] distanceToT;
    public Vector3[] originalControlPoints;

	void PointsForDistance(float targetDistance, out Vector3 start, out Vector3 end, out float TR, ref int searchIndex)
	{
		// Curves with fewer than four samples return zero vectors and TR 0.
		if (points.Length < 4)
		{
			start = Vector3.zero;
			end = Vector3.zero;
			TR = 0f;
			return;
		}

		int distanceCount = distanceToT.Length;
		float tdist = this.totalDistance;
		if (targetDistance >= tdist)
		{
			start = points[points.Length - 1];
			end = start;
			TR = 0f;
			return;
		}

		if (targetDistance <= 0f)
		{
			start = points[0];
			end = start;
			TR = 0f;
			return;
		}

		// Clamp the searchIndex in case someone passed us a bad value
		searchIndex = Mathf.Clamp(searchIndex, 0, distanceCount - 1);
		float searchDistance = distanceToT[searchIndex];
		if (searchDistance > targetDistance)
		{
			while (searchDistance > targetDistance && searchIndex > 0)
			{
				searchIndex--;
				searchDistance = distanceToT[searchIndex];
			}
		}

		// At this point we should know the searchDistance is valid (<= target distance) - however the next search distance may be larger
		// Search forward until either the next distance is larger than the target OR we run out of points
        while (searchDistance < targetDistance && searchIndex < distanceToT.Length - 1)
		{
			float nextSearchDistance = distanceToT[searchIndex+1];
			if (nextSearchDistance < targetDistance)
			{
				searchIndex++;
			}
			else
			{
				break;
			}
		}

		// Go ahead and calculate T: - 
		float sdist = distanceToT[searchIndex];
		float edist = tdist;
		// The last interval falls back to totalDistance as its end.
		if (searchIndex < distanceCount-2)
		{
			edist = distanceToT[searchIndex + 1];
		}
		
		// Example: with distances 0, 1, 3, 6 and target 2, the search stops at index 1, edist is
		// 3, and TR = (2-1)/(3-1) = 0.5, halfway between points[1] and points[2].
		TR = (targetDistance - sdist) / (edist - sdist);

		// Save off the start and end points
		start = points[searchIndex];
		if (searchIndex < points.Length-1)
		{
			end = points[searchIndex + 1];
		}
		else
		{
			end = points[searchIndex];
		}
	}

	public float totalDistance { get { return distanceToT[distanceToT.Length - 1]; } }

	/* PUBLIC STUFF!
	 */
	public Vector3 GetPointForDistance(float targetDistance, ref int searchIndex)
	{
		Vector3 start, end;
		float T;
		PointsForDistance( targetDistance, out start, out end, out T, ref searchIndex );
		return Vector3.Lerp(start,end,T);
	}

	public void GetPositionWithRotationBanking(float targetDistance, ref int searchIndex, float lookAhead, Vector3 forward, out Vector3 position, ref Quaternion rotation, out float bankingVelocity)
	{
		Vector3 frontPos = GetPointForDistance(targetDistance, ref searchIndex);
		position = frontPos;

		// Both copies start at the current sample; only the future copy is moved by the look-ahead
		// query.
		int futureSearchIndex = searchIndex;
		int pastSearchIndex = searchIndex;

		GetPointForDistance(targetDistance + lookAhead, ref futureSearchIndex);

		Vector3 euler = rotation.eulerAngles;

		// When the look-ahead stays on the same sample, the pair is widened by one sample forward,
		// or backward near the end, so the heading is taken from two different points.
		if (pastSearchIndex == futureSearchIndex)
		{
			if (searchIndex < points.Length - 2)
			{
				futureSearchIndex++;
			}
			else if (pastSearchIndex > 0)
			{
				pastSearchIndex--;
			}
		}

		Vector3 pastPos = points[pastSearchIndex];
		Vector3 futurePos = points[futureSearchIndex];

		euler = Quaternion.LookRotation((futurePos - pastPos).normalized).eulerAngles;
		// Holds the unsigned angle in degrees between forward and the travel direction.
		float dot = Vector3.Angle(forward, (futurePos - pastPos).normalized);
		Vector3 cross = Vector3.Cross(forward, (futurePos - pastPos).normalized);

		// Zeroing z removes roll, so the rotation only turns and pitches toward the curve.
		euler.z = 0;

		rotation = Quaternion.Euler(euler);

		// In Unity's left-handed axes, cross.y is positive when the path bends to the right of
		// forward. Example: forward (0,0,1) and direction (1,0,0) give 90 degrees, returned as
		// -90.
		if (cross.y > 0)
		{
			dot = -dot;
		}
		bankingVelocity = dot;

	}

    public void SetPoints(Vector3[] pnts, int samples)
    {
        originalControlPoints = new Vector3[pnts.Length];
        Array.Copy(pnts, originalControlPoints, pnts.Length);
        
        // last step, we add two dummy control points, first/last control point added to beginning/end
        Vector3[] controlPoints = new Vector3[pnts.Length + 2];
        // Repeating the first and last points makes the curve start and end exactly on them. At
        // least two points are needed, so the padded array reaches the four that CatmullRom
        // requires.
        controlPoints[0] = pnts[0];
        Array.Copy(pnts, 0, controlPoints, 1, pnts.Length);
        controlPoints[controlPoints.Length - 1] = pnts[pnts.Length - 1];

		points = null;
		CatmullRom(controlPoints, out points, samples);

		// Build up our distance map
		distanceToT = new float[points.Length];

		// Summed in double and stored as float, so rounding does not build up over many samples.
		double distance = 0;
		Vector3 previous = points[0];
		distanceToT[0] = 0;
		for (int i = 1; i < points.Length; ++i)
		{
			Vector3 here = points[i];
			distance += Vector3.Distance(previous, here);
			previous = here;
			distanceToT[i] = (float)distance;
		}
	}

	// Part of the two 'public' functions, returns derived points when supplied with a list of control points
    bool CatmullRom(Vector3[] inCoordinates, out Vector3[] outCoordinates, int samples)
    {
        if (inCoordinates.Length < 4)
        {
            outCoordinates = null;
            return false;
        }
        List<Vector3> allPoints = new List<Vector3>(inCoordinates.Length * samples);
        // Each interior segment i (from padded point i to i+1) gets samples evenly spaced values
        // of t. Example: 3 points and samples 10 give 5 padded points, 2 segments, 20 samples,
        // plus the final point, for 21 in all.
        for (int i = 1; i < inCoordinates.Length - 2; i++)
        {
            for (int j = 0; j < samples; j++)
            {
                allPoints.Add(PointOnCurve(inCoordinates[i - 1], inCoordinates[i], inCoordinates[i + 1], inCoordinates[i + 2], (1f / samples) * j));
            }
        }
        // The loop never reaches t = 1, so the last real control point is added explicitly.
        allPoints.Add(inCoordinates[inCoordinates.Length - 2]);
        outCoordinates = allPoints.ToArray();

        return true;
    }

    Vector3 PointOnCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 newPoint = new Vector3();
        // Uniform Catmull-Rom weights in nested form. At t = 0 they are 0, 1, 0, 0, giving p1; at
        // t = 1 they are 0, 0, 1, 0, giving p2.
        float x0 = ((-t + 2) * t - 1) * t * 0.5f;
        float x1 = (((3 * t - 5) * t) * t + 2) * 0.5f;
        float x2 = ((-3 * t + 4) * t + 1) * t * 0.5f;
        float x3 = ((t - 1) * t) * t * 0.5f;
        newPoint.x = p0.x * x0 + p1.x * x1 + p2.x * x2 + p3.x * x3;
        newPoint.y = p0.y * x0 + p1.y * x1 + p2.y * x2 + p3.y * x3;
        newPoint.z = p0.z * x0 + p1.z * x1 + p2.z * x2 + p3.z * x3;
        return newPoint;
    }

}
