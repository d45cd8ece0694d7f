using HelperClasses;
using UnityEngine;
using Xunit;

// Rules the game rests on, through the game's own classes: route tracing over a star field built the
// way Stars builds it, and the faction reputation rules.
public class RouteAndRulesTests
{
	// Five stars ten apart on a line, two connection slots each, linked up to 12 apart: a chain.
	static StarField Chain(out Transform[] stars, int connected = 5)
	{
		TestGame.Reset();
		stars = new Transform[5];
		for (int i = 0; i < stars.Length; i++)
		{
			GameObject star = new GameObject("Star " + i);
			star.transform.position = new Vector3(i * 10, 0, 0);
			StarScript script = star.AddComponent<StarScript>();
			script.SetVoidConnections(new Connection[] { new Connection(), new Connection() });
			stars[i] = star.transform;
		}
		StarField field = new StarField(stars);
		for (int i = 0; i < connected; i++)
			stars[i].GetComponent<StarScript>().addConnections(field, 2, i, 12, "Star " + i);
		return field;
	}

	[Fact]
	public void ConnectionsAreTwoWayAndOnlyToNearStars()
	{
		Transform[] stars;
		Chain(out stars);
		Assert.Equal(new[] { stars[1] }, stars[0].GetComponent<StarScript>().GetConnectedTransforms());
		Assert.Equal(new[] { stars[0], stars[2] }, stars[1].GetComponent<StarScript>().GetConnectedTransforms());
		Assert.Equal(new[] { stars[3] }, stars[4].GetComponent<StarScript>().GetConnectedTransforms());
	}

	[Fact]
	public void TraceRouteFollowsConnectionsWithinDepth()
	{
		Transform[] stars;
		StarField field = Chain(out stars);
		int[] route = field.TraceRoute(4, 0, 6).GetIntArray();
		Assert.Equal(new[] { 1, 2, 3, 4 }, route);
		// Four hops need a depth of five; the start itself gives nothing.
		Assert.Empty(field.TraceRoute(4, 0, 4).GetIntArray());
		Assert.Empty(field.TraceRoute(2, 2, 6).GetIntArray());
	}

	[Fact]
	public void GetNClosestValidSkipsReservedAndFarStars()
	{
		Transform[] stars;
		StarField field = Chain(out stars, 2);
		// Star 0 has its one connection and counts as reserved; star 3 lies 20 away.
		Assert.Equal(new[] { stars[2] }, field.GetNClosestValid(3, stars[1], 15));
		Assert.Equal(new[] { stars[2], stars[3], stars[4] }, field.GetNClosestValid(3, stars[1], 100));
	}

	[Fact]
	public void ReputationGainCostsHalfWithTheOthersAndIsClamped()
	{
		TestGame.Reset();
		PlayerScript player = new GameObject("Player").AddComponent<PlayerScript>();
		player.IncrementReputation(10, Faction.AMARIL);
		Assert.Equal(10, player.GetReputation(Faction.AMARIL));
		Assert.Equal(-5, player.GetReputation(Faction.VIRALI));
		Assert.Equal(-5, player.GetReputation(Faction.KALDOR));
		player.IncrementReputation(300, Faction.AMARIL);
		Assert.Equal(100, player.GetReputation(Faction.AMARIL));
		Assert.Equal(-100, player.GetReputation(Faction.KALDOR));
		// A decrement that would reach -100 is refused.
		Assert.False(player.DecrementReputation(200, Faction.AMARIL));
		Assert.True(player.DecrementReputation(199, Faction.AMARIL));
		Assert.Equal(-99, player.GetReputation(Faction.AMARIL));
	}
}
