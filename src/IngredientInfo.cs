/// <summary>
/// Pairs a resource with a count and is valid only when the resource is set and the count is
/// positive.
/// </summary>
public class IngredientInfo
{
	public ResourceInfo ingredient;

	public int quantity;

	public IngredientInfo(ResourceInfo info, int quantity)
	{
		ingredient = info;
		this.quantity = quantity;
	}

	public IngredientInfo(int resId, int quantity)
	{
		ingredient = SaveState.GetResInfoFromId(resId);
		this.quantity = quantity;
	}

	public bool IsValid()
	{
		if (ingredient != null)
		{
			return quantity > 0;
		}
		return false;
	}
}
