/*
 * Seven save actions and confirmation states, from New at 0 to ComfirmationOpen at 6.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_SaveOptions
	{
		New,
		Open,
		Save,
		SaveAs,
		ComfirationOverwrite,
		ComfirmationDelete,
		ComfirmationOpen
	}
}
