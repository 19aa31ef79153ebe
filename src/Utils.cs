/*
 * Static helpers for placement, selection and HUD code. One group turns player raycasts and sphere
 * casts into PlacementInfo results, including solving where two offset surfaces meet. Another
 * walks the transform hierarchy to find the prop or pipe that owns a hit. The rest format
 * durations, convert colours, find connection points by position and reinterpret float bits. The
 * cursor helpers read the FirstPersonController's stored raycastHits and raycastHitsCount.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Every component is float.MaxValue, far beyond any reachable position.
    /// </summary>
    public static Vector3 INVALID_VECTOR3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    // [DefaultExecutionOrder] values: lateDestruction runs after the default order (0), so a component that destroys
    // itself once its effects stop sees those started by the others in the same frame.
    public static class ExecutionOrder
    {
        public const int lateDestruction = 1000;
    }

    /// <summary>
    /// valid stays false unless a surface was found; the other fields are then left at their
    /// defaults.
    /// </summary>
    public class PlacementInfo
    {
        public bool valid = false;
        public Vector3 normal;
        public Vector3 position;
        public PlacementTargetProvider.PlacementTypes placeTypes;
    }

    /// <summary>
    /// Sweeps a pipe-sized sphere from origin to target against the Terrain layer only, and reports
    /// the contact point and normal of anything in the way.
    /// </summary>
    public static Utils.PlacementInfo GetObstructingNormal(Vector3 origin, Vector3 target, float pipeRadius)
    {
        var info = new Utils.PlacementInfo();

        Vector3 rayVector = target - origin;
        float rayLength = rayVector.magnitude;

        if (Physics.SphereCast(origin, pipeRadius, rayVector / rayLength, out var hit, rayLength, LayerMask.GetMask(new[] { "Terrain" })))
        {
            info.normal = hit.normal;
            info.position = hit.point;
            info.valid = true;
        }

        return info;
    }

    /// <summary>
    /// Each surface becomes a plane pushed out along its normal: the blocker found on the way from
    /// buildingFromPos by pipeRadius, the target in info by placementHeight. The two planes'
    /// intersection line is found and referencePoint is projected onto it. The method fails when
    /// nothing blocks the path, or when the normals are less than 90 degrees apart or parallel.
    /// </summary>
    public static Utils.PlacementInfo FindNearestPlaneIntersectionPoint(Vector3 buildingFromPos, Utils.PlacementInfo info, Vector3 referencePoint, float pipeRadius, float placementHeight)
    {
        var defaultInfo = new Utils.PlacementInfo() { valid = false };
        var placement1 = GetObstructingNormal(buildingFromPos, info.position, pipeRadius);
        if (!placement1.valid) return defaultInfo;

        var normal1 = placement1.normal;
        var normal2 = info.normal;

        // If the normals are pointing in the same direction, there will be no intersection point
        if (Vector3.Dot(normal1, normal2) > 0) return defaultInfo;

        // Direction vector of the intersection line (cross product of the normals)
        var lineDirection = Vector3.Cross(normal1, normal2);

        // If the cross product is zero, it means the normals are parallel and will never intersect
        if (Mathf.Abs(lineDirection.sqrMagnitude) < 0.00000001f) return defaultInfo;

        // Normalize the line direction
        lineDirection.Normalize();

        // Calculate the distance from the origin to the planes along their normals
        var d1 = Vector3.Dot(normal1, placement1.position + normal1 * pipeRadius);
        // Example: blocker normal (0,1,0) hit at (0,0,0) with pipeRadius 0.5 gives d1 = 0.5;
        // target normal (1,0,0) at (2,1,0) with placementHeight 0.25 gives d2 = 2.25.
        var d2 = Vector3.Dot(normal2, info.position + normal2 * placementHeight);

        // Find the point of intersection by solving the system of equations for the planes
        var invertedNormalDot = Vector3.Dot(normal1, normal1);
        var perpendicularNormalDot = Vector3.Dot(normal2, normal2);
        var normalDot = Vector3.Dot(normal1, normal2);

        // This is the determinant of the 2x2 system for x = a1*normal1 + b1*normal2, with
        // normal1·x = d1 and normal2·x = d2. It equals the cross product's squared length before
        // normalizing.
        var determinant = invertedNormalDot * perpendicularNormalDot - normalDot * normalDot;

        if (Mathf.Abs(determinant) < 0.00000001f) return defaultInfo; // Avoid division by zero

        // In the example both self-dots are 1 and normalDot is 0, so the determinant is 1, a1 =
        // 0.5, b1 = 2.25, and point = (2.25, 0.5, 0) lies on both planes.
        var a1 = (d1 * perpendicularNormalDot - d2 * normalDot) / determinant;
        var b1 = (d2 * invertedNormalDot - d1 * normalDot) / determinant;

        // Intersection point is given by:
        var point = a1 * normal1 + b1 * normal2;

        // Find the projected point along the line
        var t = Vector3.Dot(referencePoint - point, lineDirection);
        // With lineDirection (0,0,-1) and referencePoint (1,3,4), t = -4, giving (2.25, 0.5, 4),
        // the line point nearest referencePoint.
        var projectedPoint = point + t * lineDirection;

        var output = new Utils.PlacementInfo();
        output.position = projectedPoint;
        // The returned normal is the blocking surface's, not the target's.
        output.normal = placement1.normal;
        output.valid = true;
        return output;
    }

    /// <summary>
    /// LookRotation points local +Z along the normal; the 90-degree pitch about local X then swings
    /// local +Y onto it, so the object's up axis follows surfaceNormal.
    /// </summary>
    public static Vector3 alignObjectToSurface(Vector3 surfaceNormal)
    {
        Quaternion targetRotation = Quaternion.LookRotation(surfaceNormal, new Vector3(0, 1, 0));
        targetRotation *= Quaternion.Euler(90,0,0);
        return targetRotation.eulerAngles;

    }

    /// <summary>
    /// Nearest PropBehaviour on obj or any ancestor; null once the root is passed.
    /// </summary>
    public static PropBehaviour getPropBehaviour(Transform obj)
    {
        var property = obj.GetComponent<PropBehaviour>();
        if (property != null) return property;

        if (obj.parent == null) return null;

        return getPropBehaviour(obj.parent);
    }

    /// <summary>
    /// Checks only the nearest PropBehaviour; if it is not a T, higher ancestors are not searched.
    /// </summary>
    public static T getPropBehaviour<T>(Transform obj) where T : class
    {
        var base_component = getPropBehaviour(obj);

        if (base_component == null)
        {
            return null;
        }

        var child_component = base_component as T;

        if (child_component != null)
        {
            return child_component;
        }

        return null;
    }


    /// <summary>
    /// A redirect with a target answers for its object; one without a target is passed over and the
    /// climb continues.
    /// </summary>
    public static PipeBody getPipeBody(Transform obj)
    {
        var pipe = obj.GetComponent<PipeBody>();
        if (pipe != null) return pipe;

        var pipeRedirect = obj.GetComponent<PipeBodySelectionRedirect>();
        if (pipeRedirect != null && pipeRedirect.redirectTo != null) return pipeRedirect.redirectTo;

        if (obj.parent == null) return null;

        return getPipeBody(obj.parent);
    }

    public static GameObject getPropOrPipeOwner(Transform obj, out PropBehaviour ownerProp, out PipeBody ownerPipe)
    {
        ownerProp = getPropBehaviour(obj);
        // Props win: the pipe search runs only when no PropBehaviour exists up the chain, so a
        // pipe nested under a prop resolves to the prop.
        ownerPipe = ownerProp == null ? getPipeBody(obj) : null;
        if (ownerProp != null) return ownerProp.gameObject;
        if (ownerPipe != null) return ownerPipe.gameObject;
        return null;
    }

    public static Quaternion ComputeHologramRotation(Vector3 normal, float rotationAmount)
    {
        // Same base orientation as alignObjectToSurface, then a spin of rotationAmount degrees
        // about the object's own up axis, which lies along the normal.
        return Quaternion.LookRotation(normal, Vector3.up) * Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, rotationAmount, 0);
    }

    /// <summary>
    /// Depth-first pre-order: an object's own components first, then each child by sibling index.
    /// Walking transforms directly also reaches inactive children, so the order depends only on the
    /// hierarchy.
    /// </summary>
    public static List<T> getComponentsInChildrenFixedOrderIncludingDisabled<T>(GameObject obj) where T : class
    {
        var results = new List<T>();
        void process(GameObject current)
        {
            foreach (var component in current.GetComponents<T>())
            {
                results.Add(component);
            }

            for (int i = 0; i < current.transform.childCount; ++i)
            {
                process(current.transform.GetChild(i).gameObject);
            }
        }

        process(obj);
        return results;
    }

    public static GameObject findByName(GameObject obj, string name)
    {
        // Tests a child's name before descending into it, and obj itself is never matched. A match
        // deep under an earlier child beats a direct match on a later one.
        GameObject process(GameObject current)
        {
            foreach (Transform child in current.transform)
            {
                var component = child.gameObject;
                if (component.name == name) return component;

                var r = process(component);
                if (r != null) return r;
            }

            return null;
        }

        return process(obj);
    }

    public static PropBehaviour CheckPropUnderCursor(float maxDist)
    {
        FirstPersonController controller = PiperMain.p.game.playerObject;
        // Only the first stored hit is considered, and pipes are not skipped as they are in
        // GetAttachSurfaceAtCursor.
        if (controller.raycastHitsCount == 0) return null;

        RaycastHit firstHit = controller.raycastHits[0];
        if (firstHit.distance > maxDist) return null;

        return getPropBehaviour(firstHit.transform);
    }

    /// <summary>
    /// h is in degrees split into 60-degree sectors; s and v are in 0..1. Example: h = 90, s = v =
    /// 1 gives sector 1, f = 0.5, p = 0, q = t = 0.5, and the result is (0.5, 1, 0). Zero
    /// saturation gives grey at v.
    /// </summary>
    public static Color HSVToRGB(float h, float s, float v)
    {
        if (s == 0f) return new Color(v, v, v);
        float hf = h / 60f;
        int i = Mathf.FloorToInt(hf);
        float f = hf - i;
        float p = v * (1f - s);
        float q = v * (1f - s * f);
        float t = v * (1f - s * (1f - f));
        switch (i)
        {
            case 0: return new Color(v, t, p);
            case 1: return new Color(q, v, p);
            case 2: return new Color(p, v, t);
            case 3: return new Color(p, q, v);
            case 4: return new Color(t, p, v);
            default: return new Color(v, p, q);
        }
    }

    /// <summary>
    /// Picks the first stored hit that is neither a pipe nor owned by an excluded root, then
    /// accepts it only within maxDist and only if its collider has an enabled
    /// PlacementTargetProvider. Every other outcome returns valid false.
    /// </summary>
    public static Utils.PlacementInfo GetAttachSurfaceAtCursor(float maxDist, HashSet<GameObject> excludedRoots = null)
    {
        var controller = PiperMain.p.game.playerObject;
        var output = new Utils.PlacementInfo();
        int firstHitIndex = -1;

        for (int i = 0; i < controller.raycastHitsCount; i++)
        {
            var hitCollider = controller.raycastHits[i].collider;

            if (IsPipeCollider(hitCollider))
                continue;

            // Skip hits that belong to a root we should ignore.

            PropBehaviour hitOwnerProp;
            PipeBody hitOwnerPipe;

            // Pipe hits were already skipped, so hitOwner is a prop's GameObject or null;
            // excludedRoots must hold those prop GameObjects, not their children.
            var hitOwner = getPropOrPipeOwner(hitCollider.transform, out hitOwnerProp, out hitOwnerPipe);
            if (excludedRoots != null && excludedRoots.Contains(hitOwner))
            {
                continue;
            }

            firstHitIndex = i;
            break;
        }

        if (firstHitIndex == -1)
        {
            return output;
        }

        var firstHit = controller.raycastHits[firstHitIndex];

        // Only the chosen hit is checked against maxDist; no other hit is tried afterwards.
        if (firstHit.distance > maxDist) return output;

        // The provider must sit on the hit collider's own GameObject; parents are not searched.
        PlacementTargetProvider targetProvider = firstHit.collider.GetComponent<PlacementTargetProvider>();
        if (targetProvider == null || !targetProvider.enabled) return output;

        output.normal = targetProvider.GetPlacementNormal(firstHit.normal);
        output.position = targetProvider.GetPlacementPosition(firstHit.point);
        output.valid = true;
        output.placeTypes = targetProvider.AllowedPlacementTypes;

        return output;
    }


    // Check if a collider belongs to any kind of pipe (regular pipe body or intermediate sphere)
    private static bool IsPipeCollider(Collider collider)
    {
        // A PipeBody found directly, through a redirect or on an ancestor counts as pipe, and so
        // does an ancestor intermediate sphere or rack connector.
        return getPipeBody(collider.transform) != null ||
               collider.GetComponentInParent<IntermediatePipeSphereBehaviour>() != null ||
               collider.GetComponentInParent<RackConnectorCollider>() != null;
    }

    public static string SurfaceError(PlacementTargetProvider.PlacementTypes surface, PropPrototypeId id)
    {

        // Props without an entry default to Buildings. The surfaces are flags, so sharing any one
        // bit is enough; compatible surfaces return an empty message.
        PlacementTargetProvider.PlacementTypes targetProvider = Constants.propPlacementSettings.TryGetValue(id, out var placementSettings) ? placementSettings.placementSurface : PlacementTargetProvider.PlacementTypes.Buildings;
        if ((surface & targetProvider) == 0)
        {
            return "Incompatible surface";
        }
        return "";
    }

    /// <summary>
    /// Linear scan in slab order that skips free slots and connected points; returns the first
    /// point within 0.01 units of pos, or null.
    /// </summary>
    public unsafe static ConnectionPoint* FindUnconnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var point = world.connectionPoints.slabs.get(i);
            if (!point->slabHeader.allocated) continue;
            if (point->connectedTo != null) continue;

            Vec3f posF = (Vec3f)point->getPosition(world);
            if ((pos - posF).magnitude < 0.01f)
            {
                return point;
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as FindUnconnectedPointAt, keeping only connected points.
    /// </summary>
    public unsafe static ConnectionPoint* FindConnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var point = world.connectionPoints.slabs.get(i);
            if (!point->slabHeader.allocated) continue;
            if (point->connectedTo == null) continue;

            Vec3f posF = (Vec3f)point->getPosition(world);
            if ((pos - posF).magnitude < 0.01f)
            {
                return point;
            }
        }

        return null;
    }

    /// <summary>
    /// Null or empty strings come back unchanged; ToUpper uses the current culture.
    /// </summary>
    public static string FirstCharacterToUpper(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        return string.Format("{0}{1}", s.Substring(0, 1).ToUpper(), s.Substring(1));
    }

    /// <summary>
    /// A unit appears only when the remainder is strictly more than one of it, so exactly 60 prints
    /// "60s". Years count 365 days and seconds are floored. Example: 90061 gives "1d 1h 1m 1s".
    /// </summary>
    public static string formatSecondsAsTime(double seconds)
    {
        string stringBuild = "";
        double currentClockTime = seconds;
        if (currentClockTime > 31536000) //year
        {
            double timeYear = Math.Floor(currentClockTime / 31536000);
            currentClockTime -= timeYear * 60 * 60 * 24 * 365;
            stringBuild += $"{timeYear}y ";
        }
        if (currentClockTime > 86400) //day
        {
            double timeDay = Math.Floor(currentClockTime / 86400);
            currentClockTime -= timeDay * 60 * 60 * 24;
            stringBuild += $"{timeDay}d ";
        }
        if (currentClockTime > 3600)
        {
            double timeHour = Math.Floor(currentClockTime / 3600);
            currentClockTime -= timeHour * 60 * 60;
            stringBuild += $"{timeHour}h ";
        }
        if (currentClockTime > 60)
        {
            double timeMinute = Math.Floor(currentClockTime / 60);
            currentClockTime -= timeMinute * 60;
            stringBuild += $"{timeMinute}m ";
        }
        stringBuild += $"{Math.Floor(currentClockTime)}s";
        return stringBuild;
    }

    public static string formatSecondsAsTimeCompact(double seconds)
    {
        // Up to one hour the full form, including seconds, is used.
        if (seconds <= 3600)
        {
            return formatSecondsAsTime(seconds);
        }

        string stringBuild = "";
        double currentClockTime = seconds;

        if (currentClockTime > 31536000) //year
        {
            double timeYear = Math.Floor(currentClockTime / 31536000);
            currentClockTime -= timeYear * 60 * 60 * 24 * 365;
            stringBuild += $"{timeYear}y ";
        }
        if (currentClockTime > 86400) //day
        {
            double timeDay = Math.Floor(currentClockTime / 86400);
            currentClockTime -= timeDay * 60 * 60 * 24;
            stringBuild += $"{timeDay}d ";
        }

        // Above an hour, hours and minutes always print, even as zero, and seconds are dropped.
        // Example: 90000 gives "1d 1h 0m"; exactly 86400 gives "24h 0m".
        double timeHour = Math.Floor(currentClockTime / 3600);
        currentClockTime -= timeHour * 60 * 60;
        stringBuild += $"{timeHour}h ";

        double timeMinute = Math.Floor(currentClockTime / 60);
        stringBuild += $"{timeMinute}m";

        return stringBuild;
    }

    public static string FormatSubstrateRichPresenceStatus(double seconds)
    {
        if (seconds < 60)
        {
            return "Substrate ready";
        }

        // Truncates to whole minutes before splitting. Example: 3723 seconds is 62 minutes, giving
        // "Substrate in 1h 2m"; once days appear, zero hours and minutes still print.
        int totalMinutes = (int)(seconds / 60);
        int minutes = totalMinutes % 60;
        int hours = (totalMinutes / 60) % 24;
        int days = totalMinutes / 1440;

        if (days > 0)
        {
            return $"Substrate in {days}d {hours}h {minutes}m";
        }
        if (hours > 0)
        {
            return $"Substrate in {hours}h {minutes}m";
        }
        return $"Substrate in {minutes}m";
    }

    /// <summary>
    /// The cross product's length is |AB|·|AC|·sin(angle), so the tolerance is absolute: longer
    /// segments must be closer to a line to pass. Coincident points count as colinear.
    /// </summary>
    public static bool areColinear(Vector3 A, Vector3 B, Vector3 C, float tolerance = 1e-6f)
    {
        var AB = B - A;
        var AC = C - A;
        return Vector3.Cross(AB, AC).sqrMagnitude < tolerance * tolerance;
    }

    // C# modulus(%) is remainder, while mathematical modulus is what we want
    public static double fmod(double a, double b) => a - b * Math.Floor(a / b);
    /// <summary>
    /// The result takes the sign of b: fmod(-1, 3) = -1 - 3*Floor(-1/3) = 2, where -1 % 3 gives -1.
    /// With b = 0 both versions return NaN.
    /// </summary>
    public static float fmod(float a, float b) => a - b * MathF.Floor(a / b);

    /// <summary>
    /// All three fields share offset 0, so writing one and reading another reinterprets the same 32
    /// bits with no numeric conversion.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct IntFloat
    {
        [FieldOffset(0)] public int intValue;
        [FieldOffset(0)] public uint uintValue;
        [FieldOffset(0)] public float floatValue;
    }

    public static float reinterpretAsFloat(int i)
    {
        var intFloat = new IntFloat();
        intFloat.intValue = i;
        return intFloat.floatValue;
    }

    public static float reinterpretAsFloat(uint i)
    {
        var intFloat = new IntFloat();
        intFloat.uintValue = i;
        return intFloat.floatValue;
    }

    public static int reinterpretAsInt(float f)
    {
        var intFloat = new IntFloat();
        intFloat.floatValue = f;
        // Example: 1.0f reads back as 1065353216 (0x3F800000), its IEEE 754 bit pattern.
        return intFloat.intValue;
    }

    public static uint reinterpretAsUInt(float f)
    {
        var intFloat = new IntFloat();
        intFloat.floatValue = f;
        return intFloat.uintValue;
    }
}
