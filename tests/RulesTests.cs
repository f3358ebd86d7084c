/*
 * Tests the achievement manager and two composite achievements directly, without a scene. The
 * first test clears and initializes the manager, collects unlocks through UnlockCallback, and
 * reloads its serialized state after a MiniJSON round trip. The second feeds reports straight to
 * new achievement objects.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

/// <summary>The achievement rules that the jobs rest on.</summary>
public class RulesTests
{
	[Fact]
	public void IncrementalAchievementsUnlockAtTheirTotalAndSurviveASave()
	{
		AchievementManager am = AchievementManager.Instance;
		am.Clear();
		am.Initialize(false);
		var unlocked = new List<string>();
		am.UnlockCallback = a => unlocked.Add(((Achievement)a).ID);

		am.SetProgress("fires", 4);
		// The five-fire achievement unlocks at 5, not at 4; raising progress to 6 unlocks nothing
		// more, so a reached achievement is reported only once.
		Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_5_FIRES", unlocked);
		am.SetProgress("fires", 5);
		Assert.Contains("YOUR_ACHIEVEMENT_ID_5_FIRES", unlocked);
		Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_25_FIRES", unlocked);
		unlocked.Clear();
		am.SetProgress("fires", 6);
		Assert.Empty(unlocked);

		// Serializing to JSON text and parsing it back stands in for a save and load.
		IDictionary saved = (IDictionary)MiniJSONSS.Json.Deserialize(MiniJSONSS.Json.Serialize(am.Serialize()));
		am.Clear();
		am.DeSerialize(saved);
		am.Initialize(false);
		Assert.Equal(6, am.GetIntProgress("fires"));
		Assert.Equal(6, am.GetAchievementProgress(new Achievement_25Fires()));
		Assert.True(new Achievement_5Fires().Unlocked);
		// The callback is cleared so that later uses of the shared manager do not add to this
		// list.
		am.UnlockCallback = null;
	}

	[Fact]
	public void FirefighterCountsTenFiresWithoutHydrantAndAllEmergenciesNeedsEachCategory()
	{
		AchievementManager am = AchievementManager.Instance;
		am.Clear();
		var ff = new Achievement_Firefighter();
		ff.Report("fires", 3);
		// The reported totals fit a count taken from the last hydrant use: 20 is nine fires after
		// the hydrant at 11 and does not unlock, while 21 is the tenth and does.
		ff.Report("fires", 11);
		ff.Report("hydrant", true);
		ff.Report("fires", 12);
		ff.Report("fires", 20);
		Assert.False(ff.Unlocked);
		ff.Report("fires", 21);
		Assert.True(ff.Unlocked);

		var all = new Achievement_AllEmergencies();
		// Unlocking needs a report for each of cat1, cat2 and cat3; cat2 comes last and completes
		// the set.
		all.Report("cat1", 1);
		all.Report("cat3", 2);
		Assert.False(all.Unlocked);
		all.Report("cat2", 1);
		Assert.True(all.Unlocked);
	}
}
