/*
 * Static helpers for degree angles, vectors measured against a unit basis, smoothing, cubic
 * easing, point-to-segment distance and generic comparisons. Most methods are independent and keep
 * no state. The point-to-segment overloads all end in the seven-argument version.
 * LimitMaxDeviationAngle forwards to VecLimitDeviationAngleUtility, which uses
 * PerpendicularComponent. RandomUnitVectorOnXZPlane draws from Unity's random generator, and
 * IntervalComparison is the one helper that needs an instance.
 */
using System;
using UnityEngine;

public class MathUtility
{
    public MathUtility()
    {
    }

    public static bool AngleBetween(float angle, float A, float B)
    {
        // All three values are first brought into [0, 360); C# % keeps the dividend's sign, so -30
        // becomes (360 - 30) % 360 = 330.
        angle = (360f + (angle % 360f)) % 360f;
        A = (360f + (A % 360f)) % 360f;
        B = (360f + (B % 360f)) % 360f;
        if (A < B)
        {
            return (A <= angle) && (angle <= B);
        }
        // When A is not below B the range wraps through 0, so A = 300, B = 30 accepts 10; with A
        // equal to B this branch accepts every angle. Bounds are inclusive in both branches.
        return ((A <= angle) || (angle <= B));
    }

    /// <summary>
    /// Returns false when A lies strictly between D and 180 or strictly between 180 and 360 - D, so
    /// it accepts angles within D degrees of 0 on either side; A is not normalised. Example with D
    /// = 30: 20 and 350 give true, 90 gives false, and 180 gives true because both tests are
    /// strict.
    /// </summary>
    public static bool AngleInRange(float A, float D)
    {
        if (((A < (360f - D)) && (A > 180f)) || ((A > D) && (A < 180f)))
        {
            return false;
        }
        return true;
    }

    public static float CosFromDegrees(float angle)
    {
        // Converts degrees to radians with the factor pi/180 before taking the cosine.
        return UnityEngine.Mathf.Cos(angle * 0.01745329f);
    }

    public static float DegreesFromCos(float cos)
    {
        // Acos yields radians in [0, pi], and the factor 180/pi turns that into degrees in [0,
        // 180].
        return (float)(UnityEngine.Mathf.Acos(cos) * 57.2957763671875);
    }

    /// <summary>
    /// basis is treated as a unit vector, since its dot product with the unit direction is compared
    /// to a cosine. With insideOrOutside true, vectors inside the cone pass unchanged; with false,
    /// vectors outside pass. Any other vector is moved onto the cone's surface and keeps its
    /// length. Example: basis (0,0,1), cosine 0.5, source (2,0,0): dot 0 fails the inside test,
    /// perpendicular direction (1,0,0), sine 0.866, result (1.732, 0, 1).
    /// </summary>
    public static Vector3 VecLimitDeviationAngleUtility(bool insideOrOutside, Vector3 source, float cosineOfConeAngle, Vector3 basis)
    {
        float magnitude = source.magnitude;
        // A zero vector has no direction, so it is returned before the division.
        if (magnitude == 0f)
        {
            return source;
        }
        Vector3 direction = source / magnitude;
        float dot = Vector3.Dot(direction, basis);
        if (insideOrOutside)
        {
            if (dot >= cosineOfConeAngle)
            {
                return source;
            }
        }
        else if (dot <= cosineOfConeAngle)
        {
            return source;
        }
        // Rebuilds the vector from the cone's cosine along basis plus its sine along source's own
        // perpendicular direction, so the result stays in the plane of source and basis. If source
        // is parallel to basis, the perpendicular part is zero and only the parallel term remains.
        Vector3 perpendicularComponent = PerpendicularComponent(source, basis);
        float sine = (float) Math.Sqrt(1f - (cosineOfConeAngle * cosineOfConeAngle));
        Vector3 parallel = basis * cosineOfConeAngle;
        Vector3 perpendicular = perpendicularComponent.normalized * sine;
        return ((parallel + perpendicular) * magnitude);
    }

    public static Vector3 LimitMaxDeviationAngle(Vector3 source, float cosineOfConeAngle, Vector3 basis)
    {
        return VecLimitDeviationAngleUtility(true, source, cosineOfConeAngle, basis);
    }

