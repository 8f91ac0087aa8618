/*
 * Keeps the power accounts of one network and provides lookups over
 * PowerState.instance.powerNetworks. A network whose parentNetwork equals its id is top-level. In
 * UpdatePowerStatus it gathers the powered objects of every id in childNetworks, sums generation
 * and usage, powers all-or-nothing machines, settles the balance and spike requests against
 * accumulators, sets satisfaction and records history. Any other network copies its parent's
 * totals, so parents should update before their children in a pass to show current figures.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class PowerNetwork
{
	[Serializable]
	public struct UsageBreakdownEntry : IComparable<UsageBreakdownEntry>
	{
		public int resId;

		public int count;

		public int usageInKilowatts;

		public UsageBreakdownEntry(int newResId)
		{
			resId = newResId;
			count = 0;
			usageInKilowatts = 0;
		}

		public int CompareTo(UsageBreakdownEntry other)
		{
			int result = other.usageInKilowatts.CompareTo(usageInKilowatts);
			if (result != 0)
			{
				return result;
			}
			return other.resId.CompareTo(resId);
		}

		public void Reset()
		{
			count = 0;
			usageInKilowatts = 0;
		}
	}

	[Serializable]
	public struct SpikeRequest : IComparable<SpikeRequest>, IEquatable<SpikeRequest>
	{
		public int tick;

		public GenericMachineInstanceRef machine;

		public float energyRequired;

		public int CompareTo(SpikeRequest other)
		{
			if (energyRequired != other.energyRequired)
			{
				return energyRequired.CompareTo(other.energyRequired);
			}
			if (tick != other.tick)
			{
				return tick.CompareTo(other.tick);
			}
			return machine.instanceId.CompareTo(other.machine.instanceId);
		}

		public bool Equals(SpikeRequest other)
		{
			return machine.Equals(other.machine);
		}
	}

	[Serializable]
	public struct PowerHistoryEntry
	{
		public float deltaTime;

		public float totalGeneration;

		public float totalUsage;

		public float satisfaction;
	}

	public const bool USE_SINGLE_NETWORK = false;

	/// <summary>
	/// Indexed by machine type; scales each consumer's usage.
	/// </summary>
	public static float[] powerConsumptionMultipliers;

	public HashSet<GenericMachineInstanceRef> myPoweredObjects = new HashSet<GenericMachineInstanceRef>();

	public readonly HashSet<int> myConduits = new HashSet<int>();

	public readonly int id = -1;

	/// <summary>
	/// Equals id for a top-level network.
	/// </summary>
	public int parentNetwork = -1;

	public HashSet<int> childNetworks = new HashSet<int>();

	/// <summary>
	/// Queued on child networks and granted by the top-level network in UpdateAccumulatorEnergy.
	/// </summary>
	public List<SpikeRequest> pendingSpikeRequests = new List<SpikeRequest>();

	public List<PowerHistoryEntry> usageHistory = new List<PowerHistoryEntry>();

	private HashSet<int> _resTypesUsed = new HashSet<int>();

	public float satisfactionLevel = 1f;

	private readonly Dictionary<int, int> networkTypeIndices = new Dictionary<int, int>();

	private readonly List<GenericMachineInstanceRef> allPoweredObjects = new List<GenericMachineInstanceRef>();

	private readonly List<GenericMachineInstanceRef> allOrNothingObjects = new List<GenericMachineInstanceRef>();

	private readonly List<MachineInstanceRef<AccumulatorInstance>> allAccumulators = new List<MachineInstanceRef<AccumulatorInstance>>();

	private float timeUntilNextEntry;

	private const float TIME_BETWEEN_HISTORY_ENTRIES = 0.5f;

	private const int NUM_HISTORY_ENTRIES = 20;

	/// <summary>
	/// 20 entries at 0.5 seconds each.
	/// </summary>
	public float totalEntriesTime => 10f;

	public UsageBreakdownEntry[] usageBreakdown;

	public int totalUsage;

	public int totalGenerated;

	/// <summary>
	/// Summed from accumulators on each update, then adjusted as they charge and drain.
	/// </summary>
	public float _totalAccumEnergy;

	public float _maxAccumEnergyPossible;

	public int _lastAccumDelta;

	public PowerNetwork(int newId)
	{
		id = newId;
	}

	/// <summary>
	/// Totals the stored and maximum energy, then covers a deficit from storage. If stored energy
	/// cannot supply the whole deficit for dt, all of it is drained, counted as generation, and no
	/// spikes are granted. Example: deficit 50, dt 0.1 and stored 3 give a rate of 30, so
	/// totalGenerated rises by 30 and 3 is drained. Otherwise the full deficit counts as generated,
	/// and the deficit times dt is drained below.
	/// </summary>
	private void UpdateAccumulatorEnergy(float dt, int powerAvailable, ref bool hadAnyEnergy)
	{
		for (int i = 0; i < allAccumulators.Count; i++)
		{
			ref AccumulatorInstance accumulator = ref allAccumulators[i].Get();
			_maxAccumEnergyPossible += accumulator.baseMaxCapacity;
			_totalAccumEnergy += accumulator.storedEnergy;
		}
		_maxAccumEnergyPossible *= GameState.instance.accumulatorCapacity;
		if (!hadAnyEnergy && _totalAccumEnergy > 0f)
		{
			hadAnyEnergy = true;
		}
		if (powerAvailable < 0 && dt > 0f)
		{
			int availableRate = WELVEREL_Utils.RoundToInt(_totalAccumEnergy / dt);
			if (availableRate <= -powerAvailable)
			{
				if (availableRate > 0)
				{
					totalGenerated += availableRate;
					DrainEnergyHelper((float)availableRate * dt);
				}
				return;
			}
			totalGenerated += -powerAvailable;
		}
		// Negative when there is a surplus, which is stored instead of drained.
		float energyToDrain = (float)(-powerAvailable) * dt;
		int grantedSpikeCount = 0;
		foreach (int childNetwork in childNetworks)
		{
			ref List<SpikeRequest> spikeRequests = ref PowerState.instance.powerNetworks[childNetwork].pendingSpikeRequests;
			int count = spikeRequests.Count;
			int granted = 0;
			if (count == 0)
			{
				continue;
			}
			// Walks from the back, where the oldest requests sit because AddSpikeReference inserts
			// at the front. It stops at the first request that would not keep the total drain
			// strictly below the stored energy.
			for (int j = count - 1; j >= 0; j--)
			{
				if (energyToDrain + spikeRequests[j].energyRequired >= _totalAccumEnergy)
				{
					break;
				}
				energyToDrain += spikeRequests[j].energyRequired;
				granted++;
			}
			grantedSpikeCount += granted;
			for (int k = 0; k < granted; k++)
			{
				int index = count - 1 - k;
				SpikeRequest spikeRequest = spikeRequests[index];
				ref PowerInfo powerInfo = ref spikeRequest.machine.GetPowerInfo();
				// Flips the sign of the machine's spikeRequest value and removes the request from
				// the queue.
				powerInfo.spikeRequest = -powerInfo.spikeRequest;
				spikeRequests.RemoveAt(index);
			}
		}
		if (powerAvailable != 0 || grantedSpikeCount != 0)
		{
			if (energyToDrain > 0f)
			{
				DrainEnergyHelper(energyToDrain);
			}
			else
			{
				AddEnergyHelper(0f - energyToDrain);
			}
		}
	}

	/// <summary>
	/// Fills accumulators in instanceId order, each up to maxCapacity, and skips full ones; energy
	/// beyond the total capacity is dropped.
	/// </summary>
	private void AddEnergyHelper(float energy)
	{
		if (allAccumulators.Count == 0)
		{
			return;
		}
		allAccumulators.Sort((MachineInstanceRef<AccumulatorInstance> x, MachineInstanceRef<AccumulatorInstance> y) => x.instanceId.CompareTo(y.instanceId));
		for (int i = 0; i < allAccumulators.Count; i++)
		{
			ref AccumulatorInstance accumulator = ref allAccumulators[i].Get();
			if (!(accumulator.maxCapacity > accumulator.storedEnergy))
			{
				continue;
			}
			float newEnergy = accumulator.storedEnergy + energy;
			if (newEnergy <= accumulator.maxCapacity)
			{
				accumulator.storedEnergy = newEnergy;
				_totalAccumEnergy += energy;
				energy = 0f;
				break;
			}
			_totalAccumEnergy += accumulator.maxCapacity - accumulator.storedEnergy;
			energy -= accumulator.maxCapacity - accumulator.storedEnergy;
			accumulator.storedEnergy = accumulator.maxCapacity;
		}
	}

	/// <summary>
	/// Empties accumulators in instanceId order; a request above the total stored energy drains
	/// everything, and the remainder is ignored.
	/// </summary>
	private void DrainEnergyHelper(float energy)
	{
		if (allAccumulators.Count == 0)
		{
			return;
		}
		allAccumulators.Sort((MachineInstanceRef<AccumulatorInstance> x, MachineInstanceRef<AccumulatorInstance> y) => x.instanceId.CompareTo(y.instanceId));
		for (int i = 0; i < allAccumulators.Count; i++)
		{
			ref AccumulatorInstance accumulator = ref allAccumulators[i].Get();
			if (!(accumulator.storedEnergy > 0f))
			{
				continue;
			}
			float newEnergy = accumulator.storedEnergy - energy;
			if (newEnergy > 0f)
			{
				accumulator.storedEnergy = newEnergy;
				_totalAccumEnergy -= energy;
				energy = 0f;
				break;
			}
			energy -= accumulator.storedEnergy;
			_totalAccumEnergy -= accumulator.storedEnergy;
			accumulator.storedEnergy = 0f;
		}
	}

	/// <summary>
	/// Forwards up one parent level per call until it reaches the top-level network, which drains
	/// only if it holds the whole amount.
	/// </summary>
	public bool TryDrainEnergy(float amountToDrain)
	{
		if (parentNetwork != id)
		{
			return GetNetwork(parentNetwork).TryDrainEnergy(amountToDrain);
		}
		if (_totalAccumEnergy < amountToDrain)
		{
			return false;
		}
		DrainEnergyHelper(amountToDrain);
		return true;
	}

	/// <summary>
	/// Insertion sort of the last update's resource ids, largest usage first and the higher resId
	/// first on ties. Example: usage 5 for ids 3 and 7 and usage 9 for id 1 gives 1, 7, 3. Returns
	/// how many ids were written.
	/// </summary>
	public int GetHighestUsageResIds(List<int> sortedUsageOrder)
	{
		sortedUsageOrder.Clear();
		foreach (int resId in _resTypesUsed)
		{
			int usageInKilowatts = usageBreakdown[resId].usageInKilowatts;
			int insertIndex = -1;
			for (int i = 0; i < sortedUsageOrder.Count; i++)
			{
				int usageInKilowatts2 = usageBreakdown[sortedUsageOrder[i]].usageInKilowatts;
				if (usageInKilowatts > usageInKilowatts2 || (usageInKilowatts == usageInKilowatts2 && resId > sortedUsageOrder[i]))
				{
					insertIndex = i;
					break;
				}
			}
			if (insertIndex >= 0)
			{
				sortedUsageOrder.Insert(insertIndex, resId);
			}
			else
			{
				sortedUsageOrder.Add(resId);
			}
		}
		return _resTypesUsed.Count;
	}

	public void UpdatePowerStatus(float dt)
	{
		timeUntilNextEntry -= dt;
		_resTypesUsed.Clear();
		networkTypeIndices.Clear();
		allOrNothingObjects.Clear();
		allPoweredObjects.Clear();
		allAccumulators.Clear();
		totalUsage = 0;
		totalGenerated = 0;
		_lastAccumDelta = 0;
		_totalAccumEnergy = 0f;
		_maxAccumEnergyPossible = 0f;
		// Non-top-level networks take their parent's figures and keep zeroed accumulator totals
		// and empty object lists.
		if (parentNetwork != id)
		{
			ref PowerNetwork parent = ref PowerState.instance.powerNetworks[parentNetwork];
			totalUsage = parent.totalUsage;
			totalGenerated = parent.totalGenerated;
			satisfactionLevel = parent.satisfactionLevel;
			return;
		}
		int allOrNothingUsage = 0;
		foreach (int childNetwork in childNetworks)
		{
			foreach (GenericMachineInstanceRef myPoweredObject in PowerState.instance.powerNetworks[childNetwork].myPoweredObjects)
			{
				if (myPoweredObject.typeIndex == MachineTypeEnum.Accumulator)
				{
					allAccumulators.Add(myPoweredObject.Cast<AccumulatorInstance>());
				}
				else if (myPoweredObject.IsGenerator)
				{
					// Generators are subtracted, so one reporting -100 adds 100 to generation.
					totalGenerated -= myPoweredObject.CurPowerConsumption;
				}
				else if (myPoweredObject.IsAllOrNothing)
				{
					allOrNothingObjects.Add(myPoweredObject);
				}
				else
				{
					allPoweredObjects.Add(myPoweredObject);
					int usage = WELVEREL_Utils.RoundToInt((float)myPoweredObject.CurPowerConsumption * powerConsumptionMultipliers[(int)myPoweredObject._typeIndex]);
					// These two types count in the totals but not in the breakdown.
					if (myPoweredObject._typeIndex != MachineTypeEnum.RepairableElevator && myPoweredObject._typeIndex != MachineTypeEnum.ProductionTerminal)
					{
						int resId = myPoweredObject.ResId;
						if (_resTypesUsed.Add(resId))
						{
							// Reset only on first use in this update, because the array persists
							// between updates.
							usageBreakdown[resId].Reset();
						}
						ref UsageBreakdownEntry entry = ref usageBreakdown[resId];
						entry.count++;
						entry.usageInKilowatts += usage;
					}
					totalUsage += usage;
				}
			}
		}
		totalGenerated = Mathf.RoundToInt((float)totalGenerated * PowerState.instance.powerOutputMultiplier);
		// All-or-nothing machines are served in list order. Each is powered only if its full
		// scaled maximum fits in generation after scaling usage and earlier grants, before any
		// accumulator energy is counted. Example: generation 100, usage 60 and needs of 30 then 20
		// give powered, then unpowered. The count rises even when a machine is unpowered.
		foreach (GenericMachineInstanceRef allOrNothingObject in allOrNothingObjects)
		{
			int resId2 = allOrNothingObject.ResId;
			if (_resTypesUsed.Add(resId2))
			{
				usageBreakdown[resId2].Reset();
			}
			int requiredUsage = WELVEREL_Utils.RoundToInt((float)allOrNothingObject.MaxPowerConsumption * powerConsumptionMultipliers[(int)allOrNothingObject.typeIndex]);
			ref UsageBreakdownEntry breakdownEntry = ref usageBreakdown[resId2];
			breakdownEntry.count++;
			bool powered = requiredUsage + allOrNothingUsage + totalUsage <= totalGenerated;
			allOrNothingObject.GetPowerInfo().powerSatisfaction = (powered ? 1f : 0f);
			if (powered)
			{
				breakdownEntry.usageInKilowatts += requiredUsage;
				allOrNothingUsage += requiredUsage;
			}
		}
		bool hasEnergy = totalGenerated > allOrNothingUsage;
		// Net balance before accumulators; positive charges them and negative drains them.
		_lastAccumDelta = totalGenerated - totalUsage - allOrNothingUsage;
		if (allAccumulators.Count > 0)
		{
			UpdateAccumulatorEnergy(dt, totalGenerated - totalUsage - allOrNothingUsage, ref hasEnergy);
		}
		// Generation left after all-or-nothing loads, divided by scaling usage and capped at 1.
		// Example: generation 80, all-or-nothing 20 and usage 120 give 0.5. With no scaling usage
		// it is 1 or 0, depending on hasEnergy.
		satisfactionLevel = ((totalUsage == 0) ? (hasEnergy ? 1f : 0f) : Mathf.Min(1f, (float)(totalGenerated - allOrNothingUsage) / (float)totalUsage));
		// From here on, totalUsage includes all-or-nothing loads for the history and for readers
		// of the field.
		totalUsage += allOrNothingUsage;
		foreach (GenericMachineInstanceRef allPoweredObject in allPoweredObjects)
		{
			allPoweredObject.GetPowerInfo().powerSatisfaction = satisfactionLevel;
		}
		if (usageHistory.Count > 0)
		{
			// The newest entry's deltaTime tracks the time elapsed since that entry was added.
			PowerHistoryEntry value = usageHistory[usageHistory.Count - 1];
			value.deltaTime = 0.5f - timeUntilNextEntry;
			usageHistory[usageHistory.Count - 1] = value;
		}
		// At most 20 entries are kept, one every 0.5 seconds; the timer resets to 0.5, so any
		// overshoot past zero is not carried over.
		if (timeUntilNextEntry <= 0f)
		{
			if (usageHistory.Count >= NUM_HISTORY_ENTRIES)
			{
				usageHistory.RemoveAt(0);
			}
			PowerHistoryEntry item = new PowerHistoryEntry
			{
				satisfaction = satisfactionLevel,
				totalGeneration = totalGenerated,
				totalUsage = totalUsage,
				deltaTime = 0f
			};
			usageHistory.Add(item);
			timeUntilNextEntry = 0.5f;
		}
	}

	public static bool HasNoPowerNetworks()
	{
		// True when every slot is in the free list.
		return PowerState.instance.powerNetworks.Length <= PowerState.instance.availablePowerNetworkSlots.Count;
	}

	/// <summary>
	/// Returns null only when the id is out of range; freed slots are not checked.
	/// </summary>
	public static PowerNetwork GetNetwork(int id)
	{
		if (id < 0 || id >= PowerState.instance.powerNetworks.Length)
		{
			return null;
		}
		return PowerState.instance.powerNetworks[id];
	}

	/// <summary>
	/// Follows parentNetwork until it reaches a network that is its own parent; the chain must end
	/// that way or this loops forever.
	/// </summary>
	public static PowerNetwork GetTopLevelParentNetwork(int id)
	{
		if (id < 0 || id >= PowerState.instance.powerNetworks.Length)
		{
			return null;
		}
		while (PowerState.instance.powerNetworks[id].parentNetwork != id)
		{
			id = PowerState.instance.powerNetworks[id].parentNetwork;
		}
		return PowerState.instance.powerNetworks[id];
	}

	public static bool HasNetwork(int id, bool requireMachines = false)
	{
		// Freed slots count as absent; requireMachines also requires objects on the top-level
		// parent.
		if (id < 0 || id >= PowerState.instance.powerNetworks.Length || PowerState.instance.availablePowerNetworkSlots.Contains(id))
		{
			return false;
		}
		return !requireMachines || GetTopLevelParentNetwork(id).myPoweredObjects.Count > 0;
	}

	/// <summary>
	/// Picks the top-level network with the highest sum of generation, usage and stored energy. The
	/// first one found is taken even with a negative score, and ties keep the earlier index.
	/// Returns -1 when there is none.
	/// </summary>
	public static int FindPopulatedNetwork()
	{
		int result = -1;
		int bestScore = int.MinValue;
		PowerState instance = PowerState.instance;
		for (int i = 0; i < instance.powerNetworks.Length; i++)
		{
			if (instance.availablePowerNetworkSlots.Contains(i))
			{
				continue;
			}
			PowerNetwork powerNetwork = instance.powerNetworks[i];
			if (powerNetwork.parentNetwork == powerNetwork.id)
			{
				int score = powerNetwork.totalGenerated + powerNetwork.totalUsage + WELVEREL_Utils.FloorToInt(powerNetwork._totalAccumEnergy);
				if (result == -1 || score > bestScore)
				{
					result = i;
					bestScore = score;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Allocates the breakdown array once, sized by GameDefines.GetMaxResId, then empties all the
	/// sets and makes the network its own top-level parent.
	/// </summary>
	public void ResetPowerNetworkReferences()
	{
		if (usageBreakdown == null || usageBreakdown.Length == 0)
		{
			usageBreakdown = new UsageBreakdownEntry[GameDefines.GetMaxResId()];
			for (int i = 0; i < usageBreakdown.Length; i++)
			{
				usageBreakdown[i] = new UsageBreakdownEntry(i);
			}
		}
		_resTypesUsed.Clear();
		usageHistory.Clear();
		myConduits.Clear();
		myPoweredObjects.Clear();
		childNetworks.Clear();
		pendingSpikeRequests.Clear();
		parentNetwork = id;
		foreach (GenericMachineInstanceRef myPoweredObject in myPoweredObjects)
		{
			myPoweredObject.MarkForPowerNetworkRefresh();
		}
	}

	/// <summary>
	/// Copies state into dest and reuses its collections; id, the per-update lists and
	/// networkTypeIndices are not copied.
	/// </summary>
	public void CopyTo(ref PowerNetwork dest)
	{
		dest.parentNetwork = parentNetwork;
		dest.childNetworks.Clear();
		foreach (int childNetwork in childNetworks)
		{
			dest.childNetworks.Add(childNetwork);
		}
		WELVEREL_Utils.CopySimpleStructArray(ref dest.pendingSpikeRequests, in pendingSpikeRequests);
		dest.myConduits.Clear();
		foreach (int myConduit in myConduits)
		{
			dest.myConduits.Add(myConduit);
		}
		dest.myPoweredObjects.Clear();
		foreach (GenericMachineInstanceRef myPoweredObject in myPoweredObjects)
		{
			dest.myPoweredObjects.Add(myPoweredObject);
		}
		dest.usageHistory.Clear();
		foreach (PowerHistoryEntry item in usageHistory)
		{
			dest.usageHistory.Add(item);
		}
		WELVEREL_Utils.CopySimpleStructArray(ref dest._resTypesUsed, in _resTypesUsed);
		WELVEREL_Utils.CopySimpleStructArray(ref dest.usageBreakdown, in usageBreakdown);
		dest.timeUntilNextEntry = timeUntilNextEntry;
		dest.satisfactionLevel = satisfactionLevel;
		dest.totalGenerated = totalGenerated;
		dest.totalUsage = totalUsage;
		dest._totalAccumEnergy = _totalAccumEnergy;
		dest._maxAccumEnergyPossible = _maxAccumEnergyPossible;
		dest._lastAccumDelta = _lastAccumDelta;
	}

	/// <summary>
	/// Walks backwards so removals do not shift entries still to be checked; removes every request
	/// from that machine.
	/// </summary>
	public void RemoveSpikeReference(uint instanceId)
	{
		for (int i = pendingSpikeRequests.Count - 1; i >= 0; i--)
		{
			SpikeRequest spikeRequest = pendingSpikeRequests[i];
			if (spikeRequest.machine.instanceId == instanceId)
			{
				pendingSpikeRequests.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Keeps one request per machine and puts the new one at the front, so the list runs from
	/// newest to oldest.
	/// </summary>
	public void AddSpikeReference(in GenericMachineInstanceRef newRef, float spikeRequestAmount, int tick)
	{
		RemoveSpikeReference(newRef.instanceId);
		SpikeRequest item = new SpikeRequest
		{
			energyRequired = spikeRequestAmount,
			tick = tick,
			machine = newRef
		};
		int index = 0;
		for (int i = pendingSpikeRequests.Count - 1; i >= 0; i--)
		{
			SpikeRequest spikeRequest = pendingSpikeRequests[i];
			if (spikeRequest.machine.instanceId == newRef.instanceId)
			{
				pendingSpikeRequests.RemoveAt(i);
			}
		}
		pendingSpikeRequests.Insert(index, item);
	}

	/// <summary>
	/// Reflects the last UpdatePowerStatus; always false on non-top-level networks, which clear the
	/// list and return early.
	/// </summary>
	public bool HasMachinesThatScaleWithPower()
	{
		return allPoweredObjects.Count > 0;
	}
}
