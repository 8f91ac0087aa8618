using System.Collections.Generic;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

// The HUD inspector as the player's aim meets machines: each panel filled with the machine's values.
public class InspectorTests : IClassFixture<NewGameFixture>
{
	public InspectorTests(NewGameFixture game) { Assert.True(game.running, "new game running"); }

	/// <summary>A panel's rows as shown: label and value, row by row.</summary>
	static string Rows(object panel) => string.Join(" | ", Wiring.Get<TextMeshProUGUI[]>(panel, "labels").Zip(Wiring.Get<TextMeshProUGUI[]>(panel, "values"), (l, v) => (l.text + " " + v.text).Trim()));

	[Fact]
	public void AimedMachinesShowTheirValues()
	{
		InspectorUI hud = UIManager.instance.inspectorUI;
		var shown = new List<string>();
		string log = MultiplayerTests.Logged(() =>
		{
			int x = 4;
			foreach ((string machine, string panel) in new[] { ("Inserter", "inserterInspector"), ("Crank Generator", "generatorInspector"), ("Water Wheel", "waterWheelInspector"), ("Monorail Depot", "monorailDepotInspector"), ("Accumulator", "accumulatorInspector") })
			{
				FactoryTests.Build(machine, new Vector3Int(x, 20, 10));
				MachineAimTests.Aim(new Vector3(x + 0.5f, 21.5f, 6), new Vector3(x + 0.5f, 20.5f, 10.5f));
				var item = Wiring.Get<InspectorItem>(hud, panel);
				shown.Add(item is AccumulatorInspector acc ? acc.machineStats.labels.text + " " + acc.machineStats.values.text : Rows(item));
				x += 7;
			}
		});
		Assert.DoesNotContain("[Exception]", log);
		// the inserter's rate (1 item a cycle), the unfed generator, the wheel's torque on its own axle, the unpowered depot and accumulator
		Assert.Equal(new[]
		{
			"Max speed: 60 items/min |  | ",
			"Time Left 0s |  | Generating: <color=#D30545>Disconnected</color>",
			"Torque generated: +50 Nm | System Torque: <color=#B9EA45>50 Nm / 0 Nm</color>",
			" | Power: <color=#D30545>Disconnected</color>",
			"Charge: <color=#D30545>Disconnected</color>",
		}, shown);
		Assert.Equal("Unpowered", Wiring.Get<MonorailDepotInspector>(hud, "monorailDepotInspector").errorObject.text);
	}
}
