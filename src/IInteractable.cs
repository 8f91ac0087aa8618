using UnityEngine;

/// <summary>
/// Something in the world the player can interact with: whether it can be now, the prompt the
/// HUD shows for it, and the machine it belongs to (the invalid reference when none).
/// </summary>
public interface IInteractable
{
	Transform transform { get; }

	bool interactable { get; }

	bool showHudPrompt { get; }

	string interactButtonPromptOverride { get; }

	GenericMachineInstanceRef myMachineRef { get; }

	void Interact();
}
