using Host;
using Xunit;

// Issue 31 on a new game of its own: texts the game formats through its translation lookup.
public class DigTests : IClassFixture<NewGameFixture>
{
	public DigTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	// The toolbar's row numbers go through the lookup ("{0}"); with no translation of it the game shows its own format.
	[Fact]
	public void ToolbarRowNumbersShowWithoutATranslation()
	{
		ToolbarUI ui = UIManager.instance.toolbarUI;
		TMPro.TextMeshProUGUI primary = Wiring.Get<TMPro.TextMeshProUGUI>(Wiring.Get<ToolbarIndexUI>(ui, "primaryToolbarIndexUI"), "toolbarIndex");
		Assert.Equal((Player.instance.toolbar.selectedToolbar + 1).ToString(), primary.text);
	}
}
