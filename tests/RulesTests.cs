using System.Collections;
using System.Collections.Generic;
using Xunit;

/// <summary>The achievement and SSTools rules that the jobs rest on.</summary>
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
		Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_5_FIRES", unlocked);
		am.SetProgress("fires", 5);
		Assert.Contains("YOUR_ACHIEVEMENT_ID_5_FIRES", unlocked);
		Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_25_FIRES", unlocked);

		IDictionary saved = (IDictionary)MiniJSONSS.Json.Deserialize(MiniJSONSS.Json.Serialize(am.Serialize()));
		am.Clear();
		am.DeSerialize(saved);
		am.Initialize(false);
		Assert.Equal(5, am.GetIntProgress("fires"));
		Assert.Equal(5, am.GetAchievementProgress(new Achievement_25Fires()));
		Assert.True(new Achievement_5Fires().Unlocked);
		am.UnlockCallback = null;
	}

	[Fact]
	public void FirefighterCountsTenFiresWithoutHydrantAndAllEmergenciesNeedsEachCategory()
	{
		AchievementManager am = AchievementManager.Instance;
		am.Clear();
		var ff = new Achievement_Firefighter();
		ff.Report("fires", 3);
		ff.Report("fires", 11);
		ff.Report("hydrant", true);
		ff.Report("fires", 12);
		ff.Report("fires", 20);
		Assert.False(ff.Unlocked);
		ff.Report("fires", 21);
		Assert.True(ff.Unlocked);

		var all = new Achievement_AllEmergencies();
		all.Report("cat1", 1);
		all.Report("cat3", 2);
		Assert.False(all.Unlocked);
		all.Report("cat2", 1);
		Assert.True(all.Unlocked);
	}

	[Fact]
	public void DictionaryReadersConvertWhatJsonGives()
	{
		IDictionary d = (IDictionary)MiniJSONSS.Json.Deserialize("{\"i\":7,\"f\":2.6,\"s\":\"12\",\"b\":true,\"n\":0,\"x\":\"no\"}");
		Assert.Equal(7, SSTools.GetDictInt("i", d));
		Assert.Equal(3, SSTools.GetDictInt("f", d));
		Assert.Equal(12, SSTools.GetDictInt("s", d));
		Assert.Equal(0, SSTools.GetDictInt("missing", d));
		Assert.Equal(0, SSTools.GetDictInt("x", d));
		Assert.Equal(2.6f, SSTools.GetDictFloat("f", d), 3);
		Assert.True(SSTools.GetDictBool("b", d));
		Assert.False(SSTools.GetDictBool("n", d));
		Assert.Null(SSTools.GetDictString("i", d));
		Assert.Equal(string.Empty, SSTools.GetDictString("missing", d));
	}

	[Fact]
	public void EncryptRoundTripsOnlyWithTheSameKey()
	{
		byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8 };
		string c = SSTools.Encrypt("{\"funds\":1200}", "pass", salt);
		Assert.NotEqual("{\"funds\":1200}", c);
		Assert.Equal("{\"funds\":1200}", SSTools.Decrypt(c, "pass", salt));
		Assert.NotEqual("{\"funds\":1200}", SSTools.Decrypt(c, "other", salt));
		Assert.Null(SSTools.Decrypt("not base64!", "pass", salt));
	}

	[Fact]
	public void FormatTimeLeavesOutZeroParts()
	{
		Assert.Equal("1 hour 2 minutes 5 seconds", SSTools.FormatTime(3725));
		Assert.Equal("1 hour", SSTools.FormatTime(3600));
		Assert.Equal("", SSTools.FormatTime(0));
		Assert.Equal("< 1 minute", SSTools.FormatMinutes(59));
	}
}