    public static Vector3 RandomUnitVectorOnXZPlane()
    {
        // Flattens a random point from the unit sphere onto y = 0 and rescales it to length one,
        // giving a random horizontal direction.
        Vector3 insideUnitSphere = UnityEngine.Random.insideUnitSphere;
        insideUnitSphere.y = 0f;
        insideUnitSphere.Normalize();
        return insideUnitSphere;
    }

    /// <summary>
    /// unitBasis must have length one; for example source (3,4,0) on (1,0,0) gives (3,0,0), and
    /// PerpendicularComponent then gives (0,4,0).
    /// </summary>
    public static Vector3 ParallelComponent(Vector3 source, Vector3 unitBasis)
    {
        return unitBasis * Vector3.Dot(source, unitBasis);
    }

    public static Vector3 PerpendicularComponent(Vector3 source, Vector3 unitBasis)
    {
        return source - ParallelComponent(source, unitBasis);
    }

    public static Vector3 BlendIntoAccumulator(float smoothRate, Vector3 newValue, Vector3 smoothedAccumulator)
    {
        // The rate is clamped to [0, 1]: 0 keeps the accumulator and 1 takes newValue. Example:
        // accumulator 10, new value 20, rate 0.25 gives 12.5.
        return Vector3.Lerp(smoothedAccumulator, newValue, UnityEngine.Mathf.Clamp(smoothRate, 0f, 1f));
    }

    public static float BlendIntoAccumulator(float smoothRate, float newValue, float smoothedAccumulator)
    {
        return UnityEngine.Mathf.Lerp(smoothedAccumulator, newValue, UnityEngine.Mathf.Clamp(smoothRate, 0f, 1f));
    }

    /// <summary>
    /// A point farther than radius from center is moved back through the center by twice the radius
    /// and reappears on the opposite side. Example: center at the origin, radius 10, source
    /// (12,0,0): offset length 12, result (12 - 20, 0, 0) = (-8, 0, 0). Points on or inside the
    /// sphere are unchanged.
    /// </summary>
    public static Vector3 SphericalWrapAround(Vector3 source, Vector3 center, float radius)
    {
        Vector3 offset = source - center;
        float magnitude = offset.magnitude;
        if (magnitude > radius)
        {
            source += (offset / magnitude) * radius * -2f;
        }
        return source;
    }

    /// <summary>
    /// Time is clamped to [0, duration] and rescaled to [0, 2]. The first half grows as t cubed,
    /// and the second half mirrors it using (t - 2) cubed. Example with duration 2: t = 0.5 gives
    /// start + delta/16, t = 1 gives start + delta/2, and t = 2 gives start + delta.
    /// </summary>
    public static Vector3 EaseInOutCubic(float a_fT, Vector3 a_fStart, Vector3 a_fDelta, float a_fDuration)
    {
        if (a_fT < 0f)
        {
            a_fT = 0f;
        }
        else if (a_fT > a_fDuration)
        {
            a_fT = a_fDuration;
        }
        a_fT /= a_fDuration / 2f;
        if (a_fT < 1f)
        {
            return (((a_fDelta / 2f) * a_fT) * a_fT) * a_fT + a_fStart;
        }
        a_fT -= 2f;
        return (a_fDelta / 2f) * ((((a_fT * a_fT) * a_fT) + 2f)) + a_fStart;
    }

