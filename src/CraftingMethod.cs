/// <summary>
/// How a recipe is crafted: by hand or in the assembler, or in one of the machines.
/// </summary>
public enum CraftingMethod
{
	Uncraftable,
	Assembler,
	Smelter,
	BlastSmelter,
	Thresher,
	Planter
}
