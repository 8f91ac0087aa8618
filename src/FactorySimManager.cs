/*
 * Runs a fixed-tick factory simulation and keeps three MachineManager copies as a ring of states,
 * so a multiplayer client can roll back and apply actions stamped with past ticks. Update turns
 * frame time into ticks in SimUpdateAll, which first handles host and replay actions, then any
 * client rollback, then advances the live state and refreshes visuals. PreInit must run before a
 * save loads and PostLoadInit after it. Until PostLoadInit clears _needInit, Update does nothing.
 * MachineManager.instance always points at the slot chosen by machineStateIndex, and every index
 * switch below reassigns it and calls ResetMachineListRefs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class FactorySimManager : MonoBehaviour, IVoxelChunkOccludable
{
  /// <summary>
  /// Ring of three simulation states. One slot is live, prevMachineStateIndex marks a cached
  /// rollback point, and the third slot holds an older state that HandleEnqueuingClientActions can
  /// fall back to.
  /// </summary>
  public MachineManager[] machineManagers =
  {
    new MachineManager(),
    new MachineManager(),
    new MachineManager()
  };

  int machineStateIndex = 0;
  /// <summary>
  /// Starts as the slot before slot 0 in the ring, so (2 + 1) % 3 lands on the live slot.
  /// </summary>
  int prevMachineStateIndex = 2;
  public MachineManager machineManager => machineManagers[machineStateIndex];
  public static int GetCurIndex() { return _instance.machineStateIndex; }

  private bool _needInit = true;

  [Tooltip("Cheat mode for toggling visual update modes without using distance checks")]
  public PlayerCheats.OverrideMode visualsUpdateOverride = PlayerCheats.OverrideMode.None;

  /// <summary>
  /// Client actions taken from the relay queue, waiting for ProcessPendingClientMessages to apply
  /// them tick by tick.
  /// </summary>
  private Queue<NetworkActionInfo> _actionsToProcess = new Queue<NetworkActionInfo>();
  /// <summary>
  /// Tick of the action at the head of _actionsToProcess, or -1 when nothing is pending;
  /// SimUpdateAll starts a resimulation only when this is not -1.
  /// </summary>
  private int _nextActionTick = -1;
  public int _lastActionQueued = -1;

  /// <summary>
  /// Unconsumed sim time in seconds, always less than one tick (0.015625 s) after SimUpdateAll
  /// runs.
  /// </summary>
  private float _timeToProcess = 0f;
  private const float MAX_SIM_STEP_SIZE = 0.5f;
  private int _targetTick = 0;
  private int _lastSyncTick = 0;
  public int targetTick => _targetTick;
  public int lastSyncTick
  {
    get => _lastSyncTick;
    set => _lastSyncTick = value;
  }

  private float _lastSyncRequestTime;

  public bool isMultiplayerClient = false;

  public SnapPointPool snapCubePool = new SnapPointPool();

  private const float CHUNK_PHASE_OUT_TIME = 2.0f;
  [NonSerialized] public bool needUpdateOcclusion = true;

  [NonSerialized]
  private bool[] _chunksInMapRange = Array.Empty<bool>();

  [NonSerialized]
  private bool[] _chunksVisibility = Array.Empty<bool>();

  private static FactorySimManager _instance = null;
  public static readonly Vector3 STREAMING_DEFAULT_POSITION = new Vector3(float.MaxValue, -float.MaxValue, float.MaxValue);

  public static FactorySimManager instance => _instance;

  protected void OnEnable()
  {
    // Reset clears the previous MachineManager singleton and sets _needInit, so Update waits for
    // PostLoadInit.
    Reset();

    if (_instance == null)
    {
      _instance = this;
    }
  }

  private void OnDestroy()
  {
    // Disposes the per-type lists of all three slots, not only the live one, because each slot
    // owns its own copies after CloneTo.
    foreach (var manager in machineManagers)
    {
      foreach (var typeList in manager.typeBasedLists)
      {
        typeList?.Dispose();
      }
    }
  }

  protected void OnDisable()
  {
    // Only the registered instance clears the static, so a second disabled manager cannot null out
    // the active one.
    if (_instance == this)
    {
      _instance = null;
    }

    PropStreaming.MachineParticleManager.Shutdown();
    PropStreaming.MachineLightManager.Shutdown();
    PropStreaming.MachineColliderManager.Shutdown();
    PropStreaming.MachinePortManager.Shutdown();
  }

  private double _lastRealtime;
  protected void Update()
  {
    if (_needInit) return;

    float dt = isMultiplayerClient ? Time.unscaledDeltaTime : Time.deltaTime;
    // Unity caps deltaTime at maximumDeltaTime after a long frame. Outside single player the real
    // elapsed time is used instead, so the sim does not fall behind the host clock.
    if (dt >= Time.maximumDeltaTime && !FlowManager.isSinglePlayerGame)
    {
      dt = (float)(Time.realtimeSinceStartupAsDouble - _lastRealtime);
    }
    _lastRealtime = Time.realtimeSinceStartupAsDouble;

    SimUpdateAll(dt);
    MachineManager.instance.UpdateVisuals(dt);
    GPUIOverlayBillboardManager.instance.Refresh();
  }

  /// <param name="offsetIndex">relative to home chunk index</param>
  /// <param name="offsetFromChunkBase">point - chunkOffset in respective axis</param>
  private static float ChunkDistanceHelper(int offsetIndex, float offsetFromChunkBase)
  {
    // positive side
    if (offsetIndex > 0)
    {
      // Squared distance along one axis from the point to the near face of a chunk offsetIndex
      // chunks away. With offset 10: index 1 gives 30-10=20, index -1 gives 10, and index -2 gives
      // 10+30=40.
      return (offsetIndex * CHUNK_SIZE - offsetFromChunkBase).Sqr();
    }
    // negative side
    return (offsetFromChunkBase + (-1 - offsetIndex) * CHUNK_SIZE).Sqr();
  }

  public const int CHUNK_SIZE = 30;
  /// <summary>
  /// Returns the home chunk id plus packed indexes 0xwwvvuu of the chunks within radius of pos,
  /// where each axis index is offset by 128 and wrapped to 8 bits.
  /// </summary>
  public static System.Collections.Generic.HashSet<int> GetChunksInRange(Vector3 pos, float radius)
  {
    HashSet<int> res = new HashSet<int>();

    int homeChunkIdx = VoxelManager.GetChunkId(pos);
    res.Add(homeChunkIdx);

    float radSqr = radius.Sqr();

    // Floor, not truncation, so negative coordinates map correctly: x=-5 gives chunk -1 with an
    // offset of 25 inside it.
    int baseChunkU = Mathf.FloorToInt(pos.x / CHUNK_SIZE);
    int baseChunkV = Mathf.FloorToInt(pos.y / CHUNK_SIZE);
    int baseChunkW = Mathf.FloorToInt(pos.z / CHUNK_SIZE);
    float offsetChunkU = pos.x - baseChunkU * CHUNK_SIZE;
    float offsetChunkV = pos.y - baseChunkV * CHUNK_SIZE;
    float offsetChunkW = pos.z - baseChunkW * CHUNK_SIZE;

    // Search box half-width in chunks; radius 45 gives 1+1=2, so i, j and k each run from -2 to 2.
    int range = 1 + Mathf.FloorToInt(radius / CHUNK_SIZE);
    for (int i = -range; i <= range; i++)
    {
      float aSq = 0;
      if (i != 0)
      {
        aSq = ChunkDistanceHelper(i, offsetChunkU);
        // Pruning is cumulative: one axis over the limit skips the whole slab, and j and k add
        // their squared distances before testing again.
        if (aSq > radSqr) continue;
      }
      for (int j = -range; j <= range; j++)
      {
        float bSq = 0;
        if (j != 0)
        {
          bSq = ChunkDistanceHelper(j, offsetChunkV);
          if (aSq + bSq > radSqr) continue;
        }
        for (int k = -range; k <= range; k++)
        {
          if (k != 0)
          {
            float cSq = ChunkDistanceHelper(k, offsetChunkW);
            if (aSq + bSq + cSq > radSqr) continue;
          }

          // The & 0xFF wraps the biased index into a byte, so chunk -1 becomes 127.
          int u = (128 + baseChunkU + i) & 0xFF;
          int v = (128 + baseChunkV + j) & 0xFF;
          int w = (128 + baseChunkW + k) & 0xFF;
          int combinedIndex = u + (v << 8) + (w << 16);

          res.Add(combinedIndex);
        }
      }
    }
    return res;
  }

  public void Reset()
  {
    if (MachineManager.instance != null)
    {
      MachineManager.instance.ResetPersistentData();
      MachineManager.instance = null;
    }

    _needInit = true;
  }

  public void SyncVisualsLists(MachineTypeEnum machineType, IMachineList srcList)
  {
    // Copy machine definition types lists (enable/disable)
    for (int i = 0; i < machineManagers.Length; i++)
    {
      // Applied to every slot, so the enable and disable lists survive the buffer swaps made by
      // SimulateClientMessages and CreateNewCachedState.
      machineManagers[i].GetMachineList(machineType).ResyncVisualsLists(srcList);
    }
  }

  public void UpdateOcclusion()
  {
    needUpdateOcclusion = true;
  }

  public void CheckRebuildMapsAndVisibility(out bool updateMaps, out bool updateVisibility)
  {
    if (!needUpdateOcclusion)
    {
      updateVisibility = updateMaps = false;
      return;
    }
    // The two arrays are passed by ref so the occlusion manager can resize or replace them; the
    // flag is cleared only after this check runs.
    updateMaps = VoxelChunkOcclusionManager.instance
      .CheckForSimpleChunkChanges(ref _chunksInMapRange, ref _chunksVisibility, out updateVisibility);
    needUpdateOcclusion = false;
  }

  public void PostLoadInit()
  {
    _needInit = false;
    _lastRealtime = Time.realtimeSinceStartupAsDouble;

    var mtiProdTerms = MachineManager.instance.GetMachineList<ProductionTerminalInstance, ProductionTerminalDefinition>(MachineTypeEnum.ProductionTerminal);
    var mainProdTermInstances = new Dictionary<int, MachineInstanceRef<ProductionTerminalInstance>>();
    // Groups production terminals by config uniqueId. The first active one in order for each id
    // becomes primary, and later ones register with it.
    mtiProdTerms.RunFunctionOnAllActiveInOrder((ref ProductionTerminalInstance inst) =>
    {
      if (inst.myConfig == null)
      {
        Debug.LogError($"Couldn't find PT config setting for {inst.CreateGenericRef()}");
        return;
      }
      int mainVariantIndex = inst.myConfig.uniqueId;
      if (mainProdTermInstances.TryGetValue(mainVariantIndex, out var myref))
      {
        inst.RegisterWithPrimary(in myref);
      }
      else
      {
        inst.MarkAsPrimary();
        mainProdTermInstances[mainVariantIndex] = inst.primary;
      }
    });

    if (isMultiplayerClient)
    {
      Debug.Log($"Finished loading save: {SaveState.instance.startTick} (prev: {_targetTick}, curTick: {MachineManager.instance.curTick}");
      // Both ticks are moved to the save's start tick, so the client does not try to catch up from
      // a stale target.
      MachineManager.instance.curTick = SaveState.instance.startTick;
      _targetTick = SaveState.instance.startTick;
    }

    if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_NoScanRequirements) || FlowManager.instance.curLevel.disableScans)
    {
      machineManagers[0].techTreeState.ScanAllTech();
    }

    if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_BBNoRecipe))
    {
      machineManagers[0].techTreeState.UnlockAllFreeUnlockVariants();
    }

    MachineManager.instance.UpdateAll(true, false);
    // Slots 1 and 2 start as clones of slot 0, so all three ring entries hold the same tick after
    // loading. This relies on PreInit having made slot 0 live.
    for (int i = 1; i < machineManagers.Length; i++)
    {
      machineManagers[i].myIndex = i;
      machineManagers[i].Init();
      machineManagers[0].CloneTo(ref machineManagers[i], false);
    }
    VoxelChunkOcclusionManager.instance.RegisterOccludable(this);
    snapCubePool.Init();
  }
  
  public void PreInit(bool isClient = false)
  {
    isMultiplayerClient = isClient;
    _needInit = true;
    machineStateIndex = 0;
    MachineManager.instance = machineManagers[machineStateIndex];
    machineManagers[machineStateIndex].myIndex = machineStateIndex;
    machineManagers[machineStateIndex].Init();
    MachineManager.instance.ResetMachineListRefs();
  }

  public void HandleServerTimeSync(int newTickNum)
  {
    _lastSyncTick = newTickNum;
    // Drops the leftover fraction so the local clock restarts exactly on the server tick.
    _timeToProcess = 0;
    _targetTick = newTickNum;

    if (FlowManager.isTransitioning)
    {
      if (_targetTick > machineManager.curTick)
      {
        // dt 0 adds no time, but tickDiff against the new target still makes SimUpdateAll step the
        // sim up to the server tick before loading finishes.
        SimUpdateAll(0);
      }

      LoadingUI.instance.OnFinishLoading();
    }
  }

  private void HandleEnqueuingClientActions()
  {
    if (NetworkMessageRelay.instance == null || NetworkMessageRelay.instance.ClientQueue.Count == 0) return;
    int tick = NetworkMessageRelay.instance.ClientQueue.Peek().tick;
    // Waits until the target tick has passed the action's tick before rolling back for it.
    if (_targetTick <= tick) return;

    if (machineManagers[prevMachineStateIndex].curTick > tick)
    {
      // The slot before the cached one in the ring; with prev 2 this is (2+3-1)%3 = 1. It is used
      // if it holds an older tick.
      int otherIndex = (prevMachineStateIndex + machineManagers.Length - 1) % machineManagers.Length;
      if (machineManagers[otherIndex].curTick < machineManagers[prevMachineStateIndex].curTick)
      {
        prevMachineStateIndex = otherIndex;
      }
      if (machineManagers[prevMachineStateIndex].curTick > tick)
      {
        Debug.LogError($"Can't rewind to {tick}, can only go back to {machineManagers[prevMachineStateIndex].curTick} for current tick: {MachineManager.instance.curTick}");

        // No slot is old enough, so the action is dropped. The recursion then checks the next one,
        // and each call removes one entry, so it ends.
        Debug.LogError($"Discarding {NetworkMessageRelay.instance.ClientQueue.Dequeue()}");
        HandleEnqueuingClientActions();
        return;
      }
    }
    machineManagers[prevMachineStateIndex].QueueUpActions(NetworkMessageRelay.instance.ClientQueue, _actionsToProcess, ref _nextActionTick);
  }
  private void ProcessPendingClientMessages(int tickNum)
  {
    // Relies on ProcessClientActionsForTick consuming that tick's actions; the head of the queue
    // then gives the next tick to wait for.
    while (_nextActionTick == tickNum)
    {
      MachineManager.instance.ProcessClientActionsForTick(tickNum, _actionsToProcess);

      _nextActionTick = _actionsToProcess.Count > 0 ? _actionsToProcess.Peek().tick : -1;
    }
  }
  private void SimulateClientMessages()
  {
    needUpdateOcclusion = true;
    // The live tick before rollback; the sim is replayed back up to it at the end.
    int targetTick = MachineManager.instance.curTick;
    // Set the machine state to the previous buffer and this one in turn..
    machineStateIndex = prevMachineStateIndex;
    // And make sure to grab the current visual state as this is the only place it gets updated.
    MachineManager.instance.CopyVisuals(machineManagers[machineStateIndex]);
    MachineManager.instance = machineManagers[machineStateIndex];
    MachineManager.instance.myIndex = machineStateIndex;
    MachineManager.instance.ResetMachineListRefs();
    int lastActionQueued = _lastActionQueued;
    // Actions queued past the live tick raise the target, so the timing state moves forward with
    // them.
    if (targetTick < lastActionQueued)
    {
      targetTick = lastActionQueued;
      _timeToProcess = 0;
      _targetTick = targetTick;
    }
    
    ProcessPendingClientMessages(machineManagers[machineStateIndex].curTick);
    for (int i = machineManagers[machineStateIndex].curTick + 1; i <= lastActionQueued; i++)
    {
      // The first UpdateAll argument is true only on the tick that equals the final target.
      MachineManager.instance.UpdateAll(i == targetTick, true);

      ProcessPendingClientMessages(i);
    }

    if (_nextActionTick != -1)
    {
      Debug.LogError("Still have queued actions left!");
    }

    // Then finish out the remainder of machine updates in the updated sim buffer

    machineStateIndex = (prevMachineStateIndex + 1) % machineManagers.Length;
    machineManagers[prevMachineStateIndex].pendingVoxelChanges.Apply();
    machineManagers[prevMachineStateIndex].CloneTo(ref machineManagers[machineStateIndex], false);
    MachineManager.instance = machineManagers[machineStateIndex];
    MachineManager.instance.ResetMachineListRefs();

    for (int i = machineManagers[machineStateIndex].curTick + 1; i <= targetTick; i++)
    {
      MachineManager.instance.UpdateAll(i == targetTick, true);
    }
  }

  private void SimUpdateAll(float dt)
  {
    _timeToProcess += dt * Player.instance.cheats.simSpeed;

    if (_timeToProcess >= 0.015625f)
    {
      // Example: 0.04 s gives floor(2.56) = 2 ticks and leaves 0.04 - 0.03125 = 0.00875 s.
      int incTick = Mathf.FloorToInt(_timeToProcess / 0.015625f);
      _targetTick += incTick;
      _timeToProcess -= incTick * 0.015625f;
    }
    
    // Computed before host and client actions are handled, from the live tick at that moment.
    int tickDiff = Math.Max(0, _targetTick - MachineManager.instance.curTick);

    if (NetworkMessageRelay.instance != null)
    {
      if (FlowManager.isReplayMode && NetworkMessageRelay.instance.replayHostQueue.Count > 0)
      {
        SaveState.SerializedHostAction act = NetworkMessageRelay.instance.replayHostQueue.Peek();
        while (act != null && act.action.GetInfo().tick <= MachineManager.instance.curTick)
        {
          Debug.Log("[MP] Replay Host. Tick: " + act.action.GetInfo().tick + ". Adding action to be processed: " + act + " from network ID " + act.networkID);
          NetworkMessageRelay.instance.replayHostQueue.Dequeue();
          // The recorded network ID is carried in the connection's authenticationData.
          NetworkConnectionToClient fakeConn = new NetworkConnectionToClient(999);
          fakeConn.authenticationData = act.networkID;
          EnqueuedNetworkAction playedAction = new EnqueuedNetworkAction(act.action, fakeConn);
          NetworkMessageRelay.instance.HostQueue.Enqueue(playedAction);

          if (NetworkMessageRelay.instance.replayHostQueue.Count > 0)
          {
            act = NetworkMessageRelay.instance.replayHostQueue.Peek();
          }
          else
          {
            act = null;
          }
        }
      }
      // Host / Client / Local Simulation still need to enqueue and process pending
      //  actions at the relevant times.
      while (NetworkMessageRelay.instance.HostQueue.Count > 0)
      {
        EnqueuedNetworkAction act = NetworkMessageRelay.instance.HostQueue.Dequeue();
        // In replay mode the recorded info is kept as stored; otherwise the action is stamped with
        // the current tick and its sender data before ProcessOnHost.
        if (!FlowManager.isReplayMode)
        {
          act.action.GetInfo().tick = MachineManager.instance.curTick;
          act.action.GetInfo().actionType = act.action.actionType;
          // The result of serialization changes for replay mode..
          //  but we want the recorded actions anyway...
          act.action.SerializeForHost(act.sender);
          act.action.GetInfo().actionID = act.action.actionID;
          act.action.GetInfo().senderDisplayNameRichText = NetworkMessageRelay.GetPlayer(act.sender, out _).display.displayNameRichText;
        }
        
        bool actionValid = act.action.ProcessOnHost(act.sender);
        // Reports the host result to the local player's pending-action tracking.
        Player.instance.networkedPlayer.ClearPendingAction(act.action.actionID, actionValid);
      }
    }

    if (isMultiplayerClient)
    {
      if (FlowManager.isReplayMode && NetworkMessageRelay.instance.replayClientQueue.Count > 0)
      {
        SaveState.SerializedClientInfo cInfo = NetworkMessageRelay.instance.replayClientQueue.Peek();
        // Feeds recorded client messages into the live queue once the sim reaches the tick they
        // were received at.
        while (cInfo != null && cInfo.tickReceived <= MachineManager.instance.curTick)
        {
          NetworkMessageRelay.instance.ClientQueue.Enqueue(NetworkMessageRelay.instance.replayClientQueue.Dequeue().info);
          if (NetworkMessageRelay.instance.replayClientQueue.Count > 0)
          {
            cInfo = NetworkMessageRelay.instance.replayClientQueue.Peek();
          }
          else
          {
            cInfo = null;
          }
        }
      }
      try
      {
        HandleEnqueuingClientActions();
        if (_nextActionTick != -1)
        {
          SimulateClientMessages();
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
        // Any error while rolling back or replaying ends the session instead of letting the client
        // continue in an unknown state.
        NetworkConnector.Disconnect(true);
      }
    }

      
    if (tickDiff > 0)
    {
      for (int i = 1; i <= tickDiff; i++)
      {
        MachineManager.instance.UpdateAll(i == tickDiff, true);
      }
    }

    if (isMultiplayerClient)
    {
      // Once the live slot is more than 512 ticks past the rollback point, the ring rotates so
      // rewinds stay short.
      if (machineManagers[machineStateIndex].curTick - machineManagers[prevMachineStateIndex].curTick > 512)
      {
        CreateNewCachedState();
      }
      
      if (!FlowManager.isTransitioning)
      {
        // Requests the server tick at most every 5 unscaled seconds, and only while connected and
        // not transitioning.
        if (Time.unscaledTime - _lastSyncRequestTime > 5.0f)
        {
          if (NetworkClient.active)
          {
            _lastSyncRequestTime = Time.unscaledTime;
            NetworkMessageRelay.instance.RequestCurrentSimTick(null);
          }
        }
      }
    }
  }

  private void CreateNewCachedState()
  {
    // Example with live 0 and cached 2: slot 0 is frozen as the cached state, slot 1 becomes live
    // with a clone of it, and slot 2 stays as the older fallback.
    int nextMachineStateIndex = (machineStateIndex + 1) % machineManagers.Length;
    prevMachineStateIndex = machineStateIndex;

    machineStateIndex = nextMachineStateIndex;

    machineManagers[prevMachineStateIndex].CloneTo(ref machineManagers[machineStateIndex], false);

    MachineManager.instance = machineManagers[machineStateIndex];
    MachineManager.instance.ResetMachineListRefs();
  }
}
