/*
 * Digs one voxel into a held load and fills it back out on the next hit. OnImpact casts a ray from
 * the camera to the camera hit. With no load, it digs the struck voxel when strength allows and
 * remembers where. With a load, it fills the opposite voxel point, or the original spot if the
 * player has neither moved nor turned since digging.
 */
using System.Collections;
using UnityEngine;

public class Shovel : Equipment
{
	public float maxRange
	{
		get
		{
			return this.range;
		}
	}

	private int strength
	{
		get
		{
			// The cheat gives 100; otherwise strength comes from a ShovelInfo, or is 1 for any
			// other info.
			if (Player.instance.cheats.ultraPickaxe)
			{
				return 100;
			}
			ShovelInfo shovelInfo = this.info as ShovelInfo;
			if (shovelInfo != null)
			{
				return shovelInfo.strength;
			}
			return 1;
		}
	}

	protected override void OnUpdate()
	{
	}

	public void OnSwing()
	{
		Player.instance.audio.pickaxeSwing.PlayRandomClip(true);
	}

	public void OnImpact()
	{
		RaycastHit camHit = Player.instance.fpcontroller.camHit;
		// Out-of-range hits, beyond 9 by default, do nothing at all.
		if (!Player.instance.fpcontroller.hasCamHit || camHit.distance > this.range)
		{
			return;
		}
		Vector3 position = Player.instance.cam.transform.position;
		Vector3Int vector3Int;
		VoxelMaterial struckVoxelPoint = VoxelManager.instance.GetStruckVoxelPoint(new Ray(position, (camHit.point - position).normalized), out vector3Int);
		if (struckVoxelPoint != null)
		{
			if (this.currentLoad != null)
			{
				Vector3Int oppositeCoord;
				VoxelManager.instance.GetOppositeVoxelPoint(new Ray(position, (camHit.point - position).normalized), out oppositeCoord);
				Vector3 coord = WELVEREL_Utils.FromVoxel(oppositeCoord);
				// Exact equality means any movement or turn since digging sends the fill to the
				// opposite voxel point instead of the dug coordinate.
				if (this.dugCamAngles == Player.instance.fpcontroller.camController.camEulerRotation && this.dugPlayerPosition == Player.instance.transform.position)
				{
					coord = this.dugCoord;
				}
				PlayerDigger.DigResultInfo fillResultInfo = default(PlayerDigger.DigResultInfo);
				// The load is dropped only when the fill succeeds, so a failed fill keeps it for
				// another try.
				if (PlayerDigger.instance.FillArea(coord, 0, true, ref fillResultInfo, this.currentLoad))
				{
					this.currentLoad = null;
					this.dirtRenderer.gameObject.SetActive(false);
					Player.instance.fpcontroller.armsAnimator.SetBool("shovelHasLoad", false);
				}
			}
			else
			{
				int num = this.strength;
				// Ore is never dug; other voxels are dug only if their adjusted hardness is at
				// most the strength. With strength 1 and hardness 2, it clangs and nothing is dug.
				bool flag = !struckVoxelPoint.isOre && VoxelManager.instance.GetAdjustedVoxelHardness(vector3Int, struckVoxelPoint.minBreakStrength) <= num;
				if (!flag)
				{
					Player.instance.audio.pickaxeUnbreakableClang.PlayRandomClip(true);
				}
				PlayerDigger.DigResultInfo digResultInfo = default(PlayerDigger.DigResultInfo);
				digResultInfo.Init();
				if (flag && PlayerDigger.instance.DigArea(WELVEREL_Utils.FromVoxel(vector3Int), 0, true, num, -1, false, ref digResultInfo, false))
				{
					this.currentLoad = struckVoxelPoint;
					this.dirtRenderer.gameObject.SetActive(true);
					Player.instance.fpcontroller.armsAnimator.SetBool("shovelHasLoad", true);
					Material material = this.dirtRenderer.material;
					this.dirtRenderer.material = material;
					this.dugCamAngles = Player.instance.fpcontroller.camController.camEulerRotation;
					this.dugPlayerPosition = Player.instance.transform.position;
					this.dugCoord = WELVEREL_Utils.FromVoxel(vector3Int);
				}
			}
			// Shake and rumble follow any voxel hit, including a failed dig or fill.
			PerlinScreenShake.instance.AddTrauma(0.1f, true);
			InputHandler.ShakeController(0.3f, 0.3f, 0.2f, false);
			return;
		}
		Player.instance.audio.pickaxeUnbreakableClang.PlayRandomClip(true);
	}

	private IEnumerator DelayedRubbleSpawn()
	{
		yield return null;
	}

	public string customName = "Shovel";

	[SerializeField]
	private MeshRenderer dirtRenderer;

	[SerializeField]
	private float range = 9f;

	/// <summary>
	/// Non-null while dirt is held; it is passed to FillArea as the material to place.
	/// </summary>
	private VoxelMaterial currentLoad;

	private Vector3 dugCamAngles = Vector3.zero;

	private Vector3 dugPlayerPosition = Vector3.zero;

	private Vector3 dugCoord = Vector3.zero;
}
