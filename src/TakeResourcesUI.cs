/*
 * Each `LateUpdate`, while the local player uses a take-resources box, shows this panel and fills
 * its slots with the player's top resource stacks. It also shows a "more" marker when the
 * interaction reports extra stacks, and hides the panel through its canvas group alpha otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TakeResourcesUI : MonoBehaviour
{
	[SerializeField]
	private CanvasGroup mask;

	[SerializeField]
	private List<InventoryResourceSlotUI> resourceSlots;

	[SerializeField]
	private GameObject moreText;

	private void LateUpdate()
	{
		if ( Player.instance != null && Player.instance.interaction.usingTakeResourcesBox )
		{
			mask.alpha = 1;
			bool showMoreText;
			// Asks for at most as many stacks as there are slots; `showMoreText` reports whether
			// more are available.
			List<ResourceStack> resourceStacks = Player.instance.interaction.GetTopResources( resourceSlots.Count, out showMoreText );

			moreText.SetActive( showMoreText );
			
			for (int i = 0; i < resourceSlots.Count; ++i)
			{
				if ( i < resourceStacks.Count )
				{
					resourceSlots[ i ].Set( resourceStacks[ i ].info, resourceStacks[ i ].count, false, false );
					// The `activeSelf` checks avoid calling `SetActive` every frame when the state
					// has not changed.
					if ( !resourceSlots[ i ].gameObject.activeSelf )
					{
						resourceSlots[ i ].gameObject.SetActive( true );
					}
				}
				else
				{
					if ( resourceSlots[ i ].gameObject.activeSelf )
					{
						resourceSlots[ i ].gameObject.SetActive( false );
					}
				}
			}
			
		}
		else
		{
			mask.alpha = 0;
		}
	}
}
