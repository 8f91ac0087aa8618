/*
 * Runs a handheld scanner that advances scanning of the prop under the camera. OnUpdate turns it
 * on or off to follow the toolbar selection and finds the aimed scannable target again each frame.
 * Use must be called between updates to keep scanning; otherwise the next OnUpdate calls
 * StopUsing. Use pushes progress through PropManager and drives the HUD and FMOD sounds, and a
 * target gets Scan with false when aim leaves it or use stops.
 */
using FMOD.Studio;
using FMODUnity;
using PropStreaming;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Scanner : Equipment
{
	public float range
	{
		get
		{
			return this._range;
		}
	}

	public bool hasScannableTarget
	{
		get
		{
			return this.targetScannable != null;
		}
	}

	public override bool isActive
	{
		get
		{
			// Requires the scanner to be on, equipped and the selected toolbar item.
			return this.isOn && base.equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == this.info;
		}
	}

	public bool isOn
	{
		get
		{
			return this._isOn;
		}
	}

	protected override void Start()
	{
		base.Start();
		this.TurnOff();
		PARAMETER_DESCRIPTION parameter_DESCRIPTION;
		// The FMOD global parameter ID is resolved once at start; Use later sets it to the scan
		// fraction.
		RuntimeManager.StudioSystem.getParameterDescriptionByName("Scanner Increment", out parameter_DESCRIPTION);
		this.scannerIncrementId = parameter_DESCRIPTION.id;
	}

	private void OnDestroy()
	{
		this.scannerActive.Destroy(STOP_MODE.IMMEDIATE);
		this.scannerProgress.Destroy(STOP_MODE.IMMEDIATE);
	}

	protected override void OnUpdate()
	{
		this.prevIsUsing = this.isUsing;
		// Movement is scaled to 0.6 while scanning.
		Player.instance.fpcontroller.scannerSlowDownMultiplier = (this.isUsing ? 0.6f : 1f);
		Player.instance.fpcontroller.armsAnimator.SetBool("scannerOut", this.isActive);
		this.prevTargetScannable = this.targetScannable;
		this.prevTargetLookup = this.targetLookup;
		this.targetScannable = null;
		bool flag = this.CheckForScannable(out this.targetScannable, out this.targetLookup);
		bool flag2 = this.prevTargetScannable != this.targetScannable;
		// When aim moves off a previous target, that target gets Scan with false so its scanning
		// state ends.
		if (flag2 && this.prevTargetScannable != null)
		{
			this.Scan(this.prevTargetLookup, this.prevTargetScannable, false);
		}
		// True only while using and still on the same target; passed by ref into
		// ScannableData.Scan.
		this.wasScanningTarget = (flag && this.isUsing && !flag2);
		if (this.isOn)
		{
			if (!base.equippedToToolbar || Player.instance.toolbar.selectedEquippableResource != this.info)
			{
				this.TurnOff();
			}
		}
		else if (base.equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == this.info)
		{
			this.TurnOn();
		}
		// tempIsUsing is set only by Use and cleared here, so one frame without a Use call stops
		// scanning.
		if (!this.tempIsUsing)
		{
			this.StopUsing();
		}
		this.tempIsUsing = false;
	}

	private void Scan(PropStreaming.InstanceLookup lookup, ScannableData scanData, bool isScanning)
	{
		// Already-scanned props are left untouched.
		if (scanData.IsAlreadyScanned(lookup))
		{
			return;
		}
		scanData.Scan(lookup, isScanning, ref this.wasScanningTarget);
		PropState propState;
		if (isScanning && PropManager.instance.GetPropState(lookup, out propState))
		{
			// Progress is stored as a fraction and converted to seconds to add deltaTime. With a
			// duration of 4 s, progress 0.5 and deltaTime 0.02, it becomes (2 + 0.02) / 4 = 0.505.
			float scanDuration = scanData.GetScanDuration();
			if (PropManager.instance.UpdatePropScanProgress(lookup, (propState.scanProgress * scanDuration + Time.deltaTime) / scanDuration))
			{
				scanData.CompleteScan(this.targetLookup);
			}
		}
	}

	private bool CheckForScannable(out ScannableData scanData, out PropStreaming.InstanceLookup lookup)
	{
		RaycastHit camHit = Player.instance.fpcontroller.camHit;
		// Needs the Frobbable tag and the collider's closest point within range of the camera,
		// which is 3 by default.
		if (camHit.collider != null && camHit.collider.CompareTag("Frobbable") && WELVEREL_Utils.Distance(camHit.collider.ClosestPoint(Player.instance.cam.transform.position), Player.instance.cam.transform.position) <= this.range)
		{
			Frobbable component = camHit.collider.GetComponent<Frobbable>();
			if (component != null && component.streamData != null && component.streamData.isScannable)
			{
				scanData = component.streamData.scannableData;
				lookup = component.lookup;
				return true;
			}
		}
		scanData = null;
		lookup = default(PropStreaming.InstanceLookup);
		return false;
	}

	public void Use()
	{
		if (this.isActive)
		{
			float num;
			// num is the progress read before this frame's Scan. The HUD rounds it to a
			// percentage, so 0.456 shows as 46%.
			if (this.targetScannable != null && !this.targetScannable.IsAlreadyScanned(this.targetLookup, out num))
			{
				this.Scan(this.targetLookup, this.targetScannable, true);
				int num2 = Mathf.RoundToInt(num * 100f);
				this.progressText.text = string.Format("{0}%", num2);
				this.fillBar.fillAmount = num;
				WELVEREL_Utils.ToggleAlpha(this.mask, true);
				if (!this.scannerProgress.IsPlaying)
				{
					this.scannerProgress.Play();
				}
				RuntimeManager.StudioSystem.setParameterByID(this.scannerIncrementId, num, false);
			}
			else
			{
				this.progressText.text = "";
				this.fillBar.fillAmount = 0f;
				WELVEREL_Utils.ToggleAlpha(this.mask, false);
				if (this.scannerProgress.IsPlaying)
				{
					this.scannerProgress.Stop(STOP_MODE.IMMEDIATE);
				}
			}
			Player.instance.fpcontroller.armsAnimator.SetBool("scannerOn", true);
			this.isUsing = true;
			this.tempIsUsing = true;
			if (!this.scannerActive.IsPlaying)
			{
				this.scannerActive.Play();
				return;
			}
		}
		else
		{
			this.StopUsing();
		}
	}

	public void StopUsing()
	{
		if (this.targetScannable != null)
		{
			this.Scan(this.targetLookup, this.targetScannable, false);
		}
		Player.instance.fpcontroller.armsAnimator.SetBool("scannerOn", false);
		this.isUsing = false;
		this.wasScanningTarget = false;
		this.tempIsUsing = false;
		WELVEREL_Utils.ToggleAlpha(this.mask, false);
		if (this.scannerActive.IsPlaying)
		{
			this.scannerActive.Stop(STOP_MODE.IMMEDIATE);
		}
		if (this.scannerProgress.IsPlaying)
		{
			this.scannerProgress.Stop(STOP_MODE.IMMEDIATE);
		}
	}

	public void TurnOn()
	{
		Player.instance.fpcontroller.armsAnimator.SetBool("scannerOut", true);
		this._isOn = true;
		this.mainObj.SetActive(true);
	}

	public void TurnOff()
	{
		if (this.targetScannable != null)
		{
			this.Scan(this.targetLookup, this.targetScannable, false);
		}
		Player.instance.fpcontroller.armsAnimator.SetBool("scannerOut", false);
		this.wasScanningTarget = false;
		this._isOn = false;
		this.mainObj.SetActive(false);
		WELVEREL_Utils.ToggleAlpha(this.mask, false);
	}

	[SerializeField]
	private float _range = 3f;

	private bool prevIsUsing;

	private bool isUsing;

	private bool tempIsUsing;

	[Header("In World HUD")]
	[SerializeField]
	private TextMeshProUGUI progressText;

	[SerializeField]
	private Image fillBar;

	[SerializeField]
	private CanvasGroup mask;

	[Header("Audio")]
	[SerializeField]
	private FMODAudioSource scannerActive;

	[SerializeField]
	private FMODAudioSource scannerProgress;

	private PARAMETER_ID scannerIncrementId;

	private bool _isOn;

	private bool wasScanningTarget;

	private ScannableData targetScannable;

	private PropStreaming.InstanceLookup targetLookup;

	private ScannableData prevTargetScannable;

	private PropStreaming.InstanceLookup prevTargetLookup;
}
