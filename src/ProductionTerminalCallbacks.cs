/*
 * Links a scene-placed terminal object to the simulated production terminal whose config id
 * matches its own, finding it lazily on the first Update. Interacting opens the machine menu and,
 * while the terminal is undiscovered, sends a discovery action. Each frame the component compares
 * the instance's interactionState with the last level it has seen and flips the objects of each
 * newly reached tier. It disables itself when no tier objects exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class ProductionTerminalCallbacks : MonoBehaviour, IInteractable {
	[Serializable]
	public class GameObjectArray {
		public GameObject[] group;

		public GameObject this[int index] {
			get {
				return group[index];
			}
		}
	}

	[SerializeField]
	List<GameObjectArray> unlockLevelToggleObjects = new List<GameObjectArray>();

	[SerializeField]
	List<MainReceiver> receivers = new List<MainReceiver>();

	public ProdTerminalConfig prodTerminalConfig;

	MachineInstanceRef<ProductionTerminalInstance> instRef = MachineInstanceRef<ProductionTerminalInstance>.INVALID_REFERENCE;

	/// <summary>
	/// Starts at -1, which matches a new terminal's interactionState, so nothing toggles until the
	/// state reaches 0.
	/// </summary>
	int _prevUpgradeLevel = -1;

	bool _hasInit = false;
	ProductionTerminalInstance cachedInstance;

	public GenericMachineInstanceRef myMachineRef => instRef.AsGeneric();
	public string interactButtonPromptOverride => "Interact";
	public bool interactable => instRef.IsValid();
	public bool showHudPrompt {
		get {
			if (!myMachineRef.IsValid()) return true;
			return myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();
		}
	}
	public void Interact() {
		if (!instRef.IsValid() ) {
			Debug.LogError($"No instance reference set for Production Terminal: {this} @{WELVEREL_Utils.FullPath(this.gameObject)}", this);
			return;
		}
		UIManager.instance.OpenMachineMenu(myMachineRef);
		// The action is sent only while the instance still reports undiscovered. Later
		// interactions just open the menu.
		if (!instRef.Get().beenDiscovered) {
			ActivateMachineAction myAction = new ActivateMachineAction() {
				info = new ActivateMachineInfo() {
					machineId = instRef.instanceId
				}
			};
			NetworkMessageRelay.instance.SendNetworkAction(myAction);
		}
	}

	Transform IInteractable.transform => base.transform;

	protected void Start() {
	}

	protected void Update() {
		// toggles the objects of each newly reached upgrade tier
		if (FlowManager.isTransitioning) return;
		if (!_hasInit) Init();
		if (!instRef.IsValid()) return;

		cachedInstance = instRef.Get();
		int curUpgradeLevel = cachedInstance.interactionState;
		// Steps one level at a time, so a jump from -1 to 1 flips groups 0 and 1. Levels beyond
		// the list are skipped.
		while (_prevUpgradeLevel < curUpgradeLevel) {
			++_prevUpgradeLevel;
			if (_prevUpgradeLevel < unlockLevelToggleObjects.Count) {
				var toggleObjects = unlockLevelToggleObjects[_prevUpgradeLevel];
				for (int i = 0; i < toggleObjects.group.Length; i++) {
					if (toggleObjects[i] != null) {
						toggleObjects[i].SetActive(!toggleObjects[i].activeSelf);
					}
				}
			}
		}
	}

	public void Init() {
		if (_hasInit) { return; }
		_hasInit = true;
		if (prodTerminalConfig == null) { return; }

		MachineManager.instance.GetMachineList<ProductionTerminalInstance, ProductionTerminalDefinition>(MachineTypeEnum.ProductionTerminal)
		.RunFunctionOnAllActive((ref ProductionTerminalInstance inst, out bool earlyOut) => {
			// Stops at the first terminal whose config id matches. With no match, instRef stays
			// invalid and Update returns early.
			earlyOut = inst.myConfig != null && inst.myConfig.uniqueId == prodTerminalConfig.uniqueId;
			if (earlyOut) {
				instRef = inst.primary;
			}
		});
		
		foreach (MainReceiver item in receivers) {
			if (item != null) {
				item.AssignToNewMachine(instRef.AsGeneric());
			}
		}
		if (unlockLevelToggleObjects.Count == 0) {
			// Disabling stops Update, which only handles tier toggles.
			enabled = false;
		}
	}
}
