/*
 * Models one transit cable span between two endpoints, each a depot, a pole or nothing, as a
 * value-type machine record. It builds a cubic Bezier curve from the endpoints' attach and control
 * points. It samples that curve into index-aligned tables of parameter and cumulative length for
 * two rails, offset half a unit to either side, and answers position, rotation and curvature
 * queries by searching those tables. ResetAttachPointsFromCurrentEndPoints refreshes the geometry
 * and rebuilds the tables every lookup reads, and EnsureDirection calls it after swapping the
 * ends. Lookups that run past either end hand off to the neighbouring cable found through the pole
 * at that end, and GetDepot walks from pole to pole until it reaches a depot.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// The struct is held by value, so its mutating methods change the stored cable only when they are
/// called through a reference to it, as GetDepot does with ref var cable.
/// </summary>
[Serializable]
public struct TransitCableInstance : IMachineInstance<TransitCableInstance, TransitCableDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public TransitCableDefinition _myDef;
    /// <summary>
    /// Holds two ends. Index 0 is the start of the curve and the end IsUpstream tests against, and
    /// index 1 is the far end. EnsureDirection may swap the two.
    /// </summary>
    public CableEndPoint[] endPoints;
    public List<Vector3Int> occupiedSpaces;
    /// <summary>
    /// The primary depot, held untyped: a typed reference back into a machine struct from inside its
    /// own layout is a layout cycle the .NET type loader rejects.
    /// </summary>
    GenericMachineInstanceRef _primaryDepot;
    /// <summary>
    /// The secondary depot, held untyped as _primaryDepot is.
    /// </summary>
    GenericMachineInstanceRef _secondaryDepot;
    /// <summary>
    /// The primary depot, typed again from _primaryDepot.
    /// </summary>
    public MachineInstanceRef<TransitDepotInstance> primaryDepot
    {
        // The typed reference is rebuilt on every read from the three stored fields, and the
        // setter packs those fields back through GenericMachineInstanceRef.Create.
        get => new MachineInstanceRef<TransitDepotInstance>(_primaryDepot._index, _primaryDepot._instanceId, _primaryDepot._typeIndex);
        set => _primaryDepot = GenericMachineInstanceRef.Create(in value);
    }
    /// <summary>
    /// The secondary depot, typed again from _secondaryDepot.
    /// </summary>
    public MachineInstanceRef<TransitDepotInstance> secondaryDepot
    {
        get => new MachineInstanceRef<TransitDepotInstance>(_secondaryDepot._index, _secondaryDepot._instanceId, _secondaryDepot._typeIndex);
        set => _secondaryDepot = GenericMachineInstanceRef.Create(in value);
    }
    /// <summary>
    /// The attach and control points are taken from the endpoints. The sampled curve runs only from
    /// controlPointA to controlPointB, and lookups treat each attach-to-control stretch as a
    /// straight line.
    /// </summary>
    public Vector3 attachPointA;
    public Vector3 controlPointA;
    /// <summary>
    /// These are the handles built by SetControlPointHandles. Every Bezier call here uses
    /// controlPointA, controlAOut, controlBIn and controlPointB, in that order.
    /// </summary>
    public Vector3 controlAIn;
    public Vector3 controlAOut;
    public Vector3 attachPointB;
    public Vector3 controlPointB;
    public Vector3 controlBIn;
    public Vector3 controlBOut;
    public bool isFrontAttachedA;
    public bool isFrontAttachedB;
    /// <summary>
    /// The shared length that all lookups take as input is the shorter of the two rail lengths.
    /// Each rail length is that rail's last cumulative entry plus 2.
    /// </summary>
    public float distance;
    public float leftDistance;
    public float rightDistance;
    /// <summary>
    /// The three tables are index-aligned. Entry i of paramMapping is the Bezier parameter where
    /// leaf piece i ends, and entry i of each distance map is that rail's cumulative length up to
    /// the same point. Each leaf appends to all three together, so they must stay the same length.
    /// </summary>
    public List<float> leftDistanceMapping;
    public List<float> paramMapping;
    public List<float> rightDistanceMapping;
    /// <summary>
    /// EnsureDirection flips isMovingUpstream on these batches when the ends swap, because
    /// direction is judged against the order of the endpoints.
    /// </summary>
    public List<TransitBatchInstance> stalledBatches;
    /// <summary>
    /// GetUpstreamCable and GetDownstreamCable toggle this flag when a pole's link points back at
    /// this cable. It decides which endpoint those two methods try first, and the change persists
    /// into later calls.
    /// </summary>
    public bool hasReversedEndPts;

    /// <summary>
    /// The value 2 serves both as the far handle scale and as the two one-unit end stretches added
    /// to each rail length. The value 0.2 is the near handle scale and one operand of the Min in
    /// GetPosForCar.
    /// </summary>
    public const float BEZIER_CONSTANT_BIG = 2f;
    public const float BEZIER_CONSTANT_SMALL = 0.2f;

    public TransitCableDefinition myDef { get => _myDef; set => _myDef = value; }
    public FunctionContainerForMachineInstance<TransitCableInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref TransitCableInstance inst) { return ref inst.commonInfo; }
    public ref GridInfo GetGridInfoRef(ref TransitCableInstance inst) { return ref inst.gridInfo; }
    public ref PowerInfo GetPowerInfoRef(ref TransitCableInstance inst) { return ref inst.powerInfo; }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;

    /// <summary>
    /// Efficiency is not stored on the cable. It is computed by the definition's function
    /// container, which is passed this instance by reference.
    /// </summary>
    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Arrays and lists go through the copy helpers, while vectors, flags and lengths are plainly
    /// assigned. The three mapping tables must be copied together to keep their index alignment.
    /// </summary>
    public void CopyFrom(in TransitCableInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
        WELVEREL_Utils.CopySimpleStructArray(ref endPoints, in src.endPoints);
        WELVEREL_Utils.CopySimpleStructArray(ref occupiedSpaces, in src.occupiedSpaces);
        primaryDepot = src.primaryDepot;
        secondaryDepot = src.secondaryDepot;
        attachPointA = src.attachPointA;
        controlPointA = src.controlPointA;
        controlAIn = src.controlAIn;
        controlAOut = src.controlAOut;
        attachPointB = src.attachPointB;
        controlPointB = src.controlPointB;
        controlBIn = src.controlBIn;
        controlBOut = src.controlBOut;
        isFrontAttachedA = src.isFrontAttachedA;
        isFrontAttachedB = src.isFrontAttachedB;
        distance = src.distance;
        leftDistance = src.leftDistance;
        rightDistance = src.rightDistance;
        // Stalled batches use the batch type's own list copy rather than the simple struct helper.
        TransitBatchInstance.CopyFrom(ref stalledBatches, in src.stalledBatches);
        WELVEREL_Utils.CopySimpleStructArray(ref paramMapping, in src.paramMapping);
        WELVEREL_Utils.CopySimpleStructArray(ref leftDistanceMapping, in src.leftDistanceMapping);
        WELVEREL_Utils.CopySimpleStructArray(ref rightDistanceMapping, in src.rightDistanceMapping);
    }

    /// <summary>
    /// Pairs this cable's reference with its length. GetDepot compares these summaries with
    /// Contains to detect loops.
    /// </summary>
    public TransitDepotInstance.CableSummary MakeSummary()
    {
        return new TransitDepotInstance.CableSummary
        {
            cableRef = this.CreateRef<TransitCableInstance>(),
            distance = distance,
        };
    }

    /// <summary>
    /// Reorders the ends so that prevConn, the end shared with the previous cable in a walk, sits
    /// at index 0. It then hands the far end back through prevConn so that a caller can pass it on
    /// to the next cable. If prevConn does not match endpoint 1, no swap happens.
    /// </summary>
    public void EnsureDirection(ref CableEndPoint prevConn)
    {
        if (prevConn.IsSameRef(endPoints[1]))
        {
            // The front-connection flag describes how this cable meets the end, so it is kept from
            // this cable's own entry rather than taken from prevConn.
            var holder = endPoints[1].isFrontConnection;
            endPoints[1] = endPoints[0];
            endPoints[0] = prevConn;
            endPoints[0].isFrontConnection = holder;
            ResetAttachPointsFromCurrentEndPoints();

            // After the swap, upstream and downstream have traded places relative to the indices,
            // so every stalled batch reverses its flag to keep moving the same physical way.
            for (int i = 0; i < stalledBatches.Count; i++)
            {
                var batch = stalledBatches[i];
                batch.isMovingUpstream = !batch.isMovingUpstream;
                stalledBatches[i] = batch;
            }
        }
        prevConn = endPoints[1];
        MachineInstanceRef<TransitCableInstance> myRef = this.CreateRef<TransitCableInstance>();
        // Each pole endpoint is asked to refresh its pivots for this cable, and is told whether it
        // sits at the start end, index 0.
        for (int i = 0; i < endPoints.Length; i++)
        {
            if (endPoints[i].type == MachineTypeEnum.TransitPole)
            {
                endPoints[i].myRef.Get<TransitPoleInstance>().RefreshPivots(myRef, i == 0);
            }
        }
    }

    /// <summary>
    /// Copies the attach points, control points and front flags from both endpoints, then rebuilds
    /// the handles and the distance tables in that order.
    /// </summary>
    public void ResetAttachPointsFromCurrentEndPoints()
    {
        isFrontAttachedA = endPoints[0].isFrontConnection;
        attachPointA = endPoints[0].GetCablePt();
        controlPointA = endPoints[0].GetControlPoint();

        isFrontAttachedB = endPoints[1].isFrontConnection;
        attachPointB = endPoints[1].GetCablePt();
        controlPointB = endPoints[1].GetControlPoint();

        // This must run before RecalculateDistance, because the sampled curve uses controlAOut and
        // controlBIn.
        SetControlPointHandles(in attachPointA, in controlPointA, in controlPointB, in attachPointB, out controlAIn, out controlAOut, out controlBIn, out controlBOut);

        RecalculateDistance();
    }

    /// <summary>
    /// Clears all three tables, then samples the whole curve from parameter 0 to 1 in one recursive
    /// pass. Afterwards it sets both rail lengths and the shared distance.
    /// </summary>
    private void RecalculateDistance()
    {
        paramMapping.Clear();
        leftDistanceMapping.Clear();
        rightDistanceMapping.Clear();

        // The rails begin half a unit either side of controlPointA, along the cross product of the
        // starting tangent with world up. The left rail lies on the plus side of that cross
        // product and the right rail on the minus side.
        Vector3 rightDirAtStart = WELVEREL_Utils.Cross(WELVEREL_Utils.BezierTangent(in controlPointA, in controlAOut, in controlBIn, in controlPointB, 0f), Vector3.up).normalized;
        Vector3 startOffset = WELVEREL_Utils.Multiply(in rightDirAtStart, 0.5f);
        Vector3 leftOffsetConPt = WELVEREL_Utils.Add(in controlPointA, in startOffset);
        Vector3 rightOffsetConPt = WELVEREL_Utils.Subtract(in controlPointA, in startOffset);
        // Only the table side effects matter here, so the returned length and the end positions
        // are discarded.
        RailDistanceMappingHelper(0f, 1f, in controlPointA, leftOffsetConPt, rightOffsetConPt, out _, out _, out _);

        // Adding 2 covers the one-unit end stretch at each end, which lookups handle by lerping
        // between attach and control points. For example, a last left entry of 8.3 gives a
        // leftDistance of 10.3. If the right rail comes to 9.7, distance becomes 9.7.
        leftDistance = leftDistanceMapping[leftDistanceMapping.Count - 1] + BEZIER_CONSTANT_BIG;
        rightDistance = rightDistanceMapping[rightDistanceMapping.Count - 1] + BEZIER_CONSTANT_BIG;
        var leftIsShorter = leftDistance < rightDistance;
        distance = leftIsShorter ? leftDistance : rightDistance;
    }

    /// <summary>
    /// Measures the span from start to end by its straight chord. A span longer than 0.25 is split
    /// and measured through recursion, and a shorter span becomes a leaf that appends to the
    /// tables. The method returns the centre-line length, while the rail lengths go only into the
    /// tables.
    /// </summary>
    private float RailDistanceMappingHelper(float start, float end, in Vector3 startPos, Vector3 lstartPos, Vector3 rstartPos, out Vector3 endPos, out Vector3 lPos, out Vector3 rPos)
    {
        endPos = WELVEREL_Utils.Bezier(in controlPointA, in controlAOut, in controlBIn, in controlPointB, end);
        Vector3 rightDirAtEnd = WELVEREL_Utils.Cross(WELVEREL_Utils.BezierTangent(in controlPointA, in controlAOut, in controlBIn, in controlPointB, end), Vector3.up).normalized;
        Vector3 endOffset = WELVEREL_Utils.Multiply(in rightDirAtEnd, 0.5f);
        lPos = WELVEREL_Utils.Add(in endPos, in endOffset);
        rPos = WELVEREL_Utils.Subtract(in endPos, in endOffset);
        float thisDistance = WELVEREL_Utils.Distance(startPos, endPos);
        float lThisDistance = WELVEREL_Utils.Distance(lstartPos, lPos);
        float rThisDistance = WELVEREL_Utils.Distance(rstartPos, rPos);
        // For example, a chord of 1.0 gives ceil(1.0 × 1.25 / 0.25), which is 5 equal parameter
        // steps. Each step's chord is about 0.2, so each becomes a leaf. Any step still longer
        // than 0.25 splits again.
        if (thisDistance > 0.25f)
        {
            float accumDist = 0f;
            int numInbetweens = WELVEREL_Utils.CeilToInt(thisDistance * 1.25f / 0.25f);
            var paramDist = end - start;
            var dividedParamDist = paramDist / numInbetweens;
            float inbStart;
            var prevInbStart = start;
            var prevInbPos = startPos;
            var prevLInbPos = lstartPos;
            var prevRInbPos = rstartPos;
            for (int i = 0; i < numInbetweens; i++)
            {
                inbStart = prevInbStart;
                prevInbStart += dividedParamDist;
                // The sub-spans run in parameter order, and each starts from the previous one's
                // end positions on all three lines. This keeps the leaves contiguous and the
                // tables sorted by parameter.
                accumDist += RailDistanceMappingHelper(inbStart, prevInbStart, in prevInbPos, prevLInbPos, prevRInbPos, out endPos, out lPos, out rPos);
                prevInbPos = endPos;
                prevLInbPos = lPos;
                prevRInbPos = rPos;
            }

            // The returned length is the sum of the child chords, which is closer to the arc
            // length than this span's single chord.
            return accumDist;
        }
        else
        {
            // The running sum is continued once the map holds an entry. The first leaf is stored
            // as its own piece length, and each later leaf adds to the cumulative total.
            if (leftDistanceMapping.Count > 0)
            {
                leftDistanceMapping.Add(lThisDistance + leftDistanceMapping[leftDistanceMapping.Count - 1]);
                rightDistanceMapping.Add(rThisDistance + rightDistanceMapping[rightDistanceMapping.Count - 1]);
            }
            else
            {
                leftDistanceMapping.Add(lThisDistance);
                rightDistanceMapping.Add(rThisDistance);
            }
            // Only the parameter at the end of the leaf is recorded, and its start is the previous
            // entry or 0.
            paramMapping.Add(end);
        }
        return thisDistance;
    }

    /// <summary>
    /// The handles extend along each end's attach-to-control direction, so the curve leaves
    /// controlPointA continuing the line from attachPointA and reaches controlPointB along the line
    /// from attachPointB. For example, with attachPointA at (0,0,0) and controlPointA at (0,0,1),
    /// controlAOut is (0,0,3) and controlAIn is (0,0,0.2).
    /// </summary>
    public static void SetControlPointHandles(in Vector3 attachPointA, in Vector3 controlPointA, in Vector3 controlPointB, in Vector3 attachPointB, out Vector3 controlAIn, out Vector3 controlAOut, out Vector3 controlBIn, out Vector3 controlBOut)
    {
        // Vectors from attach pt to control point
        Vector3 aDirectToCon = WELVEREL_Utils.DirectionTo(in attachPointA, in controlPointA);
        Vector3 bDirectToCon = WELVEREL_Utils.DirectionTo(in attachPointB, in controlPointB);

        Vector3 scaledDir = WELVEREL_Utils.Multiply(in aDirectToCon, BEZIER_CONSTANT_SMALL);
        controlAIn = WELVEREL_Utils.Add(in scaledDir, in attachPointA);
        scaledDir = WELVEREL_Utils.Multiply(in aDirectToCon, BEZIER_CONSTANT_BIG);
        controlAOut = WELVEREL_Utils.Add(in scaledDir, in controlPointA);

        scaledDir = WELVEREL_Utils.Multiply(in bDirectToCon, BEZIER_CONSTANT_BIG);
        controlBIn = WELVEREL_Utils.Add(in scaledDir, in controlPointB);
        scaledDir = WELVEREL_Utils.Multiply(in bDirectToCon, BEZIER_CONSTANT_SMALL);
        controlBOut = WELVEREL_Utils.Add(in scaledDir, in attachPointB);
    }

    /// <summary>
    /// Returns true when the given depot is endpoint 0, the end this cable treats as upstream.
    /// </summary>
    public bool IsUpstream(MachineInstanceRef<TransitDepotInstance> testRef)
    {
        return endPoints[0].myRef.Equals(testRef);
    }

    public bool IsUpstream(MachineInstanceRef<TransitPoleInstance> testRef)
    {
        return endPoints[0].myRef.Equals(testRef);
    }

    /// <summary>
    /// Follows the cable forward toward endpoint 1, or backward toward endpoint 0, until it reaches
    /// a depot. At each pole it crosses onto the pole's other cable. Every cable crossed is
    /// appended to cables, which the caller owns. A missing end, a repeated cable or an unknown
    /// endpoint type returns INVALID_REFERENCE.
    /// </summary>
    public MachineInstanceRef<TransitDepotInstance> GetDepot(bool goForward, ref List<TransitDepotInstance.CableSummary> cables)
    {
        ref var conn = ref endPoints[goForward ? 1 : 0];

        switch (conn.type)
        {
            case MachineTypeEnum.TransitDepot:
                return conn.myRef.Cast<TransitDepotInstance>();
            case MachineTypeEnum.NONE:
                {
                    return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
                }
            case MachineTypeEnum.TransitPole:
                {
                    // The pole is asked for its cable other than the one with this instance id. An
                    // invalid result means the line stops at this pole.
                    var cableRef = conn.myRef.Get<TransitPoleInstance>().GetOtherCable(commonInfo.instanceId);
                    if (cableRef.IsValid())
                    {
                        ref var cable = ref cableRef.Get();
                        var newSummary = cable.MakeSummary();
                        // A summary already in the list means the walk has come back to a cable it
                        // crossed, so it stops instead of recursing forever.
                        if (cables.Contains(newSummary))
                        {
                            Debug.Log("Found Loop while getting Depot!");
                            return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
                        }
                        cables.Add(newSummary);
                        // If the shared pole is the next cable's endpoint 0, the walk continues
                        // toward that cable's endpoint 1, and otherwise back toward its endpoint
                        // 0, so it always moves away from the pole.
                        return cable.GetDepot(cable.IsUpstream(conn.myRef.Cast<TransitPoleInstance>()), ref cables);
                    }
                    return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
                }
            default:
                Debug.LogError($"Unhandled connection type {conn.myRef}");
                return MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
        }
    }

    /// <summary>
    /// Asks the pole at the upstream end, endpoint 0 or endpoint 1 when hasReversedEndPts is set,
    /// for its upstream cable. Depot or empty ends give INVALID_REFERENCE.
    /// </summary>
    public MachineInstanceRef<TransitCableInstance> GetUpstreamCable()
    {
        var endId = hasReversedEndPts ? 1 : 0;
        if (endPoints[endId].myRef.typeIndex == MachineTypeEnum.TransitPole && endPoints[endId].IsValid())
        {
            ref var pole = ref endPoints[endId].myRef.Get<TransitPoleInstance>();
            // A pole naming this cable as its upstream cable means this end is really the
            // downstream one, so the other end is tried instead.
            if (pole.upstreamCable.instanceId == commonInfo.instanceId)
            {
                Debug.LogError($"Had to reverse upstream cable for {this.CreateRef<TransitCableInstance>()} using pole {pole.CreateRef<TransitPoleInstance>()}");
                (int, int) temp = (endId, 1 - endId);
                endId = temp.Item2;
                // The flag is flipped before the second pole is checked, so it stays flipped even
                // if that check fails.
                hasReversedEndPts = !hasReversedEndPts;
                if (endPoints[endId].myRef.typeIndex == MachineTypeEnum.TransitPole && endPoints[endId].IsValid())
                {
                    ref var deepPole = ref endPoints[endId].myRef.Get<TransitPoleInstance>();
                    // Both poles pointing back at this cable leave no consistent upstream, so the
                    // lookup fails rather than return itself.
                    if (deepPole.upstreamCable.instanceId == commonInfo.instanceId)
                    {
                        Debug.LogError($"Couldn't find upstream cable for {this.CreateRef<TransitCableInstance>()} using poles {pole.CreateRef<TransitPoleInstance>()}({temp.Item1}) and {deepPole.CreateRef<TransitPoleInstance>()}({temp.Item2})");
                        return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
                    }
                    return deepPole.upstreamCable;
                }
                return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
            }
            return pole.upstreamCable;
        }
        return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
    }

    /// <summary>
    /// This mirrors GetUpstreamCable with the endpoints and the pole link reversed. It starts at
    /// endpoint 1, or endpoint 0 when hasReversedEndPts is set.
    /// </summary>
    public MachineInstanceRef<TransitCableInstance> GetDownstreamCable()
    {
        var endId = hasReversedEndPts ? 0 : 1;
        if (endPoints[endId].myRef.typeIndex == MachineTypeEnum.TransitPole && endPoints[endId].IsValid())
        {
            ref var pole = ref endPoints[endId].myRef.Get<TransitPoleInstance>();
            if (pole.downstreamCable.instanceId == commonInfo.instanceId)
            {
                Debug.LogError($"Had to reverse downstream cable for {this.CreateRef<TransitCableInstance>()} using pole {pole.CreateRef<TransitPoleInstance>()}");
                (int, int) temp = (endId, 1 - endId);
                endId = temp.Item2;
                hasReversedEndPts = !hasReversedEndPts;
                if (endPoints[endId].myRef.typeIndex == MachineTypeEnum.TransitPole && endPoints[endId].IsValid())
                {
                    ref var deepPole = ref endPoints[endId].myRef.Get<TransitPoleInstance>();
                    if (deepPole.downstreamCable.instanceId == commonInfo.instanceId)
                    {
                        Debug.LogError($"Couldn't find downstream cable for {this.CreateRef<TransitCableInstance>()} using poles {pole.CreateRef<TransitPoleInstance>()}({temp.Item1}) and {deepPole.CreateRef<TransitPoleInstance>()}({temp.Item2})");
                        return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
                    }
                    return deepPole.downstreamCable;
                }
                return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
            }
            return pole.downstreamCable;
        }
        return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
    }

    /// <summary>
    /// Estimates how the other rail's length compares with the queried rail's at a point, from the
    /// leaf piece lengths. It returns 1 within one unit of either end and when no leaf is found.
    /// </summary>
    public float GetInsideCurveRatio(float dist, bool isOnLeft)
    {
        // On the left the distance is used as given, and on the right it is measured from the
        // other end.
        float fromEnd = isOnLeft ? dist : distance - dist;
        float oDist = isOnLeft ? leftDistance : rightDistance;

        // Rescales from the shared distance to the chosen rail's length. For example, with
        // distance 10 and rightDistance 11, a fromEnd of 5 becomes 5.5.
        float adjustedDist = fromEnd * oDist / distance;

        if (adjustedDist <= 1f || adjustedDist >= distance - 1f)
        {
            return 1f;
        }

        List<float> distanceMap = isOnLeft ? leftDistanceMapping : rightDistanceMapping;
        float distanceMapParam = ConvertDistanceToBezierParameter(adjustedDist, distanceMap);

        // Finds the first leaf whose end parameter lies beyond the point, which is the leaf that
        // contains it.
        for (int i = 0; i < paramMapping.Count; i++)
        {
            if (paramMapping[i] > distanceMapParam)
            {
                float thisLeftPieceLength = leftDistanceMapping[i] - (i > 0 ? leftDistanceMapping[i - 1] : 0f);
                float thisRightPieceLength = rightDistanceMapping[i] - (i > 0 ? rightDistanceMapping[i - 1] : 0f);

                // This is the other rail's piece length over this rail's. For example, on the
                // left, with a left piece of 0.2 and a right piece of 0.18, the ratio is 0.9.
                float equalityRatio = isOnLeft ? thisRightPieceLength / thisLeftPieceLength : thisLeftPieceLength / thisRightPieceLength;

                float previousBezierParam = i > 0 ? paramMapping[i - 1] : 0f;
                float howFarBetweenEndsParam = (distanceMapParam - paramMapping[i]) / (paramMapping[i] - previousBezierParam);
                float howFarOutWeAre = 1f;

                // The previous leaf's ratio is blended in by howFarBetweenEndsParam. The first
                // leaf has no previous one, so 1 stands in for it.
                if (i > 0)
                {
                    float prevLeftPieceLength = leftDistanceMapping[i - 1] - (i > 1 ? leftDistanceMapping[i - 2] : 0f);
                    float prevRightPieceLength = rightDistanceMapping[i - 1] - (i > 1 ? rightDistanceMapping[i - 2] : 0f);
                    howFarOutWeAre = isOnLeft ? prevRightPieceLength / prevLeftPieceLength : prevLeftPieceLength / prevRightPieceLength;
                }
                return (equalityRatio * howFarBetweenEndsParam) + (howFarOutWeAre * (1f - howFarBetweenEndsParam));
            }
        }
        return 1f;
    }

    /// <summary>
    /// Places a car whose back and front sample points sit offset behind and ahead of dist along
    /// the chosen rail. It returns their midpoint and faces the car from back to front. When the
    /// previous car's point given in prevPos is too close, it moves dist forward and retries once.
    /// </summary>
    public Vector3 GetPosForCar(ref float dist, float offset, bool isOnLeft, out Quaternion rot, ref Vector3 prevPos, float thresholdDistSqr)
    {
        var actualDist = isOnLeft ? dist : distance - dist;

        // The back point lies behind in travel order on both sides, because right-side distances
        // run from the other end.
        var backPos = GetPositionOnCable(isOnLeft ? actualDist - offset : actualDist + offset, isOnLeft, out _);

        if (thresholdDistSqr > 0f)
        {
            var prevAndBackDistSqr = WELVEREL_Utils.SqrDistance(backPos, in prevPos);

            // When the back point lies inside the threshold, the Min takes the negative half-gap.
            // For example, a threshold of 4 (2 units) and a gap of 1.5 give (1.5 − 2) × 0.5, which
            // is −0.25, so dist grows by 0.25. The retry passes a threshold of 0, so it cannot
            // loop.
            if (prevAndBackDistSqr < thresholdDistSqr)
            {
                dist -= WELVEREL_Utils.Min(BEZIER_CONSTANT_SMALL, (Mathf.Sqrt(prevAndBackDistSqr) - Mathf.Sqrt(thresholdDistSqr)) * 0.5f);
                return GetPosForCar(ref dist, offset, isOnLeft, out rot, ref prevPos, 0f);
            }
        }

        var frontPos = GetPositionOnCable(isOnLeft ? actualDist + offset : actualDist - offset, isOnLeft, out _);

        var componentDir = frontPos - backPos;

        var componentDist = componentDir.magnitude;

        var halfDir = WELVEREL_Utils.Multiply(in componentDir, 0.5f);
        var midPos = WELVEREL_Utils.Add(in halfDir, in backPos);

        // On tight curves the chord between the two sample points falls short of 2 × offset. The
        // facing direction is then pushed along the centre-line forward from GetPos, by 20 times
        // the shortfall. Only the rotation changes, not the returned position.
        if (componentDist < offset * 2f) // If the two points are closer than they should be, fix that
        {
            GetPos(dist, isOnLeft, out Quaternion tempRot);
            var tempFwd = tempRot * Vector3.forward;

            var correction = WELVEREL_Utils.Multiply(in tempFwd, (offset * 2f - componentDist) * 20f);
            componentDir = WELVEREL_Utils.Add(in correction, in componentDir);
        }

        rot = Quaternion.LookRotation(componentDir, Vector3.up);
        // This is the point the next car's call compares against.
        prevPos = isOnLeft ? frontPos : backPos;
        return midPos;
    }

    /// <summary>
    /// Samples the position at dist on a rail, counted from endpoint 0, or from endpoint 1 when
    /// isReversed is set. The rotation always faces along the curve's tangent, whichever way the
    /// car travels.
    /// </summary>
    public Vector3 GetNonDirectionalPosAlongCable(in float dist, bool isOnLeft, bool isReversed, out Quaternion rot)
    {
        var actualDist = isReversed ? distance - dist : dist;

        var retVal = GetPositionOnCable(actualDist, isOnLeft, out var fwd);

        rot = Quaternion.LookRotation(fwd, Vector3.up);
        return retVal;
    }

    /// <summary>
    /// Turns a distance along a rail into a Bezier parameter. It first guesses a table index
    /// proportionally, then walks backward or forward to the two entries that bracket the distance,
    /// and interpolates linearly between their parameters. Callers here pass values above 1, so the
    /// guess is never negative.
    /// </summary>
    public float ConvertDistanceToBezierParameter(float targetDistance, List<float> distMapForDir)
    {
        // Subtracting 1 lines the distance up with the tables, which begin after the one-unit
        // start stretch counted in the +2 of RecalculateDistance.
        float adjDist = targetDistance - 1f; // I hate this! It needs it for some reason...

        // This guess assumes the leaves are evenly spaced. For example, a map of [0.2, 0.4, 0.6,
        // 0.8] with an adjusted distance of 0.5 gives floor(0.5 × 4 / 0.8), which is 2.
        var beginInd = WELVEREL_Utils.FloorToInt(adjDist * paramMapping.Count / WELVEREL_Utils.Last(distMapForDir));

        if (beginInd >= paramMapping.Count)
        {
            beginInd = paramMapping.Count - 1;
        }

        var rightDistAccum = distMapForDir[beginInd];

        // In the same example, entry 2 (0.6) is past 0.5, so the walk moves back to entry 1 (0.4).
        // The fraction is (0.5 − 0.4) / 0.2, which is 0.5, giving a parameter halfway between 0.5
        // and 0.75, which is 0.625.
        if (rightDistAccum > adjDist)
        {
            while (beginInd-- >= 1)
            {
                if (distMapForDir[beginInd] <= adjDist)
                {
                    var fraction = (adjDist - distMapForDir[beginInd]) / (rightDistAccum - distMapForDir[beginInd]);
                    return paramMapping[beginInd + 1] * fraction + paramMapping[beginInd] * (1f - fraction);
                }
                rightDistAccum = distMapForDir[beginInd];
            }
            // If we passed the end without returning, we're on the very left side
            var setFraction = adjDist / rightDistAccum;
            // This interpolates from parameter 0 at distance 0 up to the end of the first leaf.
            return paramMapping[0] * setFraction;
        }
        else
        {
            // When the guessed entry is at or below the target, the walk moves forward to the
            // first entry at or beyond it and interpolates from the previous one.
            while (beginInd++ < distMapForDir.Count)
            {
                if (distMapForDir[beginInd] >= adjDist)
                {
                    var fraction = (adjDist - rightDistAccum) / (distMapForDir[beginInd] - rightDistAccum);
                    return paramMapping[beginInd] * fraction + paramMapping[beginInd - 1] * (1f - fraction);
                }
                rightDistAccum = distMapForDir[beginInd];
            }
            // If we passed the end without returning, we're on the very right side
            return paramMapping[paramMapping.Count - 1];
        }
    }

    /// <summary>
    /// Returns a point offset to one side of the curve at a given distance along the chosen rail,
    /// with the local forward direction. Distances before the start or past the end continue onto
    /// the upstream or downstream cable, possibly across several cables. With no such cable, the
    /// end stretches extrapolate.
    /// </summary>
    public Vector3 GetPositionOnCable(float orientedDistance, bool isOnLeft, out Vector3 fwd, float offset = 0.5f)
    {
        if (orientedDistance < 0f)
        {
            var upstreamRef = GetUpstreamCable();
            if (upstreamRef.IsValid())
            {
                ref var upstream = ref upstreamRef.Get();
                // The negative distance counts back from the upstream cable's far end. For
                // example, −1.5 becomes that cable's distance minus 1.5.
                var upRetVal = upstream.GetPositionOnCable(orientedDistance + upstream.distance, isOnLeft, out fwd, offset);
                return upRetVal;
            }
        }
        else if (orientedDistance > distance)
        {
            var downstreamRef = GetDownstreamCable();
            if (downstreamRef.IsValid())
            {
                ref var downstream = ref downstreamRef.Get();
                var downRetVal = downstream.GetPositionOnCable(orientedDistance - distance, isOnLeft, out fwd, offset);
                return downRetVal;
            }
        }

        var flippedOffset = isOnLeft ? offset : -offset;

        var oppositeDistance = isOnLeft ? leftDistance : rightDistance;

        // This converts the shared distance to the chosen rail's length before the end tests and
        // the table lookup.
        var adjustedDistance = orientedDistance * oppositeDistance / distance;

        // Within the first unit, the point moves along the straight attach-to-control line. An
        // unclamped lerp lets negative distances continue behind attachPointA.
        if (adjustedDistance <= 1f)
        {
            fwd = controlPointA - attachPointA;
            var dir = Quaternion.LookRotation(fwd, Vector3.up) * Vector3.left;
            // We use unclamped so that it can extrapolate
            var posBasis = Vector3.LerpUnclamped(attachPointA, controlPointA, adjustedDistance);

            var sideOffset = WELVEREL_Utils.Multiply(in dir, flippedOffset);
            return WELVEREL_Utils.Add(in posBasis, in sideOffset);
        }
        else if (oppositeDistance - adjustedDistance <= 1f)
        {
            // Within the last unit, the lerp runs back from attachPointB by the remaining
            // distance.
            fwd = attachPointB - controlPointB;
            var dir = Quaternion.LookRotation(fwd, Vector3.up) * Vector3.left;
            var posBasis = Vector3.LerpUnclamped(attachPointB, controlPointB, oppositeDistance - adjustedDistance);

            var sideOffset = WELVEREL_Utils.Multiply(in dir, flippedOffset);
            return WELVEREL_Utils.Add(in posBasis, in sideOffset);
        }

        // Each side searches its own rail's table. The point is then offset along the tangent's
        // cross product with up, to the left for positive offsets and the other way when isOnLeft
        // is false.
        var actualParam = ConvertDistanceToBezierParameter(adjustedDistance, isOnLeft ? leftDistanceMapping : rightDistanceMapping);

        var calculatedPos = WELVEREL_Utils.Bezier(in controlPointA, in controlAOut, in controlBIn, in controlPointB, actualParam);
        fwd = WELVEREL_Utils.BezierTangent(in controlPointA, in controlAOut, in controlBIn, in controlPointB, actualParam);
        var rightDir = WELVEREL_Utils.Cross(fwd, Vector3.up).normalized;

        var rightOffset = WELVEREL_Utils.Multiply(in rightDir, flippedOffset);
        return WELVEREL_Utils.Add(in calculatedPos, in rightOffset);
    }

    /// <summary>
    /// Gives the centre-of-lane position and a rotation facing the travel direction. Left travel
    /// runs from endpoint 0, and right travel from endpoint 1. The end stretches use clamped lerps,
    /// so this method never extrapolates.
    /// </summary>
    public Vector3 GetPos(float dist, bool isOnLeft, out Quaternion rot)
    {
        var offset = isOnLeft ? 0.5f : -0.5f;
        var actualDist = isOnLeft ? dist : distance - dist;

        // If it's within 1 of either end, interpolate between the attach and control points of that end
        if (actualDist <= 1f)
        {
            var dir = controlPointA - attachPointA;
            if (!isOnLeft) dir *= -1f;
            rot = Quaternion.LookRotation(dir, Vector3.up);
            var rightDir = isOnLeft ? rot * Vector3.left : rot * Vector3.right;
            var posBasis = WELVEREL_Utils.LerpClamped(in attachPointA, in controlPointA, actualDist);

            var sideOffset = WELVEREL_Utils.Multiply(in rightDir, offset);
            return WELVEREL_Utils.Add(in posBasis, in sideOffset);
        }
        else if (distance - actualDist <= 1f)
        {
            var dir = attachPointB - controlPointB;
            if (!isOnLeft) dir *= -1f;
            rot = Quaternion.LookRotation(dir, Vector3.up);
            var rightDir = isOnLeft ? rot * Vector3.left : rot * Vector3.right;
            var posBasis = WELVEREL_Utils.LerpClamped(in attachPointB, in controlPointB, distance - actualDist);
            var sideOffset = WELVEREL_Utils.Multiply(in rightDir, offset);
            return WELVEREL_Utils.Add(in posBasis, in sideOffset);
        }

        // Both sides use the shorter rail's table with the unscaled distance, unlike
        // GetPositionOnCable, which scales to each rail.
        var actualParam = ConvertDistanceToBezierParameter(actualDist, leftDistance <= rightDistance ? leftDistanceMapping : rightDistanceMapping);

        var calculatedPos = WELVEREL_Utils.Bezier(in controlPointA, in controlAOut, in controlBIn, in controlPointB, actualParam);
        var fwd = WELVEREL_Utils.BezierTangent(in controlPointA, in controlAOut, in controlBIn, in controlPointB, actualParam).normalized;

        var rightDir2 = WELVEREL_Utils.Cross(fwd, Vector3.up).normalized;

        var rightOffset = WELVEREL_Utils.Multiply(in rightDir2, offset);
        var retPos = WELVEREL_Utils.Add(in calculatedPos, in rightOffset);

        // Right-side travel runs toward endpoint 0, so the facing direction is reversed.
        var fwdDir = isOnLeft ? fwd : -fwd;
        rot = Quaternion.LookRotation(fwdDir, Vector3.up);

        return retPos;
    }

    public void SimUpdate(float dt)
    {
    }

    /// <summary>
    /// Returns the cable itself plus all cargo from stalled batches and from active depot batches
    /// assigned to this cable. Nothing is emptied here, as the erase preview calls this too;
    /// OnDeconstruct drops the batches.
    /// </summary>
    public List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        var retList = new List<ResourceStack>();

        // The cable's own resource is refunded as a single unit.
        retList.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));

        for (int i = 0; i < stalledBatches.Count; i++)
        {
            for (int j = 0; j < stalledBatches[i].currentLoad.Length; j++)
            {
                var currRes = stalledBatches[i].currentLoad[j].typeId;
                var currResCount = stalledBatches[i].currentLoad[j].count;
                var currResMaxStackSize = SaveState.GetResInfoFromId(currRes).maxStackCount;

                // Cargo is split into full stacks plus a remainder. For example, 250 items with a
                // stack limit of 100 give stacks of 100, 100 and 50.
                while (currResCount >= currResMaxStackSize)
                {
                    retList.Add(ResourceStack.CreateSimpleStack(currRes, currResMaxStackSize));
                    currResCount -= currResMaxStackSize;
                }

                retList.Add(ResourceStack.CreateSimpleStack(currRes, currResCount));
            }
        }

        // Each depot holds the batches bound for it, so both depots are searched.
        foreach (var depotRef in new[] { primaryDepot, secondaryDepot })
        {
            if (depotRef.IsValid())
            {
                ref var depot = ref depotRef.Get();
                for (int i = 0; i < depot.myBatches.Length; i++)
                {
                    ref var batch = ref depot.myBatches[i];
                    // A depot batch belongs to this cable when the depot's cable entry at the
                    // batch's cableIndex has this instance id. UnloadBatch appends its cargo to
                    // the same list.
                    if (batch.isActive && depot.cables[batch.cableIndex].cableRef.instanceId == commonInfo.instanceId)
                    {
                        batch.UnloadBatch(ref retList);
                    }
                }
            }
        }

        return retList;
    }
}
