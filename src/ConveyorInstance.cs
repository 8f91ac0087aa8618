using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;
using FMODUnity;

/// <summary>
/// I am still not sure what the 'correct' way to use classes with MachineInstance is, specifically
/// whether base machine classes should do basic stuff, but avoiding virtual function calls is a nice perf boost.
/// Also they can be treated as structs which is very nice
/// </summary>
[Serializable]
public struct ConveyorInstance : IMachineInstance<ConveyorInstance, ConveyorDefinition>, IMachineInstance<ConveyorInstance>, IUntypedMachineInstance
{
    [Serializable]
    public class BeltData
    {
        public GameObject beltVisuals;
        public GameObject lightsObj;
        public Transform cp1Handle, cp1, cp2, cp2Handle;
        public bool canConnectStart = true;
        public bool canConnectEnd = true;
        public float length;
        [NonSerialized] public bool hasStartConnection;
        [NonSerialized] public bool hasEndConnection;
#pragma warning disable 0169
        [NonSerialized] BeltData _startConnectionOtherData;
        [NonSerialized] public BeltData _endConnectionOtherData;
#pragma warning restore 0169
        public BeltData startConnectionOtherData { get => _startConnectionOtherData; }
        public BeltData endConnectionOtherData { get => _endConnectionOtherData; }

        [Header("Spline definition")]
        public bool useBezier = true;

        public virtual void SetStartConnection(BeltData newConnection)
        {
            _startConnectionOtherData = newConnection;
            hasStartConnection = true;
        }
        public virtual void SetEndConnection(BeltData newConnection)
        {
            _endConnectionOtherData = newConnection;
            hasEndConnection = true;
        }
        public virtual void DisconnectStart()
        {
            if (hasStartConnection)
            {
                hasStartConnection = false;
                // Disconnecting one end also clears the matching end on the other belt. The
                // has-flag is cleared first, so the mutual calls stop after one round trip.
                if(startConnectionOtherData.hasEndConnection) startConnectionOtherData.DisconnectEnd();
                _startConnectionOtherData = null;
            }
        }
        public virtual void DisconnectEnd()
        {
            if (hasEndConnection)
            {
                hasEndConnection = false;
                if(endConnectionOtherData.hasStartConnection) endConnectionOtherData.DisconnectStart();
                _endConnectionOtherData = null;
            }
        }
        public bool ConnectStart(BeltData otherData)
        {
            // Both sides must allow the link. Each side then records the other, keeping the pair
            // symmetric.
            if(canConnectStart && otherData.canConnectEnd)
            {
                SetStartConnection(otherData);
                otherData.SetEndConnection(this);
                return true;
            }
            return false;
        }
        public bool ConnectEnd(BeltData otherData)
        {
            if (canConnectEnd && otherData.canConnectStart)
            {
                SetEndConnection(otherData);
                otherData.SetStartConnection(this);
                return true;
            }
            return false;
        }
    }

    public const float BELT_CURVED_LENGTH = 0.766942f;
    public const float BELT_RAMP_LENGTH = 1.434535f; //seems to work for arbitrary slight changes in offset, so it is a good fit

    public enum BeltShape
    {
        Straight = 0,
        Clockwise,
        Counterclockwise,
        Up,
        Down,
        Hub,
        Vertical,
        NumTypes
    };

    public enum HubConnType {
        None = 0,
        Input,
        Output
    }

    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    public ConveyorDefinition _myDef;
    public ConveyorDefinition myDef {
        get => _myDef;
        set => _myDef = value;
    }

    public FunctionContainerForMachineInstance<ConveyorInstance> funcStruct { get => _myDef.funcContainer; }

    /// <summary>
    /// I might be able to just replace all of these ref getter fields with this extension.
    /// Yes! It works. (and .SelfIOMachineInfo when I want an IIOMachineInfo instead of CommonMachineInfo)
    /// Wonder which is faster, direct offset field access or function, lol
    /// </summary>
    /// <param name="inst"></param>
    /// <returns></returns>
    public ref CommonMachineInfo GetCommonInfoRef(ref ConveyorInstance inst) => ref inst.commonInfo;

    public ref GridInfo GetGridInfoRef(ref ConveyorInstance inst) => ref inst.gridInfo;
    public ref PowerInfo GetPowerInfoRef(ref ConveyorInstance inst) => ref inst.powerInfo;

    //I prefer to not hide local variables  much, but theres just so many grid and power variables and this saves like 30 lines maybe

    public GridInfo GetMyGridInfo() => gridInfo;
    public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;

    public int numInventories { get => commonInfo.inventories.Length; }

    public float curEfficiency { get => funcStruct.getCurEfficiency(ref this); }

    public void SetGameObjReference(GameObject obj) => commonInfo.refGameObj = obj;

    public BeltShape beltShape;
    public float myLength;
    public Vector3Int outputPosition;

    public int curResCount;
    public ResTransportData[] curResPositions;

    public bool isRamp;
    public bool changedShape;
    public int beltIndex, beltIndexWithHeights, numBelts;
    public bool buildBackwards;

    public ConveyorConnection[] hubConns;
    public HubConnType[] hubStates;
    public int nextTakeIndex;
    public int nextGiveIndex;

    public bool inputBottom;
    public int verticalHeight;
    public int topYawRot;

    public bool isHub { get => beltShape == BeltShape.Hub; }
    public bool isVerticalBelt { get => beltShape == BeltShape.Vertical; }

    public ConveyorConnection mainOutputRef;
    public ConveyorConnection mainInputRef;
    public bool canUseOutputRef, canUseInputRef;

    public float beltSpeed;

    public void SimUpdate(float dt)
    {

    }

    void IMachineInstance<ConveyorInstance>.CopyFrom(in ConveyorInstance src) => this.CopyFrom(in src);

