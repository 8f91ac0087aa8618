/*
 * Plays a scripted cutscene as a Unity coroutine: each script line is split on spaces and its
 * first word picks a command, run in order. Commands share state across the run: whether
 * LockControls put the toolbar away, the UI objects FadeToBlack hid for FadeFromBlack to restore,
 * and a start time both waits measure from. The finally block unlocks controls and hides both
 * overlays however the iterator ends, including by exception or disposal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(fileName = "New Cutscene", menuName = "Quest System/Cutscene")]
public class Cutscene : ScriptableObject
{
	public string[] script;

	public IEnumerator Run(QuestData quest)
	{
		// Both wait commands compare against this, so their durations count from the start of the
		// whole cutscene, not from the wait command itself.
		float start_time = Time.time;
		try
		{

			List<GameObject> reenable = new List<GameObject>();
			// Set only when LockControls hid the toolbar, so UnlockControls restores it only in
			// that case.
			bool toggleWielded = false;

			foreach(string command in script)
			{
				string[] args = command.Split(" ");
				switch(args[0])
				{
					case "LockControls":
						{
							UIManager.instance.CloseAllMenus(true);

							if(Player.instance.toolbar.IsToolbarHidden == false)
							{
								toggleWielded = true;
								Player.instance.toolbar.TogglePutAway();
							}

							GameState.instance.lockControls = true;
						}
						break;
					case "UnlockControls":
						{
							GameState.instance.lockControls = false;

							if(toggleWielded)
							{
								toggleWielded = false;
								Player.instance.toolbar.TogglePutAway();
							}

							UIManager.instance.toolbarUI.ToggleVisible(true);
						}
						break;
					case "FadeToBlack":
						{
							reenable.Clear();

							//UIMenu
							foreach(UIMenu menu in UIManager.instance.getUiMenus)
							{
								GameObject go = menu.gameObject;
								if(go.activeSelf)
								{
									reenable.Add(go);
									go.SetActive(false);
								}
							}

							//Canvas
							foreach(Canvas canvas in UIManager.instance.getNonMenucanvases)
							{
								GameObject go = canvas.gameObject;
								// The canvases two levels above the fade overlay and the dialogue
								// popup stay active so the fade and any dialogue remain visible.
								if(go.activeSelf && go != UIManager.instance.fadeOverlay.gameObject.transform.parent.parent.gameObject && go != UIManager.instance.dialoguePopup.gameObject.transform.parent.parent.gameObject)
								{
									reenable.Add(go);
									go.SetActive(false);
								}
							}

							UIManager.instance.fadeOverlay.enabled = true;
							
							// 61 steps of at least 1/60 s, about one second; SmoothStep eases the
							// alpha, e.g. i = 15 gives 0.156 and i = 30 gives 0.5.
							for(int i = 0; i <= 60; ++i)
							{
								UIManager.instance.fadeOverlay.color = new Color(0, 0, 0, Mathf.SmoothStep(0, 1, i / 60f));
								yield return new WaitForSeconds(1f / 60f);
							}
						}
						break;
					case "FadeFromBlack":
						{
							for(int i = 60; i >= 0; --i)
							{
								UIManager.instance.fadeOverlay.color = new Color(0, 0, 0, Mathf.SmoothStep(0, 1, i / 60f));
								yield return new WaitForSeconds(1f / 60f);
							}

							UIManager.instance.fadeOverlay.enabled = false;

							foreach(GameObject re in reenable)
								re.SetActive(true);
						}
						break;
					case "WaitSeconds":
						{
							float scene_length = float.Parse(args[1]);

							int skip_held_for = 0;
							// Example: after a one second fade, "WaitSeconds 10" waits about nine
							// more seconds; if that much time has already passed, the loop never
							// runs.
							while((Time.time - start_time) < scene_length)
							{
								if(InputHandler.instance.PauseHeld)
									++skip_held_for;
								else
									skip_held_for = 0;

                                // More than 180 consecutive held iterations, roughly three
                                // seconds, count as a skip: dialogue stops, the FMOD global
                                // parameter is set, and only this while loop is left, so the
                                // script continues with its next command.
                                if (skip_held_for > 180)
                                {
									UIManager.instance.dialoguePopup.Stop();
                                    FMOD.Studio.System studio = RuntimeManager.StudioSystem;
                                    studio.setParameterByName("Cutscene Hold Trigger", 2f);
                                    break;
                                }
                                UIManager.instance.fadeOverlayMessage.enabled = (skip_held_for > 0);

								yield return new WaitForSeconds(1f / 60f);
							}

							UIManager.instance.fadeOverlayMessage.enabled = false;
						}
						break;
					case "WaitForDialog":
						{
							float scene_length = 0;

							for(NarrativeEntryData data = quest.endDialogue; data != null; data = data.next)
							{
								float dialogue_length;
								// The event instance is released at once; only the reported length
								// is kept, summed over the whole end dialogue chain.
								VOPlaybackManager.instance.GetDialogueEventInstance(data.shortTextVOKey, data.speaker, out dialogue_length).release();
								scene_length += dialogue_length;
							}

							int skip_held_for = 0;
							while((Time.time - start_time) < scene_length)
							{
								if(InputHandler.instance.PauseHeld)
									++skip_held_for;
								else
									skip_held_for = 0;
                                
                                if (skip_held_for > 180)
                                {
									UIManager.instance.dialoguePopup.Stop();
                                    FMOD.Studio.System studio = RuntimeManager.StudioSystem;
                                    studio.setParameterByName("Cutscene Hold Trigger", 2f);
                                    break;
                                }
                                UIManager.instance.fadeOverlayMessage.enabled = (skip_held_for > 0);

								yield return new WaitForSeconds(1f / 60f);
							}
							UIManager.instance.fadeOverlayMessage.enabled = false;
						}
						break;
					default:
					{
						// Unknown commands are logged and skipped; the rest of the script still
						// runs.
						Debug.LogError("Unknown cutscene command " + command);
					}
					break;
				}
			}
		}
		finally
		{
			GameState.instance.lockControls = false;

			UIManager.instance.fadeOverlay.enabled = false;
            UIManager.instance.fadeOverlayMessage.enabled = false;
		}
	}
}
