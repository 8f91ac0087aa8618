using UnityEngine;

/// <summary>
/// A source that a HologramPreviewData draws: where its hologram stands, which material it is
/// drawn with, and its build effect's block data while it is being built.
/// </summary>
public interface IHologramRenderable
{
	void GetHologramTRSMatrix(out Matrix4x4 matrix);

	void GetHologramMaterial(out StreamedHologramData.MaterialType material);

	void GetBuildEffectPropBlockData(out PoolableBuildEffect.BuildEffectPropBlockData data);
}