    /// <summary>
    /// read only and deconstruct both call this so it might as well stay here. I might be able to shorten it with maybe dupeMachine too.
    /// Notably it doesnt take from inserters, which I should fix.
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref ConveyorInstance me)
    {
       return me.TakeAll(false, true);
    }
    public static List<ResourceStack> PeekResourcesToTake(ref ConveyorInstance me) => me.TakeAll(false, false);

    /// <summary>
    /// This is only used by recipe reset, which doesnt seem to function at all on inserters. And The other time its called its for vacuums. 
    /// So this should be fine.
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static List<ResourceStack> TakeAll(ref ConveyorInstance me) => me.TakeAll(true, false);

    private List<ResourceStack> TakeAll(bool shouldTake, bool includeRootObj)
    {
        List<ResourceStack> toReturn = new List<ResourceStack>();

        //Include this object in the deconstruct, just one belt section is too annoying
        //Additionally, we want to use this object, even if it wasnt transiting resources
        if(includeRootObj)
            toReturn.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, isVerticalBelt ? gridInfo.dims.y : 1));

        for (int i = 0; i < curResCount; ++i)
        {
            toReturn.Add(ResourceStack.CreateSimpleStack(curResPositions[i].resType, 1));
        }

        // Only the count is reset. Stale entries stay in the array but are beyond curResCount and
        // are ignored.
        if (shouldTake)
            curResCount = 0;

        return toReturn;
    }

    ///One of the very most commonly used methods in the game, deserves SIMD at some point en mass

    /// <summary>
    /// beltspace is the position of the belt as a continuous variable between 0 and myLength.
    /// idx is in summary that
    /// </summary>
    /// <param name="me"></param>
    /// <param name="stack"></param>
    /// <param name="posToRemoveFrom"></param>
    /// <param name="filterType"></param>
    /// <param name="maxCount"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TakeAvailableRes(ref ConveyorInstance me, out ResourceStack stack, in Vector3Int posToRemoveFrom, int filterType, int maxCount) => me.TakeAvailableRes(out stack, in posToRemoveFrom, filterType, maxCount);
    private bool TakeAvailableRes(out ResourceStack stack, in Vector3Int posToRemoveFrom, int filterType, int maxCount)
    {
        // maxCount 0 or an empty belt returns an empty stack at once, without computing the pickup
        // range.
        if (maxCount == 0 ||  curResCount == 0)
        {
            stack = ResourceStack.CreateEmptyStack();
            return false;
        }

        GetMinMaxBeltRangeForPosition(in posToRemoveFrom, out float minBeltRange, out float maxBeltRange);

        int foundCount = 0;
        for (int i = 0; i < curResCount; ++i)
        {
            if(maxCount <= 0)
                break;

            if (filterType < 0 || curResPositions[i].resType == filterType)
            {
                if(curResPositions[i].beltPos <= maxBeltRange && curResPositions[i].beltPos >= minBeltRange)
                {
                    maxCount--;
                    foundCount++;

                    // With no filter, the first matching item fixes the type. All later items
                    // taken in this call must have that same type, so the returned stack holds a
                    // single resource id.
                    if (filterType < 0)
                        filterType = curResPositions[i].resType;
                    
                    // The post-decrement keeps i on the same slot. RemoveResAt shifts the next
                    // item down into that slot, so the following iteration checks it instead of
                    // skipping it.
                    RemoveResAt(i--);
                }
            }
        }
        if (foundCount > 0)
        {
            stack = ResourceStack.CreateSimpleStack(filterType, foundCount);
        }
        else {

            stack = ResourceStack.CreateEmptyStack();
        }

        return foundCount > 0;
    }

    /// <summary>
    /// This may be faster than AddResources because it doesnt use a float bounds check, but I want to benchmark
    /// Theres potentially a shit ton of calls to this method. (belts remaining meaning? Old note)
    /// AddResources implementation needs to stay here because its used by ConveyorResourceManager
    /// </summary>
    /// <param name="me"></param>
    /// <param name="resId"></param>
    /// <param name="remainder"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AddResources(ref ConveyorInstance me, int resId, out int remainder, int count = 1) => me.AddResources(resId, out remainder, count);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AddResourcesAtPosition(ref ConveyorInstance me, int resId, out int remainder, in Vector3Int posToAddAt, int count = 1)
    {
        me.GetMinMaxBeltRangeForPosition(in posToAddAt, out float minBeltRange, out float maxBeltRange);
        return me.AddResourcesInternal(resId, out remainder, count, minBeltRange, maxBeltRange);
    }

    private bool AddResourcesInternal(int resId, out int remainder, int count, float minBeltRange, float maxBeltRange)
    {
        // The first unit goes into the given range. Any further units fall back to the whole belt
        // (0 to myLength) through AddResources.
        if (!FindInserterDropSpot(resId, out float beltPos, out int index, minBeltRange, maxBeltRange))
        {
            remainder = count;
            return false;
        }

        var newTrans = new ResTransportData() { resType = resId, beltPos = beltPos };
        AddResAt(newTrans, index);
        
        // One item has already been placed, so remainder can never be more than count - 1 from
        // here on.
        remainder = count - 1;
        // Each recursive call places one item and sets remainder to what is left. As soon as one
        // fails, the method still returns true, because at least one item was placed; the caller
        // reads the unplaced count from remainder.
        while (remainder > 0)
        {
            if (!AddResources(resId, out remainder, remainder))
                return true;
        }

        return true;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AddResources(int resId, out int remainder, int count)
    {
        return AddResourcesInternal(resId, out remainder, count, 0, myLength);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool CanAcceptResourceFromInserter(ref ConveyorInstance me, int resId, in Vector3Int posToAddAt)
    {
        me.GetMinMaxBeltRangeForPosition(in posToAddAt, out float minBeltRange, out float maxBeltRange);
        return me.FindInserterDropSpot(resId, out _, out _, minBeltRange, maxBeltRange);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void GetMinMaxBeltRangeForPosition(in Vector3Int worldVoxelPos, out float minBeltRange, out float maxBeltRange)
    {
        // Every non-vertical shape uses the whole belt, whatever voxel is given.
        minBeltRange = 0f;
        maxBeltRange = myLength;

        if (beltShape == BeltShape.Vertical)
        {
            // For vertical belts, each voxel layer covers one unit of belt length. A layer at
            // height h relative to minPos maps to the range h to h+1, clamped to myLength.
            var localPos = worldVoxelPos.y - gridInfo.minPos.y;

            // When the input is at the top, belt distance counts downward. Example: with dims.y 4,
            // layer 0 maps to local position 3.
            if (!inputBottom)
                localPos = gridInfo.dims.y - localPos - 1;

            minBeltRange = WELVEREL_Utils.Max(0f, localPos);
            maxBeltRange = WELVEREL_Utils.Min(myLength, localPos + 1f);
        }
    }

    public bool FindInserterDropSpot(int resId, out float beltPos, out int index, float minBeltRange, float maxBeltRange)
    {
        index = 0;
        beltPos = (minBeltRange + maxBeltRange) * 0.5f;
        // Negative resource ids and empty or inverted ranges are rejected. The out values are
        // still set, to the midpoint and index 0.
        if(resId < 0 || minBeltRange >= maxBeltRange)
            return false;

        // A hub only takes an item when it is completely empty. The midpoint position and index 0
        // are used as they are.
        if(isHub)
            return curResCount == 0;

        // Items are treated as 0.42 long. Half of that (0.21) is kept clear at each end, so an
        // item dropped here never hangs past the belt. Example: on a straight belt of length 1,
        // the usable range is 0.21 to 0.79.
        var belt_min_available_space = WELVEREL_Utils.Max(0.42f / 2, minBeltRange);
        var belt_max_available_space = WELVEREL_Utils.Min(maxBeltRange, myLength - 0.42f / 2);

        //Dont allow dropping on belt parts that have a belt that feeds into it
        if(canUseInputRef && mainInputRef.IsConveyor() && belt_min_available_space > minBeltRange)
        {
            ref var inConv = ref mainInputRef.Get<ConveyorInstance>();
            belt_min_available_space = WELVEREL_Utils.Max(minBeltRange, inConv.GetSpacingAfter());
        }
        if (canUseOutputRef && mainOutputRef.IsConveyor() && belt_max_available_space < maxBeltRange)
        {

            ref var outConv = ref mainOutputRef.Get<ConveyorInstance>();
            // GetSpacingBefore is zero or negative. Adding it to myLength pulls the upper limit
            // back by how far the next belt's first item reaches backwards into this one.
            belt_max_available_space = WELVEREL_Utils.Min(maxBeltRange, myLength + outConv.GetSpacingBefore());
        }
        // The drop position is the middle of the range, and it may move at most one item length
        // (0.42) either way. Example: for a range 0 to 1 the middle is 0.5, so the spot must land
        // between 0.08 and 0.92 before other items are counted.
        belt_min_available_space = WELVEREL_Utils.Max(beltPos - 0.42f, belt_min_available_space);
        belt_max_available_space = WELVEREL_Utils.Min(beltPos + 0.42f, belt_max_available_space);

        //Reduce available space where anything exists
        for (int i = 0; i < curResCount; ++i)
        {
            var pos = curResPositions[i].beltPos;
            // Items within one spacing above the current lower limit push that limit past
            // themselves. index ends just after the last such item, which keeps curResPositions
            // sorted when the new item is inserted there.
            if (pos - belt_min_available_space <= 0.42f)
            {
                belt_min_available_space = WELVEREL_Utils.Max(belt_min_available_space, pos + 0.42f);
                index = i + 1;
            }
            // Items within one spacing below the current upper limit pull that limit down to one
            // spacing before themselves.
            if (belt_max_available_space - pos <= 0.42f)
            {
                belt_max_available_space = WELVEREL_Utils.Min(belt_max_available_space, pos - 0.42f);
            }
        }

        //an item whose pos is overlapping other items i this command, but not the current items, or any other items I think
        //shouldnt be able to prevent enqueuing new items. The previous logic didnt ensure that the position wasnt overlapping,
        //but took the min of the two values const. This means that the option with the LARGEST gap was chosen, which is pretty dumb
        //Sometimes the gap wasnt overlapping though because the gap was negative meaning that the original position was probably overlapping
        if (belt_min_available_space > belt_max_available_space || index >= curResPositions.Length)
        {
            return false;
        }

        // The new item lands as close to the middle of the range as the remaining gap allows.
        beltPos = Mathf.Clamp(beltPos, belt_min_available_space, belt_max_available_space);
        return true;
    }

    /* This should work for ramps as well, but something I just realized is that the belt data thing has the handles
     * configured wrong, which probably explains why in turns it's beziers look weird.
     */
    public void CopyFrom(in ConveyorInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom<ConveyorDefinition>(
            ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        beltSpeed = src.beltSpeed;

        beltShape = src.beltShape;
        myLength = src.myLength;
        outputPosition = src.outputPosition;
        curResCount = src.curResCount;
        WELVEREL_Utils.CopySimpleStructArray(ref curResPositions, in src.curResPositions);
        isRamp = src.isRamp;
        changedShape = src.changedShape;
        beltIndex = src.beltIndex;
        beltIndexWithHeights = src.beltIndexWithHeights;
        numBelts = src.numBelts;
        buildBackwards = src.buildBackwards;
        WELVEREL_Utils.CopySimpleStructArray(ref hubConns, in src.hubConns);
        WELVEREL_Utils.CopySimpleStructArray(ref hubStates, in src.hubStates);
        nextTakeIndex = src.nextTakeIndex;
        nextGiveIndex = src.nextGiveIndex;
        inputBottom = src.inputBottom;
        verticalHeight = src.verticalHeight;
        topYawRot = src.topYawRot;
        mainOutputRef = src.mainOutputRef;
        mainInputRef = src.mainInputRef;
        canUseOutputRef = src.canUseOutputRef;
        canUseInputRef = src.canUseInputRef;

        bezStart = src.bezStart;
        bezStartHandle = src.bezStartHandle;
        bezEnd = src.bezEnd;
        bezEndHandle = src.bezEndHandle;
    }
    
    public void RefreshShape(bool forceSetAndPropagation = false)
    {
        switch (beltShape)
        {
            case BeltShape.Straight:
            case BeltShape.Clockwise:
            case BeltShape.Counterclockwise:
                RefreshFlatBelt(forceSetAndPropagation);
                break;
            case BeltShape.Up:
            case BeltShape.Down:
                RefreshRampBelt(forceSetAndPropagation);
                break;
            case BeltShape.Hub:
                RefreshHub(forceSetAndPropagation);
                break;
            case BeltShape.Vertical:
                RefreshVerticalBelt(forceSetAndPropagation);
                break;
        }
    }

    /*
     * Old comment: "We need to redo this next. I think I would enqueue any belt within approx 1 block right now."
     * I was able to fix the above via a big else, but I got rid of that (because the others worked too) since I made it not continue if any belt is found in the second loop
     */
    private void RefreshFlatBelt(bool forceSetAndPropagation = false)
    {
        var myRef = this.CreateRef();
        var genericRef = myRef.AsGeneric();

        var satisfiedInputPosition = GetInputPosition();
        BeltShape newShape = BeltShape.Straight;
        ConveyorConnection newInputRef = ConveyorConnection.INVALID_REFERENCE;
        ConveyorConnection newOutputRef = ConveyorConnection.INVALID_REFERENCE;

        for (int machId = 0; machId < gridInfo.neighbors.Count; machId++)
        {
            GenericMachineInstanceRef fromRef = gridInfo.neighbors[machId];
            if (fromRef.typeIndex == MachineTypeEnum.Conveyor && fromRef.IsValid())
            {
                var fromConvRef = fromRef.Cast<ConveyorInstance>(); 
                ref var fromConv = ref fromConvRef.Get();
                var fromIsHub = fromConv.isHub;
                Vector3Int otherInputPosition = fromConv.GetInputPosition();


                // Neighbours that share this input's column are stacked belts, not connections, so
                // they are skipped.
                if (satisfiedInputPosition.x == otherInputPosition.x && satisfiedInputPosition.z == otherInputPosition.z)
                    continue;

                var tempCR = new ConveyorConnection(fromConvRef);
                var fromConvOutputRef = tempCR;

                //otherbelt.outputPos == this.inputPos
                var isAboutMyInput = satisfiedInputPosition.Equals(fromConv.outputPosition);
                var inputToOutputOtherBelt = fromConv.outputPosition - satisfiedInputPosition;

                if (fromConv.isRamp)
                {
                    // A ramp neighbour only counts if it is entered exactly at this belt's output
                    // two tiles away, or if it feeds this input from a different column.
                    var allowConvsAbove =
                        (Mathf.Abs(inputToOutputOtherBelt.z) == 2 || Mathf.Abs(inputToOutputOtherBelt.x) == 2) &&
                        otherInputPosition.Equals(outputPosition);

                    var foundOutputConvPosBelow =
                        isAboutMyInput &&
                        (otherInputPosition.x != outputPosition.x || otherInputPosition.z != outputPosition.z);

                    if (!(allowConvsAbove || foundOutputConvPosBelow))
                        continue;
                }

                //belt pointing to my new output
                if (otherInputPosition.Equals(outputPosition))
                {
                    newOutputRef = fromConvOutputRef;
                    continue;
                }

                if (fromIsHub || isAboutMyInput)
                {
                    var shouldAccept = !newInputRef.IsValid();

                    // Once a curved input is found, a later straight feeder can still replace it.
                    // Hubs are always re-checked.
                    if (shouldAccept || newShape != BeltShape.Straight || fromIsHub)
                    {
                        ConveyorInstance.BeltShape foundShape = GetShapeForConnection(in otherInputPosition, in satisfiedInputPosition);

                        //hubs use the following conditionals instead of their continue conditionals
                        if (fromIsHub)
                        {
                            //if we already found a new input belt, and it is a hub to hub connection, replace new input or switch states if they arent of same id
                            //Dont rewrite because a hub feeds into a hubs input because the hub hasnt decided it can serve as an output yet.
                            // However, the above point might be impossible since we know hubs should always have the highest V sorted order compared to non hubs

                            shouldAccept = shouldAccept || foundShape == BeltShape.Straight;
                            if (shouldAccept)
                                shouldAccept &= fromRef.Get<ConveyorInstance>().CanUseAsHubOutput(ref this);
                        }
                        else if (!shouldAccept && !fromIsHub)
                        {
                            //conveyors use the following conditional instead of a continue conditional
                            shouldAccept = foundShape == BeltShape.Straight ||
                                //I changed the below, previously it would pick the first it found
                                tempCR.machineRef._instanceId < newInputRef.machineRef._instanceId;
                        }

                        if (shouldAccept)
                        {
                            newShape = foundShape;
                            newInputRef = tempCR;
                        }
                    }
                }
            }
        }

        bool tempOutputOverrodeHub;
        AssignInputAndOutputforNonHubBelts(newInputRef, newOutputRef, out tempOutputOverrodeHub);

        SetBeltShape(newShape, forceSetAndPropagation || tempOutputOverrodeHub);
    }

    /// <summary>
    /// Refreshes the connections of a ramp belt while keeping its current shape
    /// </summary>
    /// <param name="forceSetAndPropagation"></param>
    private void RefreshRampBelt(bool forceSetAndPropagation = false)
    {
        var satisfiedInputPosition = GetInputPosition();
        var oldShape = beltShape;

        var satisfiedOutputPosition = satisfiedInputPosition;
        // The feeder tile is mirrored through the input: it is one step behind the input, on the
        // side away from the output.
        satisfiedOutputPosition.x += satisfiedInputPosition.x - outputPosition.x;
        satisfiedOutputPosition.z += satisfiedInputPosition.z - outputPosition.z;

        ConveyorConnection newInputRef, newOutputRef;
        FindConnectionBeltsUsingDirectLookup(in satisfiedInputPosition, in satisfiedOutputPosition, out newInputRef, out newOutputRef);

        bool tempOutputOverrodeHub;
        AssignInputAndOutputforNonHubBelts(newInputRef, newOutputRef, out tempOutputOverrodeHub);

        SetBeltShape(oldShape, forceSetAndPropagation || tempOutputOverrodeHub);
    }

    /// <summary>
    /// Assigns the main input and output refs for non hubs, and updates those refs if they are hubs to let them know we are their input/output
    /// </summary>
    /// <param name="inputRef"></param>
    /// <param name="outputRef"></param>
    /// <param name="overrodeHub"></param>
    private void AssignInputAndOutputforNonHubBelts(ConveyorConnection inputRef, ConveyorConnection outputRef, out bool overrodeHub)
    {
        var myRef = this.CreateRef();
        var myGeneric = myRef.AsGeneric();
        overrodeHub = false;
        //we want to grab any belt that we feed into even if we arent a good feed. We should still make it feed into us.
        mainOutputRef = outputRef;
        mainInputRef = inputRef;

        //We feed into any hub by default.
        canUseOutputRef = false;
        if (mainOutputRef.IsConveyor())
        {
            ref var mainOutputInst = ref mainOutputRef.Get<ConveyorInstance>();
            // A hub output is always usable. A normal belt is only usable if it has already picked
            // this belt as its input.
            canUseOutputRef = mainOutputInst.isHub || mainOutputInst.mainInputRef.Equals(myGeneric);
            if (!canUseOutputRef && mainOutputInst.mainInputRef.IsConveyor())
            {
                if (mainOutputInst.mainInputRef.Cast<ConveyorInstance>().Verify())
                {
                    ref var inputMain = ref mainOutputInst.mainInputRef.Get<ConveyorInstance>();
                    if (inputMain.isHub)
                    {
                        // If the output belt's current feeder is a hub that cannot treat it as an
                        // output, this belt takes over as its feeder. The hub's state for that
                        // belt is cleared to None.
                        var hubCanServeAsOutput = inputMain.CanUseAsHubOutput(ref mainOutputInst);
                        canUseOutputRef = !hubCanServeAsOutput;
                        if (canUseOutputRef)
                        {
                            Debug.Log($"Overrided hub {mainOutputRef.machineRef}'s output for hub #{mainOutputInst.mainInputRef.machineRef.instanceId} because of input from #{commonInfo.instanceId}");
                            //if we are choosing to overwrite the hubs output, we ALSO know that it didnt pick us as output.
                            //Maybe a rare but possible issue here is that one of these actually picked both us and CanUseAsHubOutput is true
                            //This may cause a catastrophic failure where just one item gets stuck at the hubs input. It cant be 100% ensured in this architecture
                            inputMain.UpdateHubConnState(in mainOutputRef.machineRef, HubConnType.None);
                            mainOutputInst.mainInputRef = new ConveyorConnection(myGeneric);
                            overrodeHub = true;
                        }
                    }
                }
            }

            if (canUseOutputRef)
            {
                if (mainOutputInst.isHub)
                {
                    mainOutputInst.UpdateHubConnState(in myGeneric, HubConnType.Input);
                }
                else
                {
                    mainOutputInst.canUseInputRef = true;
                }
            }

        }

        //for some points, only said they are good outputs if we also say we are a good input. Not sure thats necessary anymore...
        canUseInputRef = mainInputRef.IsConveyor();
        if (canUseInputRef)
        {
            ref var mainInputInst = ref mainInputRef.Get<ConveyorInstance>();

            if (mainInputInst.isHub || mainInputInst.mainOutputRef.Equals(myGeneric))
            {
                if (mainInputInst.isHub)
                {
                    mainInputInst.UpdateHubConnState(in myGeneric, HubConnType.Output);
                }
                else
                {
                    mainInputInst.canUseOutputRef = true;
                }
            }
        }
    }

    /// <summary>
    /// If a hub is chosen, it definitely isnt a vertical or ramp belt, because those both travel in Y space
    /// We could also to the opposite - on refresh flat and ramps, we assume that no conveyors will be picked that are in unsupported Y spaces or any any hubs at all.
    /// There is no repetition because the elements of these need to check more as they might pick up more, that isnt the case for hubs (no continue conditionals)
    /// </summary>
    /// <param name="forceSetAndPropagation"></param>
    private void RefreshHub(bool forceSetAndPropagation = false)
    {
        var myRef = this.CreateRef();
        var genericRef = myRef.AsGeneric();

        RefreshHubConnections();

        // A hub always allows its own input and output links.
        canUseOutputRef = true;
        canUseInputRef = true;

        bool lastInvalidOutput = false;

        //We KNOW for a fact that every single conveyor we find here will be:
        // On the same Y level. Because of this, all of our outputs will take us to a new Y level
        // This belt has at least one input and one output (which may not even be used,
        // but we have the option to do this without validity checks)
        for (int i = 0; i < hubConns.Length; i++)
        {
            //None hub state means we dont care and maybe no conveyor exists there
            if (hubConns[i].IsConveyor())
            {
                // Input should cause our output to be us, if thats currently NOT true and should be
                // We probably dont set canUseOutput, because it is essentially a hub and therefor is fine
                if (hubStates[i] == HubConnType.Input)
                {
                    ref var tempConvInputUpdate = ref hubConns[i].Get<ConveyorInstance>();
                    if (!tempConvInputUpdate.canUseOutputRef && tempConvInputUpdate.mainOutputRef.Equals(genericRef))
                    {
                        tempConvInputUpdate.canUseOutputRef = true;
                    }

                }
                else if (hubStates[i] == HubConnType.Output)
                {
                    ref var tempConvOutputUpdate = ref hubConns[i].Get<ConveyorInstance>();
                    // Outputs that this hub can serve are made to point their input at the hub.
                    // lastInvalidOutput is set when such a belt already pointed here, which forces
                    // a shape refresh.
                    var hubCanServeAsOutput = CanUseAsHubOutput(ref tempConvOutputUpdate);
                    if (hubCanServeAsOutput)
                    {
                        tempConvOutputUpdate.canUseInputRef = true;
                        lastInvalidOutput |= tempConvOutputUpdate.mainInputRef.Equals(genericRef);
                        tempConvOutputUpdate.mainInputRef.Set(in genericRef);
                    }
                }
            }
        }

        SetBeltShape(BeltShape.Hub, lastInvalidOutput || forceSetAndPropagation);
    }

    /// <summary>
    /// Using iteration if well ordered hubs will feed us, we obviously dont need to iterate/search for normal belts either
    /// So this should be used for normal belts
    /// </summary>
    /// <returns></returns>
    public MachineInstanceRef<ConveyorInstance> GetPreferredInputBeltForFlatBelt()
    {
        var runningBest = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;
        var satisfiedInputPosition = GetInputPosition();

        for (int i = 0; i < gridInfo.neighbors.Count; i++)
        {
            GenericMachineInstanceRef fromRef = gridInfo.neighbors[i];
            if (fromRef.typeIndex == MachineTypeEnum.Conveyor && fromRef.IsValid())
            {
                var alsoFromRef = fromRef.Cast<ConveyorInstance>();
                var fromConv = alsoFromRef.Get();
                var fromIsHub = fromConv.isHub;
                Vector3Int otherInputPosition = fromConv.GetInputPosition();

                // A candidate sharing the output column is skipped. Non-hubs must output exactly
                // at this input.
                if (outputPosition.x == otherInputPosition.x && outputPosition.z == otherInputPosition.z)
                    continue;

                if (!fromIsHub && !fromConv.outputPosition.Equals(satisfiedInputPosition))
                    continue;

                // A feeder that is straight behind the input is returned at once. Otherwise the
                // lowest instance id wins.
                var straightBehindInput = satisfiedInputPosition - (outputPosition - satisfiedInputPosition);
                straightBehindInput.y = satisfiedInputPosition.y;

                if (straightBehindInput.x == otherInputPosition.x && straightBehindInput.z == otherInputPosition.z)
                    return alsoFromRef;

                if (!runningBest.IsValid() || runningBest._instanceId > alsoFromRef._instanceId)
                    runningBest = alsoFromRef;
            }
        }

        return runningBest;
    }

    //targetMachinePosition will either be our output position, or the other belt's position
    public void FindConnectionBeltsUsingDirectLookup(in Vector3Int inputPosition, in Vector3Int inputMachineTargetPosition, out ConveyorConnection inputRef, out ConveyorConnection outputRef)
    {
        inputRef = ConveyorConnection.INVALID_REFERENCE;
        outputRef = ConveyorConnection.INVALID_REFERENCE;

        var gm = GridManager.instance;
        if (gm.TryGetMachine(in inputMachineTargetPosition, out var foundInputMachineRef) && foundInputMachineRef.IsValid() &&
                foundInputMachineRef.typeIndex == MachineTypeEnum.Conveyor)
        {
            var inputInst = foundInputMachineRef.Cast<ConveyorInstance>().Get();
            //We only accept hubs if we arent the input - because we already searched for competitors, shouldnt make a difference
            if ((inputInst.isHub || (inputInst.outputPosition.Equals(inputPosition))))
            {
                inputRef = new ConveyorConnection(foundInputMachineRef);
            }
        }
        if (gm.TryGetMachine(in outputPosition, out var foundOutputMachineRef) && foundOutputMachineRef.IsValid() &&
                foundOutputMachineRef.typeIndex == MachineTypeEnum.Conveyor)
        {
            var outputInst = foundOutputMachineRef.Cast<ConveyorInstance>().Get();
            // A belt only counts as an output if its input is exactly this belt's output position.
            if(outputPosition.Equals(outputInst.GetInputPosition()))
            {
                //flat belts must not output straight back into our input
                bool predecessorCheck = true;
                switch (outputInst.beltShape)
                {
                    case BeltShape.Straight:
                    case BeltShape.Clockwise:
                    case BeltShape.Counterclockwise:
                        // A flat belt that would send items straight back to this input is not
                        // used as the output, which would create a two-belt loop.
                        var dif = outputInst.outputPosition - inputPosition;
                        predecessorCheck = dif.x != 0 || dif.z != 0;
                        break;
                    default:
                        break;
                }

                if (predecessorCheck)
                    outputRef = new ConveyorConnection(foundOutputMachineRef);
            }
        }
    }

    private void RefreshVerticalBelt(bool forceSetAndPropagation = false)
    {
        var inputPosition = this.GetInputPosition();
        var relPosOffset = Vector3Int.back;
        WELVEREL_Utils.RotateXZ(inputBottom ? gridInfo.yawRot : topYawRot, ref relPosOffset);
        var differentInputPosition = inputPosition + relPosOffset;

        ConveyorConnection newInputRef, newOutputRef;
        FindConnectionBeltsUsingDirectLookup(in inputPosition, in differentInputPosition, out newInputRef, out newOutputRef);

        bool tempOutputOverrodeHub;
        AssignInputAndOutputforNonHubBelts(newInputRef, newOutputRef, out tempOutputOverrodeHub);

        SetBeltShape(BeltShape.Vertical, forceSetAndPropagation || tempOutputOverrodeHub);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void DrawVoxelBox(in Vector3Int voxelPosition, in Color color)
    {
    }

    /// <summary>
    /// The parent of does not having to iterate is to exclude a prev conditional, could be used for verticals and ramps too
    /// </summary>
    /// <param name="inst"></param>
    /// <returns></returns>
    private bool CanUseAsHubOutput(ref ConveyorInstance inst)
    {
        //There is a better way to do this
        var belt_input_postion = inst.GetInputPosition();
        // A belt whose input is this hub's output is always served.
        if (belt_input_postion.Equals(outputPosition))
            return true;

        //it is just barely faster to test this than not test it, TEST:
        if (inst.outputPosition.Equals(this.gridInfo.minPos))
            return false;

        if (!inst.isRamp)
        {
            //I could probably prune this list occasionally when inserting to prevent stale machines from accumulating
            for (int i = 0; i < inst.gridInfo.neighbors.Count; i++)
            {
                GenericMachineInstanceRef other_conv = inst.gridInfo.neighbors[i];
                if (other_conv.typeIndex == MachineTypeEnum.Conveyor && other_conv.instanceId != commonInfo.instanceId && inst.mainOutputRef.machineRef.instanceId != inst.commonInfo.instanceId)
                {
                    var other_conv_ref = other_conv.Cast<ConveyorInstance>();
                    ref var o_conv = ref other_conv_ref.Get();
                    // A non-ramp belt is refused when another conveyor already feeds it in a
                    // straight line from behind. That straight feeder takes priority over the hub.
                    if (o_conv.outputPosition.Equals(belt_input_postion) &&
                        o_conv.GetInputPosition() == belt_input_postion - (inst.outputPosition - belt_input_postion))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    private BeltShape GetShapeForConnection(in Vector3Int connectionPos, in Vector3Int myInputPos)
    {
        var connectionPosToMyInput = myInputPos - connectionPos;
        var myInputToMyOutput = outputPosition - myInputPos;

        // This is the flat dot product of the output direction and the incoming direction. A value
        // of 1 means the feeder points the same way (straight). A value of 0 means it arrives from
        // the side (a curve).
        int dot = myInputToMyOutput.x * connectionPosToMyInput.x + myInputToMyOutput.z * connectionPosToMyInput.z;

        if (dot == 1) //Pointing at us
        {
            return BeltShape.Straight;
        }
        else if (isRamp)
        {
            return beltShape;
        }
        else if (dot != 0)//Not pointing 90 deg to us
        {
            // Opposite directions (-1) on the same level are only logged as errors when there is a
            // vertical step or an unexpected magnitude.
            if (Mathf.Abs(connectionPosToMyInput.y) == 1 || dot != -1)
            {
                Debug.LogError($"Strange belt configuration connecting from {connectionPos} to {gridInfo} with {connectionPosToMyInput}, {myInputToMyOutput} from {outputPosition} - {myInputPos}, and {dot}, prevShape: {beltShape} for {this.CreateRef()}");
            }
            return BeltShape.Straight;
        }
        else
        {
            // The sign of the flat cross product picks the turn direction. A positive value means
            // clockwise.
            int cross = (myInputToMyOutput.x * connectionPosToMyInput.z) - (myInputToMyOutput.z * connectionPosToMyInput.x);
            return cross > 0 ? BeltShape.Clockwise : BeltShape.Counterclockwise;
        }
    }

    public void HandleConnectionChange(in GenericMachineInstanceRef obj, bool isConnecting)
    {
        RefreshShape();
    }

    /// <summary>
    /// Shapes set on only hub and flat belts because hubs wouldnt typically be rebuilt due to a change in neighbors and both would always be the same shape 
    /// on change rebuild. However, this is push not pull, so propagate has to push as well in the case of ramps or vertical
    /// </summary>
    /// <param name="newShape"></param>
    public void SetBeltShape(BeltShape newShape, bool force = false)
    {
        if(newShape != beltShape || force)
        {
            changedShape = true;
            beltShape = newShape;

            // Half the flat offset from the tile to the output gives the end point on the tile
            // edge. Its negation gives the straight start point on the opposite edge.
            Vector3 bezEndVec = outputPosition - gridInfo.minPos;
            bezEndVec.y = 0;
            bezEndVec *= 0.5f;
            Vector3 bezStartVec = -bezEndVec;
            var posBottomCenter = gridInfo.BottomCenter;
            bezEnd = bezEndVec + posBottomCenter;
            // The handles sit at 0.44 of the half-tile offset, which matches CURVE_HANDLE_OFFSET
            // 0.22 divided by 0.5.
            bezEndHandle = bezEndVec * 0.44f + posBottomCenter;

            switch (newShape)
            {
                case BeltShape.Clockwise:
                case BeltShape.Counterclockwise:
                    myLength = BELT_CURVED_LENGTH;

                    if (newShape == BeltShape.Clockwise)
                        WELVEREL_Utils.RotateVectorXZ(270, ref bezStartVec);
                    else
                        WELVEREL_Utils.RotateVectorXZ(90, ref bezStartVec);

                    bezStart = posBottomCenter + bezStartVec;
                    bezStartHandle = bezStartVec * 0.44f + posBottomCenter;
                    break;
                case BeltShape.Straight:
                    bezStart = posBottomCenter + bezStartVec;
                    bezStartHandle = bezStartVec * 0.44f + posBottomCenter;
                    myLength = 1f;
                    break;
                case BeltShape.Hub:
                    bezStart = posBottomCenter + bezStartVec;
                    bezStartHandle = bezStartVec * 0.44f + posBottomCenter;
                    myLength = 1f;
                    break;
                case BeltShape.Up:
                case BeltShape.Down:
                    // Ramps use shorter handles (0.25), and the higher end is raised by one voxel.
                    // That end is the output for Up and the input for Down.
                    bezEndHandle = bezEndVec * 0.25f + posBottomCenter;
                    bezStart = bezStartVec + posBottomCenter;
                    bezStartHandle = bezStartVec * 0.25f + posBottomCenter;
                    // beltShape has already been set to newShape above, so this check tests the
                    // new shape.
                    if (beltShape == BeltShape.Up)
                    {
                        bezEnd.y += 1;
                        bezEndHandle.y += 1;
                    }
                    else
                    {
                        bezStart.y += 1;
                        bezStartHandle.y += 1;
                    }
                    myLength = BELT_RAMP_LENGTH;
                    break;
                case BeltShape.Vertical:
                    // A vertical belt is one unit long per voxel of height. The endpoints are the
                    // bottom voxel and the top voxel, chosen by inputBottom.
                    myLength = verticalHeight;
                    var posBottomCenterAdjusted = posBottomCenter + (myLength - 1) * Vector3.up;
                    bezStart = inputBottom ? posBottomCenter : posBottomCenterAdjusted;
                    bezStartHandle = bezStart + (inputBottom ? Vector3.up : Vector3.down);
                    bezEnd = inputBottom ? posBottomCenterAdjusted : posBottomCenter;
                    bezEndHandle =  bezEnd  + (inputBottom ? Vector3.down : Vector3.up);
                    break;
            }

            // Every control point is lifted by the same base offset, so items ride on top of the
            // belt surface.
            bezEnd.y += (BASE_HEIGHT_OFFSET);
            bezEndHandle.y += (BASE_HEIGHT_OFFSET);
            bezStart.y += (BASE_HEIGHT_OFFSET);
            bezStartHandle.y += (BASE_HEIGHT_OFFSET);

            // Only an actual change (or a forced one) reaches this point, which limits how far the
            // refresh spreads through neighbouring belts.
            PropagateShapeChanges();
        }
    }
    public void PropagateShapeChanges()
    {
        var gm = this.gridInfo;
        var posBottom = gm.minPos;
        for (var i = 0; i < gridInfo.neighbors.Count; i++)
        {
            GenericMachineInstanceRef neighborInst = gridInfo.neighbors[i];
            if (neighborInst.typeIndex == MachineTypeEnum.Conveyor)
            {
                ref ConveyorInstance otherConv = ref neighborInst.Get<ConveyorInstance>();
              
                var posOtherBottom = otherConv.gridInfo.minPos;
                // Neighbours that share this belt's column are skipped. This avoids refreshing the
                // other layers of a vertical stack.
                if (posBottom.x != posOtherBottom.x || posBottom.z != posOtherBottom.z)
                {
                    otherConv.RefreshShape();
                }
            }
        }
    }

    public void RefreshOrientation()
    {
        switch (gridInfo.yawRot)
        {
            case 0:
                outputPosition = gridInfo.minPos + Vector3Int.forward;
                break;
            case 90:
                outputPosition = gridInfo.minPos + Vector3Int.right;
                break;
            case 180:
                outputPosition = gridInfo.minPos + Vector3Int.back;
                break;
            case 270:
                outputPosition = gridInfo.minPos + Vector3Int.left;
                break;
            default:
                Debug.LogError($"{MACHINE_INSTANCE_HELPER_EXTENSIONS.CreateRef<ConveyorInstance>(this)} has invalid rotation of {gridInfo.yawRot} for {beltShape}");
                break;
        }

        // A ramp going up outputs one voxel higher than its base.
        if (beltShape == BeltShape.Up)
            outputPosition.y += 1;
        else if (beltShape == BeltShape.Vertical)
        {
            // For a vertical belt, the output is one step behind the exit end in the direction of
            // the yaw of that end. When the input is at the bottom, the exit is the top layer.
            outputPosition = Vector3Int.back;
            WELVEREL_Utils.RotateXZ(inputBottom ? topYawRot : gridInfo.yawRot, ref outputPosition);
            if(inputBottom)
            {
                outputPosition.y += verticalHeight - 1;
            }
            outputPosition += gridInfo.minPos;
        }
    }
    private Vector3Int GetInputPosition()
    {
        // A ramp going down is entered from the voxel above its base.
        if (beltShape == BeltShape.Down)
        {
            return gridInfo.minPos + Vector3Int.up;
        }
        else if(beltShape == BeltShape.Vertical && !inputBottom)
        {
            var res = gridInfo.minPos;
            res.y += verticalHeight - 1;
            return res;
        }
        return gridInfo.minPos;
    }

    private Vector3Int GetVerticalBeltInputTarget()
    {
        var relPosOffset = Vector3Int.back;
        WELVEREL_Utils.RotateXZ(inputBottom ? gridInfo.yawRot : topYawRot, ref relPosOffset);
        return GetInputPosition() + relPosOffset;
    }

    /// <summary>
    ///Input->here. 
    /// </summary>
    /// <returns></returns>
    public MachineInstanceRef<ConveyorInstance> TryGetBeltThatWouldFeedIntoThisBelt()
    {
        var inputPos = GetInputPosition();
        var profoundResult = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;

        //When we "deposit" things, we dont change the time for the other belt it feeds into.
        // we only exit the 'input' of the other belt as well, when ITS OUTPUT is deleted
        // consider the example of:
        // M->B(other belt)->me.
        //Here, B will feed into us, except when:
        //We are going to check that it both has the same output Y position as us, and (well I think I was wrong)
        //we check its actually being fed into us by testing for all condition for all neighboring belts!
        //For this reason we can pretend gridInfo usually won't be stale!
        if (!isVerticalBelt)
        {
            // This is the tile one step behind the input, opposite the output. Example: input
            // (0,0,0) and output (0,0,1) give (0,0,-1).
            var dif = inputPos - (outputPosition - inputPos);
            for (int i = 0; i < gridInfo.neighbors.Count; i++)
            {
                GenericMachineInstanceRef fromRef = gridInfo.neighbors[i];
                if (fromRef.typeIndex == MachineTypeEnum.Conveyor && fromRef.IsValid())
                {
                    var alsoFromRef = fromRef.Cast<ConveyorInstance>();
                    var fromConv = alsoFromRef.Get();
                    var belt_input_position = fromConv.GetInputPosition();

                    if (dif.x == belt_input_position.x && dif.z == belt_input_position.z)
                    {
                        // This keeps going rather than stopping at the first hit, so the last
                        // matching neighbour in list order wins.
                        profoundResult = alsoFromRef;
                        //But we could theoritically conitnue if someone fed into us and began emptying when the other belt hadnt fully emptied yet
                        //Of course, the belt pred for that item still wouldnt switch; therefor we advacned erronously
                    }
                }
            }
        }
        else
        {
            var gm = GridManager.instance;
            GenericMachineInstanceRef foundInputMachineRef;
            var inputTarget = GetVerticalBeltInputTarget();
            if (gm.TryGetMachine(in inputTarget, out foundInputMachineRef) && foundInputMachineRef.IsValid() &&
                    foundInputMachineRef.typeIndex == MachineTypeEnum.Conveyor)
            {
                profoundResult = foundInputMachineRef.Cast<ConveyorInstance>();
            }
        }

        return profoundResult;
    }

    public void FlipBelt()
    {
        if (!isVerticalBelt)
        {
            Debug.LogError($"Flipping is currently only supported for vertical belts! For {beltShape} {commonInfo.CreateGenericRef()}!");
            return;
        }

        // Flipping which end is the input reverses the direction of travel. The stored belt
        // positions must therefore be mirrored and reversed by the loop below before the shape is
        // rebuilt.
        inputBottom = !inputBottom;
        //Because we reverse the array we need to correct the distances as well

        for (int i = 0; i < curResCount; i++)
        {
            // Pairs slot i with its mirror slot j and swaps them, so the list stays sorted by
            // beltPos after the direction flips. Each position is mirrored as myLength - pos.
            // Example: with myLength 3, positions 0.5, 1.2, 2.9 become 0.1, 1.8, 2.5. When the
            // count is odd, the middle item (j == i) is only mirrored, not swapped.
            var j = curResCount - i - 1;
            if (j <= i)
            {
                if (j == i)
                {
                    curResPositions[i].beltPos = myLength - curResPositions[i].beltPos;
                }
                break;
            }
            (curResPositions[i], curResPositions[j]) = (curResPositions[j], curResPositions[i]);
            curResPositions[i].beltPos = myLength - curResPositions[i].beltPos;
            curResPositions[j].beltPos = myLength - curResPositions[j].beltPos;
        }

        // The output position has to be recomputed from the new inputBottom before RefreshShape,
        // because the connection lookups in RefreshVerticalBelt read outputPosition.
        RefreshOrientation();
        RefreshShape(true);

        var cml = (MachineManager.instance.GetMachineList<ConveyorInstance, ConveyorDefinition>(MachineTypeEnum.Conveyor) as ConveyorMachineList);
        if(cml != null)
        {
            cml.needRefreshBeltOrder = true;
            cml.MarkRotation(commonInfo.CreateGenericRef(), gridInfo.yawRot); //We dont rotate but we are basically necessitating an update to the belt order and ACR here.
        }
    }

    public void RotateTopOfVerticalBelt(int amount)
    {
        if (!isVerticalBelt)
        {
            Debug.LogError($"Trying to rotate the top section of {beltShape} for {commonInfo.CreateGenericRef()}!");
            return;
        }

        // amount % 360 keeps the sign of amount, so a negative value stays negative.
        topYawRot = amount % 360;
        RefreshOrientation();
        RefreshShape(true);

        var cml = (MachineManager.instance.GetMachineList<ConveyorInstance, ConveyorDefinition>(MachineTypeEnum.Conveyor) as ConveyorMachineList);
        if (cml != null)
        {
            cml.needRefreshBeltOrder = true;
            cml.MarkRotation(commonInfo.CreateGenericRef(), gridInfo.yawRot); //We dont rotate but we are basically necessitating an update to the belt order and ACR here.
        }
    }

    private void AddHubConn(in ConveyorConnection newConn, HubConnType connType, ref int numHubConns)
    {
        hubStates[numHubConns] = connType;
        // numHubConns is advanced after the write, so it ends equal to the number of connections
        // recorded.
        hubConns[numHubConns++] = newConn;
    }

    public const float BASE_HEIGHT_OFFSET = 0.26f;
    public Vector3 bezStart, bezStartHandle, bezEnd, bezEndHandle;
    public const float CURVE_HANDLE_OFFSET = 0.22f; //grid len = 1, so curve offset should be 0.5, 0.22/0.5 = 0.44.
    public const float DIAGONAL_HANDLE_OFFSET = 0.125f;

    public bool HasAHubNeighbor()
    {
        for (int i = 0; i < gridInfo.neighbors.Count; i++)
        {
            GenericMachineInstanceRef fromRef = gridInfo.neighbors[i];
            if (fromRef.typeIndex == MachineTypeEnum.Conveyor && fromRef.IsValid())
            {
                var fromConvRef = fromRef.Cast<ConveyorInstance>();
                var fromConv = fromConvRef.Get();
                var satisfiedInputPosition = GetInputPosition();
                Vector3Int otherInputPosition = fromConv.GetInputPosition();


                if (satisfiedInputPosition.x == otherInputPosition.x && satisfiedInputPosition.z == otherInputPosition.z)
                    continue;

                if (fromConvRef.Get().isHub)
                    return true;
            }
        }

        return false;
    }

    public bool TryAutoCreateHub()
    {
        // Ramps, vertical belts and existing hubs are never turned into hubs, and neither is any
        // belt next to a hub.
        if (isRamp || isHub || isVerticalBelt || HasAHubNeighbor())
            return false;

        // The connections are gathered before the counts are read, because GetHubConnectionCounts
        // only reads hubStates.
        RefreshHubConnections();
        GetHubConnectionCounts(out var nIn,out var nOut);
        //This refreshes shapes and whatnot, bad idea?
        if (nIn * nOut != 0 && nIn + nOut  > 2)
        {
            beltShape = BeltShape.Hub;
            RefreshHub(true);
            return true;
        }

        return false;
    }

    private void RefreshHubConnections()
    {
        var inputPosition = GetInputPosition();
        int numHubConns = 0;
        // All states are reset first. Slots beyond the number of connections found keep stale
        // hubConns entries but have state None, so they are ignored.
        for (int i = 0; i < hubStates.Length; i++)
            hubStates[i] = HubConnType.None;

        for (int i = 0; i < gridInfo.neighbors.Count; i++)
        {
            GenericMachineInstanceRef fromRef = gridInfo.neighbors[i];
            if (fromRef.typeIndex == MachineTypeEnum.Conveyor && fromRef.IsValid())
            {
                    var fromConv = fromRef.Cast<ConveyorInstance>();
                    ref var fromGet = ref fromConv.Get();

                    var otherInputPosition = fromGet.GetInputPosition();
                    if (inputPosition.x == otherInputPosition.x && inputPosition.z == otherInputPosition.z)
                        continue;

                    var curConnRef = new ConveyorConnection(fromConv);
                    var feedsMyInput = inputPosition.Equals(fromGet.outputPosition);
                    if(feedsMyInput)
                    {
                            // Only the first hubStates.Length connections fit. AddHubConn writes
                            // without a bounds check.
                            AddHubConn(in curConnRef, HubConnType.Input, ref numHubConns);
                    }
                    else
                    {
                        // This finds the tile one step behind the neighbour's input. If that tile
                        // is this belt, the neighbour leads straight out of here and becomes an
                        // output.
                        var tempAdd = otherInputPosition - (fromGet.outputPosition - otherInputPosition);

                        if (fromGet.isVerticalBelt)
                            tempAdd = fromGet.GetVerticalBeltInputTarget();
                        tempAdd.y = otherInputPosition.y;

                        var isCurvedSourceBelt = fromGet.beltShape == BeltShape.Clockwise || fromGet.beltShape == BeltShape.Counterclockwise;
                        // Curved belts are excluded from the straight-behind rule. Their input
                        // comes from the side, so the tile behind them is not their feeder.
                        var replace = tempAdd.Equals(inputPosition) && !isCurvedSourceBelt;


                        if (!replace && !fromGet.isRamp && fromGet.beltShape != BeltShape.Vertical && !feedsMyInput)
                        {
                            // Flat neighbours whose preferred feeder is this belt also count as
                            // outputs of the hub.
                            replace = fromGet.GetPreferredInputBeltForFlatBelt()
                                .instanceId == commonInfo.instanceId;
                        }

                        if (replace)
                        {
                            AddHubConn(in curConnRef, HubConnType.Output, ref numHubConns);
                        }
                    }
            }

        }
    }

    /// <summary>
    /// This only pertains to hubs! Not vertical belts!
    /// </summary>
    /// <param name="numInputs"></param>
    /// <param name="numOutputs"></param>
    public void GetHubConnectionCounts(out int numInputs, out int numOutputs)
    {
        numInputs = 0;
        numOutputs = 0;
        for (int i = 0; i < hubStates.Length; i++)
        {
            if (hubStates[i] == HubConnType.Input)
                numInputs++;
            if (hubStates[i] == HubConnType.Output)
                numOutputs++;
        }
    }

    private void UpdateHubConnState(in GenericMachineInstanceRef conveyorRef, HubConnType newStateVal)
    {
        for (int i = 0; i < hubConns.Length; i++)
        {
            // Only the first matching connection is updated. If there is no match, nothing
            // changes.
            if (hubConns[i].Equals(conveyorRef))
            {
                hubStates[i] = newStateVal;
                break;
            }
        }
    }

    /// <summary>
    /// We assume that nextHubOut is always valid in the debug sense
    /// Would probably be faster to push into an output buffer when changes are recalculated rather than this extra loop
    /// </summary>
    /// <returns></returns>
    public int GetValidHubOutputIndex(int startingIndex)
    {
        //So there'd be no good way to reset this - belt could be misconstrued as being at the front of the line this way, I may need to setup a callback for this
        if (startingIndex >= hubStates.Length)
        {
            startingIndex = 0;
        }

        // This loop only ends when some slot holds Output. If hubStates has no Output entry, it
        // never returns. Callers must make sure at least one output exists.
        while (hubStates[startingIndex] != HubConnType.Output)
        {
            startingIndex = (startingIndex + 1) % hubStates.Length;
        }

        return startingIndex;
    }

    public int GetValidHubInputIndex(int startingIndex)
    {
        //So there'd be no good way to reset this - belt could be misconstrued as being at the front of the line this way, I may need to setup a callback for this
        if (startingIndex >= hubStates.Length)
        {
            startingIndex = 0;
        }

        // This loop only ends when some slot holds Input. If hubStates has no Input entry, it
        // never returns. Callers must make sure at least one input exists.
        while (hubStates[startingIndex] != HubConnType.Input)
        {
            startingIndex = (startingIndex + 1) % hubStates.Length;
        }

        return startingIndex;
    }

    public ResVisualData RecordPosition(int index)
    {
        ResVisualData retv = new ResVisualData();
        // The belt position is normalised to the 0..1 curve parameter. This relies on myLength
        // being nonzero.
        RunBezier(curResPositions[index].beltPos / myLength, out retv.pos, out retv.rot);
        return retv;
    }

    private static Vector3 up = new Vector3(0, 1, 0);

    public float GetSpacingAfter()
    {
        if (curResCount == 0)
            return 0;

        // This returns how far the last item's 0.42 footprint sticks out past the end of the belt,
        // or 0 if it does not. Example: last item at 0.9 on a belt of length 1 gives 0.32.
        return Mathf.Max(0, (curResPositions[curResCount - 1].beltPos + 0.42f) - myLength);
    }

    public float GetSpacingBefore()
    {
        if (curResCount == 0)
            return 0;

        // This returns a value of zero or less: how far the first item's footprint reaches back
        // before the start of the belt. Example: first item at 0.1 gives -0.32.
        return Mathf.Min(0, curResPositions[0].beltPos - 0.42f);
    }

const double Ft2 = 3;
const double Ft3 = -3;
const double Fu1 = 3;
const double Fu2 = -6;
const double Fu3 = 3;
const double Fv1 = -3;
const double Fv2 = 3;

    public void RunBezier(float ratio, out Vector3 pos, out Quaternion rot)
    {
        if(beltShape == BeltShape.Straight)
        {
            // Straight belts skip the cubic and use a clamped linear interpolation. Rotations for
            // the four cardinal yaw angles come from cached quaternions.
            pos = WELVEREL_Utils.LerpClamped(bezStart, bezEnd, ratio);
            //conveyor resource manager has a bunch of good rotations
            rot = gridInfo.yawRot switch
            {
                0 => ConveyorResourceManager.degree0Rotation,
                90 => ConveyorResourceManager.degree90Rotation,
                180 => ConveyorResourceManager.degree180Rotation,
                270 => ConveyorResourceManager.degree270Rotation,
                _ => Quaternion.LookRotation(WELVEREL_Utils.Subtract(bezEnd, bezStart), up)
            };
            return;
        }

        // Polynomial form of the cubic bezier: A*t^3 + B*t^2 + C*t + start
        var coefA = WELVEREL_Utils.Add(WELVEREL_Utils.Subtract(WELVEREL_Utils.Subtract(bezEnd, bezStart), WELVEREL_Utils.Multiply(bezEndHandle, 3)),
                WELVEREL_Utils.Multiply(bezStartHandle, 3));

        var coefB = WELVEREL_Utils.Add(WELVEREL_Utils.Subtract(WELVEREL_Utils.Multiply(bezEndHandle, 3), WELVEREL_Utils.Multiply(bezStartHandle, 6)),
                WELVEREL_Utils.Multiply(bezStart, 3));

        var coefC = WELVEREL_Utils.Subtract(WELVEREL_Utils.Multiply(bezStartHandle, 3), WELVEREL_Utils.Multiply(bezStart, 3));

        // Derivative: 3A*t^2 + 2B*t + C
        var tangent = WELVEREL_Utils.Add(WELVEREL_Utils.Add(WELVEREL_Utils.Multiply(coefA, 3 * ratio * ratio), WELVEREL_Utils.Multiply(coefB, 2 * ratio)), coefC);

        // These are the cubic Bezier coefficients from the constants Ft, Fu and Fv, evaluated
        // below in Horner form for each axis.
        double ax = -bezStart.x + Ft2 * bezStartHandle.x + Ft3 * bezEndHandle.x + bezEnd.x;
        double bx = Fu1 * bezStart.x + Fu2 * bezStartHandle.x + Fu3 * bezEndHandle.x;
        double cx = Fv1 * bezStart.x + Fv2 * bezStartHandle.x;

        double ay = -bezStart.y + Ft2 * bezStartHandle.y + Ft3 * bezEndHandle.y + bezEnd.y;
        double by = Fu1 * bezStart.y + Fu2 * bezStartHandle.y + Fu3 * bezEndHandle.y;
        double cy = Fv1 * bezStart.y + Fv2 * bezStartHandle.y;

        double az = -bezStart.z + Ft2 * bezStartHandle.z + Ft3 * bezEndHandle.z + bezEnd.z;
        double bz = Fu1 * bezStart.z + Fu2 * bezStartHandle.z + Fu3 * bezEndHandle.z;
        double cz = Fv1 * bezStart.z + Fv2 * bezStartHandle.z;

        pos = new Vector3(
          (float)(((ax * ratio + bx) * ratio + cx) * ratio + bezStart.x),
          (float)(((ay * ratio + by) * ratio + cy) * ratio + bezStart.y),
          (float)(((az * ratio + bz) * ratio + cz) * ratio + bezStart.z)
          );

        // Vertical belts use the yaw of the base instead of the tangent, so items do not turn to
        // face straight up or down.
        if (beltShape == BeltShape.Vertical)
        {
            rot = gridInfo.yawRot switch
            {
                0 => ConveyorResourceManager.degree0Rotation,
                90 => ConveyorResourceManager.degree90Rotation,
                180 => ConveyorResourceManager.degree180Rotation,
                270 => ConveyorResourceManager.degree270Rotation,
                _ => Quaternion.LookRotation(WELVEREL_Utils.Subtract(bezEnd, bezStart), up)
            };
        }
        else
        {
            rot = Quaternion.LookRotation(tangent, up);
        }
    }

    public void RemoveResAt(int index)
    {
        // Items after the index move down one slot to close the gap. Relative order is kept, so
        // the list stays sorted by belt position.
        for(int i = index + 1; i < curResCount; ++i)
        {
            curResPositions[i - 1] = curResPositions[i];
        }
        curResCount--;
    }
    public void AddResAt(ResTransportData r, int index)
    {
        // When the array is full, the add is logged and dropped. The caller has already treated
        // the item as placed.
        if (curResCount >= curResPositions.Length)
        {
            Debug.LogError($"Trying to add beyond bounds for {this.CreateRef()} at {index} with {r} and {curResCount}/{curResPositions.Length}");
            return;
        }

        // Items from the index onward move up one slot, working from the end so that nothing is
        // overwritten.
        for (int i = curResCount++; i > index; --i)
            curResPositions[i] = curResPositions[i - 1];
        curResPositions[index] = r;

    }
}
