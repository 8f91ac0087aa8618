/*
 * Simulates a thresher machine that turns threshable plants from its input inventory into recipe
 * outputs, burning fuel or drawing electric power while it works. SimUpdate runs each tick: it
 * refreshes power, scales time by power for electric machines, then UpdateCrafting either starts a
 * recipe via HasPlantsToThresh and TakePlantsToThresh or advances progress using ConsumeFuel.
 * Finished outputs go to the output inventory, and fuel-valued outputs go to the fuel inventory
 * first on fuel machines. ValidateAddResources and AddResources decide which of the three
 * inventories an incoming resource may enter. Those two methods and GetAllResourcesOnDeconstruct
 * are reached through static ref wrappers, which run on the caller's stored struct rather than on
 * a copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public struct ThresherInstance : IMachineInstance<ThresherInstance, ThresherDefinition>
	{
		public GridInfo gridInfo;
		public PowerInfo powerInfo;
		public CommonMachineInfo commonInfo;
		public ThresherDefinition _myDef;

		/// <summary>
		/// Fraction of the current fuel unit still unburnt: 1 when a new fuel stack is taken, and 0
		/// when nothing is burning.
		/// </summary>
		public float fuelLeft;
		public bool hasFuel;
		public float energyConsumption;
		/// <summary>
		/// The fuel resource now burning; null makes the next ConsumeFuel call pull a stack from
		/// the fuel inventory.
		/// </summary>
		public ResourceInfo currentFuelInfo;

		public SchematicsRecipeData curSchematic;
		/// <summary>
		/// Unlike curSchematic, ClearCrafting leaves this set, so it still names the most recent
		/// recipe after the machine goes idle.
		/// </summary>
		public SchematicsRecipeData lastSchematic;

		/// <summary>
		/// Fraction of the current craft done; it can pass 1 within a tick, and the overflow
		/// carries into the next craft.
		/// </summary>
		public float progress;
		public float craftingEfficiency;
		public bool isCrafting; //specifically set to true when now crafting
		public bool usesFuel;

		/// <summary>
		/// Static, so one value scales crafting speed for every thresher at once.
		/// </summary>
		public static float thresherSpeedMultiplier = 1f;
		
		public ThresherDefinition myDef
		{
			get { return _myDef; }
			set { _myDef = value; }
		}

		public FunctionContainerForMachineInstance<ThresherInstance> funcStruct => _myDef.funcContainer;
		
		public ref CommonMachineInfo GetCommonInfoRef(ref ThresherInstance inst) => ref inst.commonInfo;
				
		public ref GridInfo GetGridInfoRef(ref ThresherInstance inst) => ref inst.gridInfo;
		
		public ref PowerInfo GetPowerInfoRef(ref ThresherInstance inst) => ref inst.powerInfo;
		
		
		public GridInfo GetMyGridInfo()
		{
			return gridInfo;
		}

		public void SetMyGridInfo(GridInfo newGridInfo)
		{
			gridInfo = newGridInfo;
		}
		public int numInventories => commonInfo.inventories.Length;
		public float curEfficiency => funcStruct.getCurEfficiency(ref this);
		public void SetGameObjReference(GameObject obj)
		{
			commonInfo.refGameObj = obj;
		}

		/// <summary>
		/// Counts as on while a craft runs, or while input plants are waiting and fuel or enough
		/// power is present.
		/// </summary>
		public bool isOn => HasPlantsToThresh() || isCrafting;

		/// <summary>
		/// CopyBasicInfoFrom handles definition, common, grid and power info; each
		/// thresher-specific field is copied by hand here, so a field missing from this list is not
		/// copied.
		/// </summary>
		public void CopyFrom(in ThresherInstance src)
		{
			CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
			fuelLeft = src.fuelLeft;
			hasFuel = src.hasFuel;
			energyConsumption = src.energyConsumption;
			currentFuelInfo = src.currentFuelInfo;
			curSchematic = src.curSchematic;
			lastSchematic = src.lastSchematic;
			progress = src.progress;
			craftingEfficiency = src.craftingEfficiency;
			isCrafting = src.isCrafting;
			usesFuel = src.usesFuel;
		}

		/// <summary>
		/// Inventory layout is fixed: 0 is output, 1 is input, 2 is fuel; ValidateAddResources uses
		/// the same indices.
		/// </summary>
		public ref Inventory GetOutputInventory() => ref commonInfo.inventories[0];
		public ref Inventory GetInputInventory() => ref commonInfo.inventories[1];
		public ref Inventory GetFuelInventory() => ref commonInfo.inventories[2];

		// this is the main work function that does this machine's primary task - condensing plants in our case
		public void SimUpdate(float dt)
		{
			// The network is rebuilt only when flagged, so neighbor changes take effect on the
			// next tick.
			if (powerInfo.shouldRefreshPowerNetwork)
				powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef());
			
			powerInfo.UpdateSimplePowerUsage(isCrafting);
			
			if (!usesFuel)
			{
				powerInfo.UpdateSimplePowerUsage(isCrafting);
				// Electric machines run slower under low power: with dt 0.2 and satisfaction 0.5,
				// crafting advances as if 0.1 passed.
				dt *= powerInfo.powerSatisfaction;
			}
			
			UpdateCrafting(dt);
		}

		/// <summary>
		/// Returns the share of deltaTime, from 0 to 1, for which fuel was burning, and always 1
		/// for machines that do not use fuel.
		/// </summary>
		private float ConsumeFuel(float deltaTime)
		{
			if(usesFuel)
			{
				if(currentFuelInfo == null)
				{
					var returnStack = GetFuelInventory().RemoveTopResourceStack();

					if(returnStack.count  > 0)
					{
						currentFuelInfo = returnStack.info;
						fuelLeft = 1f;
					}
					else
					{
						fuelLeft = 0;
						return 0f;
					}
				}

				float fuelMultiplier = GameState.instance.fuelMultipliers[currentFuelInfo.uniqueId];

				// Seconds the remaining fuel lasts, e.g. fuelAmount 100, multiplier 1, fuelLeft
				// 0.5, consumption 10 gives 5 seconds.
				float timeUntilDepleted = (currentFuelInfo.fuelAmount * fuelMultiplier * fuelLeft) / energyConsumption;
				if(timeUntilDepleted >= deltaTime)
				{
					// With the numbers above and deltaTime 2, fuelLeft drops by 2*10/100 = 0.2 to
					// 0.3.
					fuelLeft -= (deltaTime * energyConsumption) / (currentFuelInfo.fuelAmount * fuelMultiplier);
					if(fuelLeft == 0)
					{
						currentFuelInfo = null;
					}
					return 1f;
				}
				else
				{//burn the rest and roll into the rest
					currentFuelInfo = null;
					fuelLeft = 0;
					float percentWorked = timeUntilDepleted / deltaTime;
					// Recurses on the rest of the tick with the next fuel stack: with 5 seconds of
					// fuel in an 8-second tick and no more fuel, the result is 0.625 + 0.375*0 =
					// 0.625. The recursion stops once the fuel inventory is empty, which returns
					// 0.
					return percentWorked + (1f - percentWorked) * ConsumeFuel(deltaTime - timeUntilDepleted);
				}
			}
			return 1f;
		}

		public void ClearCrafting()
		{
			isCrafting = false;
			progress = 0f;
			curSchematic = null;
		}

		private void StartCrafting(SchematicsRecipeData schematic)
		{
			isCrafting = true;
			curSchematic = schematic;
			lastSchematic = schematic;
		}

		private void UpdateCrafting(float dt)
		{
			//currently I just allow it to work on things, so that plants kind of sit in a machine awaiting being condensed into plasma.

			RefreshHasFuel();
			if(!isCrafting)
			{
				if(HasPlantsToThresh())
				{
					if(TakePlantsToThresh())
					{
						// A craft that has just started gains no progress this tick, because the
						// else branch is skipped.
						progress = 0f;
					}
				}
			}
			else if (isCrafting)
			{
				// With dt 0.5, full fuel, speed and efficiency 1, and duration 2, progress gains
				// 0.25 per tick and finishes after four ticks.
				progress += dt * ConsumeFuel(dt) * thresherSpeedMultiplier * craftingEfficiency / curSchematic.duration;
				RefreshHasFuel();
				if(progress >= 1f)
				{
					ref var output = ref GetOutputInventory();
					//put the output/overflow back into the input inventory
					for(int i = 0; i < curSchematic.outputTypes.Length; i++)
					{
						ResourceInfo info = curSchematic.outputTypes[i];
						int toStore = curSchematic.outputQuantities[i];

						//see if we should be putting this output in for fuel
						if(usesFuel)
						{
							int n = GameDefines.instance.inserterFuelLimit;
							ref var fuelInventory = ref GetFuelInventory();
							
							//if we got fuel out just dump it in the fuel input
							if(fuelInventory.isEmpty)
							{
								if(info.fuelAmount > 0)
								{
									int amtToStore = Math.Min(n, toStore);
									toStore -= amtToStore;
									fuelInventory.AddResources(info.uniqueId, amtToStore);
									RefreshHasFuel();
									if(toStore <= 0)
										continue;
								}
							}
							//otherwise see if the fuel input currently has the right fuel
							else
							{
								var fStack = fuelInventory.GetFirstResource();
								// A non-empty fuel inventory is topped up only when its first
								// stack is the same resource and still below the limit.
								if(fStack.count < n && fStack.id == info.uniqueId)
								{
									int amtToStore = Math.Min(n - fStack.count, toStore);
									toStore -= amtToStore;
									fuelInventory.AddResources(info.uniqueId, amtToStore);
									RefreshHasFuel();
									if(toStore <= 0)
										continue;
								}
							}
						}

						output.AddResources(info, toStore);
					}

					PlayerQuestSystem.instance.OnThreshPlant(curSchematic.ingTypes[0], 1);
					PlayerQuestSystem.instance.OnCraftRecipe(curSchematic);
					
					// Subtracting 1 keeps the overflow, e.g. 1.1 becomes 0.1, so chained crafts
					// lose no time; if no next plant can be taken, the machine goes idle.
					if (HasPlantsToThresh() && TakePlantsToThresh())
					{
						progress -= 1f;
					}
					else
					{
						ClearCrafting();
					}
				}
			}
		}

		/// <summary>
		/// True when every output of the recipe fits: an output already present must fit in the
		/// first slot holding it, and each absent output needs its own empty slot.
		/// </summary>
		private bool CanAddResources(SchematicsRecipeData plantType)
		{
			if(plantType == null)
				return false;

			ref var outputInventory = ref GetOutputInventory();
			int emptySlotsNeeded = 0;
			for(int i = plantType.outputTypes.Length - 1; i >= 0; i--)
			{
				ResourceInfo info = plantType.outputTypes[i];
				int firstSlot = outputInventory.GetFirstSlotWithResource(info.uniqueId, out int count);
				if(firstSlot >= 0)
				{
					// With maxStackCount 50, 45 already held and 6 produced, the room of 5 is too
					// small, so the craft cannot start.
					if(info.maxStackCount - count < plantType.outputQuantities[i])
					{
						return false;
					}
				}
				else
				{
					emptySlotsNeeded++;
				}
			}

			if(emptySlotsNeeded > 0)
			{
				if(emptySlotsNeeded > outputInventory.GetNumberOfEmptySlots())
				{
					return false;
				}
			}

			return true;
		}

		private bool HasPlantsToThresh()
		{
			// An empty input never counts, even with fuel or power present.
			if(GetInputInventory().isEmpty)
				return false;
			
			if(usesFuel)
			{
				ref var inv = ref GetFuelInventory();
				return fuelLeft > 0f || !inv.isEmpty;
			}
			// Electric machines need no power system, the max-power cheat, or a connection with at
			// least 25% satisfaction.
			return !powerInfo.usesPowerSystem 
				|| Player.instance.cheats.maxPower 
				|| (powerInfo.hasPowerConnection && powerInfo.powerSatisfaction >= .25f);
		}

		private bool TakePlantsToThresh()                                                                            
		{
			// Takes one plant for the next craft and returns whether it did; it refuses when the
			// outputs would not fit.
			ref var inputInventory = ref GetInputInventory();
			SchematicsRecipeData plantType;

			//if we're crafting, and can fit our outputs, prioritize removing more of that plant
			if(isCrafting)
			{
				if(!CanAddResources(curSchematic))
					return false;

				// While crafting, the current recipe's first ingredient takes priority; if none is
				// left, the code falls through and picks a recipe from whatever is first in the
				// input.
				if(inputInventory.TryRemoveResources(curSchematic.ingTypes[0].uniqueId, 1) == 1)
				{
					return true;
				}
			}

			//else select a new crafting recipe by the first plant in our intake
			int firstSlot = inputInventory.GetFirstNonEmptySlot();
			// An empty input gives id -1, which then fails the threshable check.
			int id = firstSlot >= 0 ? inputInventory.myStacks[firstSlot].id : -1;
					
			if(GameDefines.instance.IsResourceThreshable(id, int.MaxValue))
			{
				plantType = GameDefines.instance.GetThreshingRecipeForResource(id);
						
				if(CanAddResources(plantType))
				{
					StartCrafting(plantType);
					// Exactly one unit is consumed per craft.
					inputInventory.RemoveResourcesFromSlot(firstSlot, 1);
					return true;
				}
			}

			return false;
		}
		
		//this function is mostly just to ensure fuel and machine is on updates are happening correctly
		private void RefreshHasFuel()
		{
			// Updated after each crafting step and fuel deposit so hasFuel matches the fuel
			// inventory; machines without fuel always report true.
			if(_myDef.usesFuel)
			{
				var fuelInventory = GetFuelInventory();
				hasFuel = fuelLeft > 0f || !fuelInventory.isEmpty;
			}
			else
			{
				hasFuel = true;
			}
		}

		/// <summary>
		/// These static wrappers take the instance by ref, so the instance method runs on the
		/// caller's stored struct rather than on a copy.
		/// </summary>
		public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref ThresherInstance me) => me.GetAllResourcesOnDeconstruct();
		
		private List<ResourceStack> GetAllResourcesOnDeconstruct()
		{
			List<ResourceStack> returnList = new();
			// The list holds the machine itself, then the input, output and, on fuel machines,
			// fuel stacks.
			returnList.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));
			returnList.AddRange(GetInputInventory().myStacks);
			returnList.AddRange(GetOutputInventory().myStacks);
			
			if(usesFuel)
			{
				returnList.AddRange(GetFuelInventory().myStacks);
			}

			// A craft in progress is returned as its finished outputs, since its input plant has
			// already been removed.
			if(isCrafting && curSchematic != null)
			{
				for(int i = curSchematic.outputTypes.Length-1; i >= 0; i--)
				{
					returnList.Add(ResourceStack.CreateSimpleStack(curSchematic.outputTypes[i], curSchematic.outputQuantities[i]));
				}
			}
			return returnList;
		}
		
		public static bool ValidateAddResources(ref ThresherInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType) => me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
		
		private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
		{
			slotNum = -1;
			
			bool crafting = false;
			// crafting is true only when resId is an ingredient of the running recipe.
			if(isCrafting && resId >= 0)
			{
				for(int i = curSchematic.ingTypes.Length - 1; i >= 0 && !crafting; i--)
				{
					crafting = curSchematic.ingTypes[i].uniqueId == resId;
				}
			}
			
			ResourceInfo info = SaveState.GetResInfoFromId(resId);
			// The fuel slot takes only fuel, and only on machines that burn fuel.
			if(inventoryIndex == 2)
			{
				if(!usesFuel || !GameDefines.IsResIdFuel(resId))
					return false;

				if(validationType == AddResourceValidationType.InserterReady)
				{
					var fStack = GetFuelInventory().myStacks[0];
					if(!fStack.isEmpty && fStack.id != resId)
					{
						return false;
					}
					// When the fuel slot is empty, a resource being threshed or already in the
					// input is refused here, so inserters send it to the input instead.
					if(fStack.isEmpty)
					{
						if(isCrafting && crafting)
						{
							return false;
						}

						if(resId == GetInputInventory().myStacks[0].id)
						{
							return false;
						}
					}

					// Inserters stop filling at inserterFuelLimit even when the stack has room
					// left.
					return fStack.count < GameDefines.instance.inserterFuelLimit && !fStack.isFull;
				}

				return true;
			}
			else if(inventoryIndex == 1)
			{
				// While crafting, the input accepts only the current recipe's ingredients; when
				// idle, it accepts only threshable resources.
				if(isCrafting && !crafting)
					return false;

				if(!isCrafting && !GameDefines.instance.IsResourceThreshable(resId, int.MaxValue))
					return false;
				
				if(validationType == AddResourceValidationType.InserterReady)
				{
					var iStack = GetInputInventory().myStacks[0];
					if(!iStack.isEmpty && iStack.id != resId)
					{
						return false;
					}

					// When idle with an empty input, a fuel resource that already fills the fuel
					// stack is not also sent to the input.
					if(usesFuel && GameDefines.IsResIdFuel(resId) && !isCrafting && iStack.isEmpty)
					{
						var fStack = GetFuelInventory().myStacks[0];
						if(!fStack.isEmpty && fStack.id == resId)
							return false;
					}

					return iStack.count < GameDefines.instance.inserterInputLimit && !iStack.isFull;
				}

				return true;
			}
			else if(inventoryIndex == 0)
			{
				// The output inventory accepts items only through inventory transfers, never from
				// inserters.
				return validationType == AddResourceValidationType.InventoryTransfer;
			}
			return false;
		}
		
		public static bool AddResources(ref ThresherInstance me, int resId, out int remainder, int count = 1) => me.AddResources(resId, out remainder, count);
		
		private bool AddResources(int resId, out int remainder, int count)
		{
			//see if we have a valid crafting recipe using this resource
			//or if this is a valid fuel and we're not crafting
			//or if this is fuel and we're going to stockpile this resource
			//or if this is fuel and we're not currently in use and the input inventory is empty (we'll hold this fuel then)
			//also if we're not crafting and the resource can be threshed, we'll go ahead and place it in the input inventory
			
			bool crafting = false;
			if(isCrafting && resId >= 0)
			{
				for(int i = curSchematic.ingTypes.Length - 1; i >= 0 && !crafting; i--)
				{
					crafting = curSchematic.ingTypes[i].uniqueId == resId;
				}
			}
			
			ref var inputInventory = ref GetInputInventory();
			if(usesFuel && GameDefines.IsResIdFuel(resId))
			{
				ref var fuelInventory = ref GetFuelInventory();
				ref var fuelStack = ref fuelInventory.myStacks[0];
				ref var inputStack = ref inputInventory.myStacks[0];
				// For fuel that can also be threshed, valid means it should go to the input: it is
				// the running recipe's ingredient, or it matches the input stack when idle.
				bool valid = isCrafting ? crafting : resId == inputStack.id;
				bool similar = valid && fuelStack.id == resId;

				if(!valid && !isCrafting)
				{
					// An idle machine with an empty input also treats threshable fuel as input,
					// unless the fuel stack already holds it.
					valid = fuelStack.id != resId && inputStack.isEmpty && GameDefines.instance.IsResourceThreshable(resId, int.MaxValue);
				}

				if(valid)
				{
					bool success = false;
					if(similar)
					{
						remainder = count;
						// The input is filled to its inserter limit, then the fuel to its limit,
						// then the overflow goes to the input and finally to the fuel. Example: 10
						// arriving with an input of 3 against a limit of 5 and a fuel of 1 against
						// a limit of 4 sends 2 to the input and 3 to the fuel, and the remaining 5
						// go to the input as room allows.
						int nForInput = Math.Min(count, GameDefines.instance.inserterInputLimit - inputStack.count);
						
						if(nForInput > 0)
						{
							success |= inputInventory.AddResources(resId, out remainder, nForInput, true, true);
							count += remainder - nForInput;
						}
						
						int nForFuel = Math.Min(count, GameDefines.instance.inserterFuelLimit - fuelStack.count);
						if(nForFuel > 0)
						{
							success |= fuelInventory.AddResources(resId, out remainder, nForFuel, true, true);
							count += remainder - nForFuel;
						}
						
						if(count > 0)
						{
							success |= inputInventory.AddResources(resId, out remainder, count, true, true);
							count = remainder;
						}

						if(count > 0)
						{
							success |= fuelInventory.AddResources(resId, out remainder, count, true, true);
						}

						return success;
						
					}
					// A valid fuel resource with no matching fuel stack goes only to the input.
					return inputInventory.AddResources(resId, out remainder, count, true, true);
				}
				// Fuel that is not being threshed is stocked in the fuel inventory.
				return fuelInventory.AddResources(resId, out remainder, count, true, true);
			}
			else
			{
				//this resource is not fuel
				if(!isCrafting)
				{
					//the threshable check would have occured in the above if statement if we were in hand inserter mode
					//but if normal add were used, this check ensures we don't put unthreshable stuff in the bay when we're
					//not crafting
					if(GameDefines.instance.IsResourceThreshable(resId, int.MaxValue))
					{
						return inputInventory.AddResources(resId, out remainder, count, true, true);
					}
					// Non-threshable items are refused while idle, and the whole count is returned
					// as remainder.
					remainder = count;
					return false;
				}

				if(crafting)
				{
					return inputInventory.AddResources(resId, out remainder, count, true, true);
				}
				remainder = count;
				return false;
			}
		}
		
	}