    /// <summary>
    /// Overloads that leave out an output pass a local dummy, so every path ends in the
    /// seven-argument version.
    /// </summary>
    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, ref float segmentProjection)
    {
        Vector3 chosenPoint = Vector3.zero;
        return PointToSegmentDistance(point, ep0, ep1, ref chosenPoint, ref segmentProjection);
    }

    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, ref Vector3 chosenPoint)
    {
        float segmentProjection = 0f;
        return PointToSegmentDistance(point, ep0, ep1, ref chosenPoint, ref segmentProjection);
    }

    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, ref Vector3 chosenPoint, ref float segmentProjection)
    {
        // The unit direction and length are computed here once. The overloads that take
        // segmentNormal and segmentLength let callers reuse them across many points.
        Vector3 segmentNormal = ep1 - ep0;
        float magnitude = segmentNormal.magnitude;
        segmentNormal *= 1f / magnitude;
        return PointToSegmentDistance(point, ep0, ep1, segmentNormal, magnitude, ref chosenPoint, ref segmentProjection);
    }

    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, Vector3 segmentNormal, float segmentLength, ref float segmentProjection)
    {
        Vector3 chosenPoint = Vector3.zero;
        return PointToSegmentDistance(point, ep0, ep1, segmentNormal, segmentLength, ref chosenPoint, ref segmentProjection);
    }

    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, Vector3 segmentNormal, float segmentLength, ref Vector3 chosenPoint)
    {
        float segmentProjection = 0f;
        return PointToSegmentDistance(point, ep0, ep1, segmentNormal, segmentLength, ref chosenPoint, ref segmentProjection);
    }

    /// <summary>
    /// Projects point onto the line from ep0 along the unit segmentNormal, clamps that projection
    /// to [0, segmentLength], and measures the distance to the clamped point. Example: ep0 (0,0,0),
    /// ep1 (10,0,0), point (4,3,0) gives projection 4, chosenPoint (4,0,0), distance 3. The point
    /// (-2,0,0) gives projection 0, chosenPoint ep0, distance 2.
    /// </summary>
    public static float PointToSegmentDistance(Vector3 point, Vector3 ep0, Vector3 ep1, Vector3 segmentNormal, float segmentLength, ref Vector3 chosenPoint, ref float segmentProjection)
    {
        float distance;
        segmentProjection = Vector3.Dot(segmentNormal, point - ep0);
        if (segmentProjection < 0f)
        {
            chosenPoint = ep0;
            segmentProjection = 0f;
            distance = (point - ep0).magnitude;
        }
        else if (segmentProjection > segmentLength)
        {
            chosenPoint = ep1;
            segmentProjection = segmentLength;
            distance = (point - ep1).magnitude;
        }
        else
        {
            chosenPoint = segmentNormal * segmentProjection;
            chosenPoint += ep0;
            distance = Vector3.Distance(point, chosenPoint);
        }
        return distance;
    }

    /// <summary>
    /// Returns -1 below the interval, 1 above it and 0 inside it, with both bounds included.
    /// </summary>
    public int IntervalComparison(float x, float lowerBound, float upperBound)
    {
        if (x < lowerBound)
        {
            return -1;
        }
        if (x > upperBound)
        {
            return 1;
        }
        return 0;
    }

    public static float Square(float a_x)
    {
        return (a_x * a_x);
    }

    /// <summary>
    /// Float form of the same curve, with the same clamping and the same two halves.
    /// </summary>
    public static float EaseInOutCubic(float a_fT, float a_fStart, float a_fDelta, float a_fDuration)
    {
        if (a_fT < 0f)
        {
            a_fT = 0f;
        }
        else if (a_fT > a_fDuration)
        {
            a_fT = a_fDuration;
        }
        a_fT /= a_fDuration / 2f;
        if (a_fT < 1f)
        {
            return ((((a_fDelta / 2f) * a_fT) * a_fT) * a_fT + a_fStart);
        }
        a_fT -= 2f;
        return (((a_fDelta / 2f) * ((((a_fT * a_fT) * a_fT) + 2f))) + a_fStart);
    }

    /// <summary>
    /// val is tested against max and then against min on its own, so if min exceeds max and val is
    /// below min, min wins.
    /// </summary>
    public static T Clamp<T>(T val, T min, T max) where T: IComparable<T>
    {
        T result = val;
        if (val.CompareTo(max) > 0)
        {
            result = max;
        }
        if (val.CompareTo(min) < 0)
        {
            result = min;
        }
        return result;
    }

    /// <summary>
    /// On ties b is returned, and Min does the same.
    /// </summary>
    public static T Max<T>(T a, T b) where T: IComparable<T>
    {
        if (a.CompareTo(b) > 0)
        {
            return a;
        }
        return b;
    }

    public static T Min<T>(T a, T b) where T: IComparable<T>
    {
        if (a.CompareTo(b) < 0)
        {
            return a;
        }
        return b;
    }
}
