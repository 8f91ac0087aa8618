/*
 * Drives a voxel terrain tool: picks one of six dig/build modes, passes each frame's use to that
 * mode, and tracks heat, coolant, player slowdown and gear spin around it. OnUpdate runs every
 * frame. It switches the tool on or off with toolbar selection, ends use when Use was not called
 * since the last update, and cools the tool while no dig is in progress. UseHeat spends coolant
 * from the player's inventory before adding heat, and the tool overheats at capacity.
 * TerrainManipulatorMode is the shared base for the modes, with dig timing, size unlocking and a
 * single-voxel ray test.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class TerrainManipulator : Equipment {

	public enum Mode { Add, Subtract, Flatten, Tunnel, Fill, SlopedTunnel }
	/// <summary>
	/// Starts in Tunnel. SetCurrentMode still runs its switch logic on its first call because
	/// firstUse is set.
	/// </summary>
	Mode _currentMode = Mode.Tunnel;
	public const int MOLE_DIG_STRENGTH = 3;
	[SerializeField] Animator gunAnimator;
	[SerializeField] float cooldownRate = 0.15f;
	[SerializeField] float overheatedCooldownRate = 0.15f;
	[Space(10)]

	[SerializeField] List<Gear> gears;
	[Space(10)]

	public TerrainManipulator_AddMode addMode;
	public TerrainManipulator_SubtractMode subtractMode;
	public TerrainManipulator_FlattenMode flattenMode;
	public TerrainManipulator_TunnelMode tunnelMode;
	public TerrainManipulator_SlopedTunnelMode slopedTunnelMode;
	public TerrainManipulator_FillMode fillMode;

	[Header("Audio")]
	[SerializeField] StudioEventEmitter moleHeldAudio;
	[SerializeField] StudioEventEmitter moleOverheatingAudio;

	[System.Serializable]
	public class Gear {
		public Transform transform;
		public enum Axis { X, Y, Z, negX, negY, negZ }
		public Axis axis;
		public float numTeeth;
		public float speedMultiplier;
	}

	/// <summary>
	/// Holds isUsing as it was at the start of this OnUpdate. Refresh uses it so the mode and gears
	/// see last frame's state.
	/// </summary>
	private bool prevIsUsing;
	private bool isUsing;
	/// <summary>
	/// A per-frame latch. Use sets it, and OnUpdate clears it after checking, so use only lasts
	/// while Use keeps being called each frame.
	/// </summary>
	private bool tempIsUsing;

	bool firstUse = true;


	/// <summary>
	/// A voxel coordinate paired with one of six face directions. It turns the pair into a world
	/// pose for placing something on that face.
	/// </summary>
	public struct CoordDir {
		public Vector3Int coord;
		public enum Direction { front, back, left, right, up, down }
		public Direction dir;
		public CoordDir(Vector3Int coord, Direction dir) {
			this.coord = coord;
			this.dir = dir;
		}

		/// <summary>
		/// Moves half a unit against the named direction, so front moves toward Vector3.back and up
		/// moves toward Vector3.down.
		/// </summary>
		public Vector3 GetPosition() {
			switch(dir) {
				case Direction.front:
					return coord.FromVoxel() + Vector3.back * 0.5f;
				case Direction.back:
					return coord.FromVoxel() + Vector3.forward * 0.5f;
				case Direction.left:
					return coord.FromVoxel() + Vector3.right * 0.5f;
				case Direction.right:
					return coord.FromVoxel() + Vector3.left * 0.5f;
				case Direction.up:
					return coord.FromVoxel() + Vector3.down * 0.5f;
				case Direction.down:
					return coord.FromVoxel() + Vector3.up * 0.5f; 
			}
			// Reached only for a dir outside the enum. The Vector3Int converts implicitly, with no
			// FromVoxel and no offset.
			return coord;
		}

		public Quaternion GetRotation() {
			switch(dir) {
				case Direction.front:
					return Quaternion.LookRotation(Vector3.forward, Vector3.up);
				case Direction.back:
					return Quaternion.LookRotation(Vector3.back, Vector3.up);
				case Direction.left:
					return Quaternion.LookRotation(Vector3.left, Vector3.up);
				case Direction.right:
					return Quaternion.LookRotation(Vector3.right, Vector3.up);
				case Direction.up:
					// Up and down use forward as the up hint because LookRotation cannot use an up
					// vector parallel to the look direction.
					return Quaternion.LookRotation(Vector3.up, Vector3.forward);
				case Direction.down:
					return Quaternion.LookRotation(Vector3.down, Vector3.forward); 
			}
			return Quaternion.LookRotation(Vector3.forward, Vector3.up);
		}
	}

	public Mode currentMode {
        get {
			return _currentMode;
		}
	}

	/// <summary>
	/// Maps the enum to the serialized mode object. It returns null only for a value outside the
	/// enum, which Refresh and StopUsing check for.
	/// </summary>
	public TerrainManipulatorMode currentManipulatorMode {
		get {
			switch(currentMode) {
				case Mode.Add:
					return addMode;
				case Mode.Subtract:
					return subtractMode;
				case Mode.Flatten:
					return flattenMode;
				case Mode.Tunnel:
					return tunnelMode;
				case Mode.Fill:
					return fillMode;
				case Mode.SlopedTunnel:
					return slopedTunnelMode;
			}
			return null;
		}
	}

	private int maxHeatCapacity {
		get {
			return GameState.instance.terraformHeatCapacity;
		}
	}
	[SerializeField] List<ResourceInfo> coolantTypes = new List<ResourceInfo>();

	private int _coolantRemaining;
	/// <summary>
	/// The share left of one coolant item's worth of units. Coolant is only added when it has
	/// reached zero, so this stays at or below 1.
	/// </summary>
	public float fractionCoolantRemaining {
		get {
			return _coolantRemaining / (float)Mathf.CeilToInt(maxHeatCapacity * (1 + GameState.instance.coolantEfficiency));
		}
	}

	private int _coolantType = -1;
	public int coolantType {
		get {
			return _coolantType;
		}
	}

	private float cooldownTimer;

	private int _heatUsed;
	/// <summary>
	/// Integer percent that rounds down: 37 heat out of 50 gives 3700/50 = 74.
	/// </summary>
	public int pctHeatUsed {
		get {
			return 100 * _heatUsed / maxHeatCapacity;
		}
	}

	private bool _isOverheated;
	public bool isOverheated {
		get {
			return _isOverheated;
		}
	}

	public override bool isActive {
		get {
			return isOn && equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == info;
		}
	}
	private bool _isOn;
	public bool isOn {
		get {
			return _isOn;
		}
	}

	/// <summary>
	/// Drops coolant entries that are null or unknown to SaveState, so SearchForCoolant can read
	/// uniqueId safely. TurnOff then hides the tool before tunnel and flatten get their Setup.
	/// </summary>
	protected override void Start() {
		coolantTypes.RemoveAll((ResourceInfo res) => {
			return res == null || SaveState.GetResInfoFromId(res.uniqueId) == null;
		});
		base.Start();
		TurnOff();
		tunnelMode.Setup();
		flattenMode.Setup();
	}

	/// <summary>
	/// The mode's gearSpeedMultiplier scales dt. It speeds up both gear acceleration and gear
	/// rotation.
	/// </summary>
	public void Refresh() {
		if(currentManipulatorMode != null) {
			currentManipulatorMode.Refresh(prevIsUsing, isActive);


			UpdateGears(Time.deltaTime * currentManipulatorMode.gearSpeedMultiplier, prevIsUsing, currentManipulatorMode.affectingVoxelsInProgress);
		}
	}

	private float currentSpeed;
	private float currentSlowDownSpeed = 1f;
	protected override void OnUpdate() {
		prevIsUsing = isUsing;
		float digDuration = currentManipulatorMode.currentDigDuration;
		// Target walk speed factor while digging. With maxWalkSpeed 5 and a 0.5 s dig it gives
		// 0.75/2.5 = 0.3. The clamp keeps a zero duration from dividing by zero.
		float movementSpeedModifier = 0.75f / Mathf.Clamp(Player.instance.fpcontroller.maxWalkSpeed * digDuration, 0.000001f, 9999f);
		
		float diggingEquipmentSpeedMult = isUsing && currentManipulatorMode.affectingVoxelsInProgress ? movementSpeedModifier : 1;

		// Recovery toward a higher factor uses rate 3.5 and slowing uses rate 10, so the player
		// slows quickly and speeds up gently.
		if(diggingEquipmentSpeedMult > currentSlowDownSpeed) {
			currentSlowDownSpeed = Mathf.Lerp(currentSlowDownSpeed, diggingEquipmentSpeedMult, 3.5f * Time.deltaTime);
        } else {
			currentSlowDownSpeed = Mathf.Lerp(currentSlowDownSpeed, diggingEquipmentSpeedMult, 10f * Time.deltaTime);
		}

		Player.instance.fpcontroller.terrainManipulatorSlowDownMultiplier = isUsing? currentSlowDownSpeed : 1f;
		Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOut", isActive);
		Player.instance.fpcontroller.armsAnimator.SetFloat("omnitoolIntensity", isUsing ? Mathf.Clamp(currentManipulatorMode.currentProgress, 0.25f, 1) : 0);

		// Being equipped and selected, without isOn. TurnOn and TurnOff keep isOn in line with it.
		bool isEquipped = equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == info;
		if(isOn && !isEquipped) {
			TurnOff();
		} else if(!isOn & isEquipped) {
			TurnOn();
		}

		// Runs only when no Use call has set the latch since the previous update.
		if(!tempIsUsing) {
			StopUsing();
		}
		tempIsUsing = false;

		// Cooling waits while a dig is in progress, so continuous digging never sheds heat.
		if(!currentManipulatorMode.affectingVoxelsInProgress) {
			if(_heatUsed > 0 || _isOverheated) {
				GradualCooldown(Time.deltaTime);
			}
		}
	}

	private void Overheat() {
		_isOverheated = true;
		moleOverheatingAudio?.Play();
    }

	/// <summary>
	/// Checks coolant types in list order and uses the first one the inventory has. It credits one
	/// item's worth of units, capacity × (1 + efficiency) rounded up, for example 100 × 1.2 = 120.
	/// It then sends the inventory command for one unit of that resource.
	/// </summary>
	private bool SearchForCoolant() {
		PlayerInventory pi = Player.instance.inventory;
		int coolantUnits = Mathf.CeilToInt(maxHeatCapacity * (1 + GameState.instance.coolantEfficiency));
		for(int i = 0; i < coolantTypes.Count; ++i) {
			if(pi.HasAnyOfResource(coolantTypes[i].uniqueId)) {
				_coolantRemaining += coolantUnits;
				_coolantType = coolantTypes[i].uniqueId;
				NetworkMessageRelay.instance.ModifyPlayerInventoryCommand(coolantTypes[i].uniqueId, 1, false, null);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does nothing when the cheat is on or when the setting makes heat per voxel zero.
	/// </summary>
	public void UseHeat(int voxelsModified) {
		float heatPerVoxel = GameState.instance.gameModeSettings.GetFloatValue(EGameModeSettingType.Player_MoleHeatCostPerVoxel);

		if(Player.instance.cheats.fasterMole || Mathf.Approximately(heatPerVoxel, 0f)) {
			return;
		}

		// Rounds up: 0.5 heat per voxel over 7 voxels gives 4.
		int heatUsed = Mathf.CeilToInt(heatPerVoxel * voxelsModified);
		// Coolant absorbs heat first. When the coolant runs out partway, the rest of the heat
		// carries over and a fresh item is searched for. The loop ends with heat only when no
		// coolant is left in the inventory.
		while(heatUsed > 0 && (_coolantRemaining > 0 || SearchForCoolant())) { 
			if(_coolantRemaining >= heatUsed) {
				_coolantRemaining -= heatUsed;
				return;
			} else {
				heatUsed -= _coolantRemaining;
				_coolantRemaining = 0;
				_coolantType = -1;
			
			}
        }
		// Heat that coolant did not cover builds up, capped at capacity. Reaching the cap sets the
		// overheated state.
		_heatUsed += heatUsed;
		_heatUsed = Mathf.Clamp(_heatUsed, 0, GameState.instance.terraformHeatCapacity);

		if(_heatUsed >= maxHeatCapacity) {
			Overheat();
        }
	}

	/// <summary>
	/// Removes one heat for each full interval in the accumulated time. With rate 0.15 and dt 0.4,
	/// it removes 2 heat and keeps 0.10 for next time.
	/// </summary>
	private void GradualCooldown(float dt) {
		cooldownTimer += dt;
		float cooldownSpeed = _isOverheated ? overheatedCooldownRate : cooldownRate;
		while(cooldownTimer > cooldownSpeed && _heatUsed > 0) {
			_heatUsed -= 1;
            if(moleOverheatingAudio != null) {
				moleOverheatingAudio.EventInstance.setParameterByName("MOLE Overheating", _heatUsed);
            }
			cooldownTimer -= cooldownSpeed;
        }
		// Overheating only clears once all heat is gone, and the overheating sound stops with it.
		if(_isOverheated && _heatUsed <= 0) {
			_isOverheated = false;
			moleOverheatingAudio?.Stop();
		}
	}

	/// <summary>
	/// The inactive case falls to the last branch, which ends use.
	/// </summary>
	public void Use() {
		
		Player.instance.fpcontroller.armsAnimator.ResetTrigger("omnitoolRecoil");

		if(isActive && !isOverheated) {
			
			// Passes isUsing before it is set to true. On the first frame of a press the mode
			// receives false, and on later frames true.
			currentManipulatorMode.OnUse(isUsing, this);
			Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOn", true);
			// Restarts the cooldown interval while using normally. The overheated branch leaves
			// the timer alone so the cooldown under way carries on.
			cooldownTimer = 0;
			isUsing = true;
			tempIsUsing = true;
		} else if(isActive && isOverheated) {
			currentManipulatorMode.OnUse(isUsing, this);
			Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOn", true);
			isUsing = true;
			tempIsUsing = true;
		} else if(!isActive || isUsing){
			StopUsing();
		}
	}

	public void StopUsing() {
		if(currentManipulatorMode != null) {
			currentManipulatorMode.OnStopUsing();
		}

		Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOn", false);
		isUsing = false;
		tempIsUsing = false;
	}

	/// <summary>
	/// Add, Tunnel and SlopedTunnel are always available. The other modes need their tier above
	/// zero.
	/// </summary>
	public static bool IsModeUnlocked(Mode newMode) {
		switch(newMode) {
			case Mode.Add:
				return true;
			case Mode.Subtract:
				return GameState.instance.terraformSubtractTier > 0;
			case Mode.Flatten:
				return GameState.instance.terraformFlattenTier > 0;
			case Mode.Tunnel:
				return true;
			case Mode.Fill:
				return GameState.instance.terraformFillTier > 0;
			case Mode.SlopedTunnel:
				return true;
			default:
				return false;
		}
	}

	public void SetCurrentMode(Mode newMode) {
		// Turns off the old mode and turns on the new one only on a real change, or on the first
		// call, so the first mode also gets OnTurnOn.
		bool hasChanged = currentMode != newMode || firstUse;
		firstUse = false;
		if(hasChanged) {
			currentManipulatorMode.OnTurnOff();
		}
		_currentMode = newMode;
		if(hasChanged) {
			currentManipulatorMode.OnTurnOn();

			// Gives a mode with no size set the first entry of its options list.
			if(currentManipulatorMode.currentDimensions == Vector3Int.zero && currentManipulatorMode.dimensionsOptions != null && currentManipulatorMode.dimensionsOptions.Count > 0)
				currentManipulatorMode.SetCurrentDimensions(currentManipulatorMode.dimensionsOptions[0].dimensions);
		}
	}

	public bool ProcessSpecialInput() {
		return currentManipulatorMode.ProcessSpecialInput();
	}

	/// <summary>
	/// Re-applying the current mode makes sure, on the first activation, that it is turned on and
	/// has its default size.
	/// </summary>
	public void TurnOn() {
		Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOut", true);
		_isOn = true;
		SetCurrentMode(currentMode);
		currentManipulatorMode.OnTurnOn();
		mainObj.SetActive(true);
		moleHeldAudio?.Play();
	}

	/// <summary>
	/// Of the modes, only flatten and tunnel get OnTurnOff here. Both sound events are stopped and
	/// their instances released.
	/// </summary>
	public void TurnOff() {
		Player.instance.fpcontroller.armsAnimator.SetBool("omnitoolOut", false);
		_isOn = false;
		flattenMode.OnTurnOff();
		tunnelMode.OnTurnOff();
		mainObj.SetActive(false);
		if(moleHeldAudio) {
			moleHeldAudio.Stop();
			moleHeldAudio.EventInstance.release();
		}
		if(moleOverheatingAudio) {
			moleOverheatingAudio?.Stop();
			moleOverheatingAudio.EventInstance.release();
		}
	}

	/// <summary>
	/// The speed approaches one of three targets. It rises to gearDestroyingRockSpeed while
	/// cutting, approaches gearInUseSpeed from either side while held, and otherwise settles at
	/// gearIdleSpeed. Each target comes from the active mode.
	/// </summary>
	public void UpdateGears(float dt, bool inUse, bool affectingVoxels) {
		
		if(affectingVoxels && inUse) {
			currentSpeed += currentManipulatorMode.gearBaseAcceleration * dt;
			currentSpeed = Mathf.Clamp(currentSpeed, 0, currentManipulatorMode.gearDestroyingRockSpeed);
		} else if(inUse) {
			//spinning in use
			if(currentSpeed > currentManipulatorMode.gearInUseSpeed) {
				currentSpeed -= currentManipulatorMode.gearBaseDeceleration * dt;
				currentSpeed = Mathf.Clamp(currentSpeed, currentManipulatorMode.gearInUseSpeed, currentManipulatorMode.gearDestroyingRockSpeed);
			} else {
				currentSpeed += currentManipulatorMode.gearBaseAcceleration * dt;
				currentSpeed = Mathf.Clamp(currentSpeed, 0, currentManipulatorMode.gearInUseSpeed);
			}
		} else if(currentSpeed > currentManipulatorMode.gearIdleSpeed) {
			currentSpeed -= currentManipulatorMode.gearBaseDeceleration * dt;
			currentSpeed = Mathf.Clamp(currentSpeed, currentManipulatorMode.gearIdleSpeed, currentManipulatorMode.gearInUseSpeed);
		} else {
			currentSpeed += currentManipulatorMode.gearBaseAcceleration * dt;
			currentSpeed = Mathf.Clamp(currentSpeed, 0, currentManipulatorMode.gearIdleSpeed);
		}

		


		// Degrees per call = dt × speed / numTeeth × speedMultiplier, so gears with more teeth
		// turn slower. At speed 360, 12 teeth and dt 0.02, a gear turns 0.6°. The neg axes turn
		// the other way.
		foreach(var gear in gears) {
			switch(gear.axis) {
				case Gear.Axis.X:
					gear.transform.localRotation *= Quaternion.Euler(dt * currentSpeed / gear.numTeeth * gear.speedMultiplier, 0, 0);
					break;

				case Gear.Axis.Y:
					gear.transform.localRotation *= Quaternion.Euler(0, dt * currentSpeed / gear.numTeeth * gear.speedMultiplier, 0);
					break;

				case Gear.Axis.Z:
					gear.transform.localRotation *= Quaternion.Euler(0, 0, dt * currentSpeed / gear.numTeeth * gear.speedMultiplier);
					break;
				case Gear.Axis.negX:
					gear.transform.localRotation *= Quaternion.Euler(-dt * currentSpeed / gear.numTeeth * gear.speedMultiplier, 0, 0);
					break;

				case Gear.Axis.negY:
					gear.transform.localRotation *= Quaternion.Euler(0, -dt * currentSpeed / gear.numTeeth * gear.speedMultiplier, 0);
					break;

				case Gear.Axis.negZ:
					gear.transform.localRotation *= Quaternion.Euler(0, 0, -dt * currentSpeed / gear.numTeeth * gear.speedMultiplier);
					break;
			}
		}
	}
}

/// <summary>
/// Base for each mode. Subclasses supply the target voxel count and the use and on/off hooks, and
/// this base supplies dig duration, size options and voxel ray tests.
/// </summary>
[System.Serializable]
public abstract class TerrainManipulatorMode {

	[SerializeField] protected Transform _aimingTransform;
	public Transform aimingTransform {
		get {
			return _aimingTransform;
		}
	}
	[SerializeField] protected Transform _aimTarget;
	public Transform aimTarget {
		get {
			return _aimTarget;
		}
	}
	public int range = 10;
	public float basePerVoxelActionDuration = 0.5f;
	/// <summary>
	/// The logarithm base in currentDigDuration. A higher base makes big digs take longer than
	/// small ones by a smaller margin.
	/// </summary>
	[Range(1.5f, 4f)]
	public float logarithmicReductionBase = 4f;

	private Vector3Int _currentDimensions;
	public Vector3Int currentDimensions {
		get {
			return _currentDimensions;
		}
	}
	public float perVoxelActionDuration {
		
		get {
			return basePerVoxelActionDuration / GameState.instance.terraformSpeed;
		}
	}
	/// <summary>
	/// Uses the largest of hardness, integrity and voxel count. With 0.5 s per voxel and a maximum
	/// of 30, log4(1 + 15) = 2 s, which the cheat cuts by ×0.25 and the speed multiplier setting
	/// divides.
	/// </summary>
	public float currentDigDuration {
		get {
			return Mathf.Log(1 + perVoxelActionDuration * Mathf.Max(totalVoxelHardness, totalVoxelIntegrity, numTargetVoxels), logarithmicReductionBase) * (Player.instance.cheats.fasterMole ? 0.25f : 1) * 1f / GameState.instance.gameModeSettings.GetPercentageValue(EGameModeSettingType.Player_MoleSpeedMultiplier);
		}
	}
	public abstract int numTargetVoxels { get; }

	public List<DimensionOption> dimensionsOptions;

	protected float _currentProgress;
	public float currentProgress {
		get {
			return _currentProgress;
		}
	}

	public int totalVoxelHardness;
	public int totalVoxelIntegrity;

	public float gearSpeedMultiplier;
	public float gearIdleSpeed;
	public float gearInUseSpeed;
	public float gearDestroyingRockSpeed;
	public float gearBaseAcceleration;
	public float gearBaseDeceleration;


	public abstract void OnUse(bool isShooting, TerrainManipulator parentObj);
	public abstract void OnStopUsing();
	public abstract void OnTurnOff();
	public abstract void OnTurnOn();
	public abstract TerrainManipulator.Mode type { get; }
	public abstract void Refresh(bool isUsing, bool isOn);


	public virtual void Setup() {
	}
	public virtual void SetCurrentDimensions(Vector3Int newDimensions) {
		_currentDimensions = newDimensions;
	}
	/// <summary>
	/// Applies each option whose display name matches, so if names repeat, the last match wins.
	/// </summary>
	public virtual void SetCurrentDimensions(string name) {
		foreach(var dimension in dimensionsOptions) {
			if(dimension.namedSprite.displayName == name) {
				SetCurrentDimensions(dimension.dimensions);
			}
		}
	}
	public virtual string GetCurrentDimensionsByName()
    {
		foreach(var dimension in dimensionsOptions) {
			if(dimension.dimensions == _currentDimensions) {
				return dimension.namedSprite.displayName;
            }
        }
		// Returns null when the current size matches no option.
		return default;
    }

	/// <summary>
	/// The tiny threshold treats near-zero progress as idle.
	/// </summary>
	public virtual bool affectingVoxelsInProgress {
		get {
			return currentProgress > 0.000001f && numTargetVoxels > 0;
		}
	}
	public virtual bool ProcessSpecialInput() {
		return false;
	}
	[System.Serializable]
	public class DimensionOption {
		public Vector3Int dimensions;
		public NamedSprite namedSprite;
	}
	[System.Serializable]
	public class LockPlaneConfiguration {
		public Vector3 normal;
		public Vector3 up;
		public bool exists = true;
	}

	/// <summary>
	/// Returns a leading slice of dimensionsOptions sized by the mode's tier, unless the game mode
	/// setting unlocks all of them. The slice never runs past the list, and a count of zero or less
	/// gives an empty list.
	/// </summary>
	public List<DimensionOption> GetValidSizeOptions() {
		List<DimensionOption> list = new List<DimensionOption>();
		int numSizesAvailable = dimensionsOptions.Count;
		if(!GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.Player_MoleBitsAlwaysAvailable)) {
			switch(type) {
				case TerrainManipulator.Mode.Tunnel:
					numSizesAvailable = GameState.instance.terraformTunnelTier;
					break;
				case TerrainManipulator.Mode.Fill:
					numSizesAvailable = GameState.instance.terraformFillTier;
					break;
				case TerrainManipulator.Mode.Flatten:
					numSizesAvailable = GameState.instance.terraformFlattenTier;
					break;
				case TerrainManipulator.Mode.Add:
					// Add gets two extra sizes and SlopedTunnel one, so they have sizes even at
					// tier 0. For example, Add at tier 1 gets the first 3 options.
					numSizesAvailable = GameState.instance.terraformAddTier + 2;
					break;
				case TerrainManipulator.Mode.Subtract:
					numSizesAvailable = GameState.instance.terraformSubtractTier;
					break;
				case TerrainManipulator.Mode.SlopedTunnel:
					numSizesAvailable = GameState.instance.terraformSlopedTunnelTier + 1;
					break;
			}
		}
		for(int i = 0; i < numSizesAvailable && i < dimensionsOptions.Count; ++i) {
			list.Add(dimensionsOptions[i]);
        }
		return list;
	}

	/// <summary>
	/// Tests only the voxel at the ray's end, not the cells along the way. If it is solid, the hit
	/// is the nearest face the ray from originalPos crosses within that voxel's bounds.
	/// </summary>
	protected bool Voxelcast(Vector3 originalPos, Vector3 ray, out Vector3 hitPos, out Vector3 normalDir) {
		
		Vector3 transformedPos = originalPos + ray;
		Vector3 direction = ray.normalized;

		// A zero-length ray counts as a miss.
		if(WELVEREL_Utils.Distance(transformedPos, originalPos) > 0) {
			if(VoxelManager.instance.CheckVoxel(transformedPos.GetVoxel())) {
				//we have hit a voxel
				Vector3 center = transformedPos.GetVoxel().FromVoxel();
				// The voxel's lower corner, reached through Vector3Int to Vector3 conversion. Each
				// face hit must fall within min to min + 1 on the face's two in-plane axes.
				Vector3 min = transformedPos.GetVoxel();
				Vector3 max = min + Vector3.one;
				Vector4 frontPlane = (center + Vector3.up * 0.5f).GetPlaneFromNormal(Vector3.up);
				Vector4 backPlane = (center + Vector3.down * 0.5f).GetPlaneFromNormal(Vector3.down);
				Vector4 rightPlane = (center + Vector3.right * 0.5f).GetPlaneFromNormal(Vector3.right);
				Vector4 leftPlane = (center + Vector3.left * 0.5f).GetPlaneFromNormal(Vector3.left);
				Vector4 topPlane = (center + Vector3.forward * 0.5f).GetPlaneFromNormal(Vector3.forward);
				Vector4 bottomPlane = (center + Vector3.back * 0.5f).GetPlaneFromNormal(Vector3.back);

				List<Vector3> intersections = new List<Vector3>();
				


				List<Vector3> normals = new List<Vector3>();

				
				Vector3 fI;
				if(frontPlane.GetPlaneIntersect(originalPos, direction, out fI) && fI.x >= min.x && fI.x <= max.x && fI.z >= min.z && fI.z <= max.z) {
					intersections.Add(fI);
					normals.Add(Vector3.up);
				}
				Vector3 bI;
				if(backPlane.GetPlaneIntersect(originalPos, direction, out bI) && bI.x >= min.x && bI.x <= max.x && bI.z >= min.z && bI.z <= max.z) {
					intersections.Add(bI);
					normals.Add(Vector3.down);
				}
				Vector3 rI;
				if(rightPlane.GetPlaneIntersect(originalPos, direction, out rI) && rI.y >= min.y && rI.y <= max.y && rI.z >= min.z && rI.z <= max.z) {
					intersections.Add(rI);
					normals.Add(Vector3.right);
				}
				Vector3 lI;
				if(leftPlane.GetPlaneIntersect(originalPos, direction, out lI) && lI.y >= min.y && lI.y <= max.y && lI.z >= min.z && lI.z <= max.z) {
					intersections.Add(lI);
					normals.Add(Vector3.left);
				}
				Vector3 tI;
				if(topPlane.GetPlaneIntersect(originalPos, direction, out tI) && tI.x >= min.x && tI.x <= max.x && tI.y >= min.y && tI.y <= max.y) {
					intersections.Add(tI);
					normals.Add(Vector3.forward);
				}
				Vector3 bbI;
				if(bottomPlane.GetPlaneIntersect(originalPos, direction, out bbI) && bbI.x >= min.x && bbI.x <= max.x && bbI.y >= min.y && bbI.y <= max.y) {
					intersections.Add(bbI);
					normals.Add(Vector3.back);
				}


				// The nearest crossing is where the ray enters the voxel. On equal distances the
				// earlier face wins, in the order up, down, right, left, forward, back.
				if(intersections.Count > 0) {
					Vector3 closest = intersections[0];
					float distance = WELVEREL_Utils.Distance(intersections[0], originalPos);

					Vector3 normal = normals[0];

					for(int i = 1; i < intersections.Count; ++i) {
						float d = WELVEREL_Utils.Distance(intersections[i], originalPos);
						if(d < distance) {
							closest = intersections[i];
							distance = d;
							normal = normals[i];
						}
					}
					normalDir = normal;
					hitPos = closest;
					return true;
				} else {
					// A solid voxel whose faces the ray misses is reported the same way as a miss:
					// hitPos at the ray's end, with the normal facing back along the ray.
					normalDir = -direction;
					hitPos = originalPos + ray;
					return false;
				}
			}
		}
		//miss
		normalDir = -direction;
		hitPos = originalPos + ray;
		return false;
	}
}
