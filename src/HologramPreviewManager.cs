using System;
using UnityEngine;
using Random = UnityEngine.Random;

// This class is just a monobehavior shell for our overall hologram management
// The main start and update functions should just loop through our defined holograms
// and run our manual updates on them
public class HologramPreviewManager : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		foreach(var curPreview in GameDefines.instance.hologramPreviewData)
		{
			curPreview.Init();
		}
	}

	// Update is called once per frame
	void Update()
    {
	    // Instance data is refreshed before rendering so each preview draws with this frame's data
	    // rather than last frame's.
	    foreach(var curPreview in GameDefines.instance.hologramPreviewData)
	    {
		    curPreview.RefreshInstanceData();
		    curPreview.RenderAllInstances();
	    }
    }
}
