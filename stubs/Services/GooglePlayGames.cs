// Stand-in for the GooglePlayGames sign-in, achievements and saved-game service, and the engine's
// Social API: it never signs in, so every request is answered as failed.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
	/// <summary>
	/// Answers each achievement call with failure, GetAchievement with null and each saved-game
	/// open with an authentication error. InitializeInstance ignores its configuration and, like
	/// Activate, only creates the shared instance.
	/// </summary>
	public class PlayGamesAchievement
	{
		public int CurrentSteps;
	}

	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;
		public static PlayGamesPlatform Instance { get; private set; }
		public ISavedGameClient SavedGame { get { return new SavedGameClient(); } }

		public static void InitializeInstance(PlayGamesClientConfiguration config) { Instance = new PlayGamesPlatform(); }
		public static PlayGamesPlatform Activate() { return Instance ?? (Instance = new PlayGamesPlatform()); }
		public PlayGamesAchievement GetAchievement(string id) { return null; }
		public void UnlockAchievement(string id, Action<bool> callback) { callback(false); }
		public void IncrementAchievement(string id, int steps, Action<bool> callback) { callback(false); }

		class SavedGameClient : ISavedGameClient
		{
			public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
			}
			public void Delete(ISavedGameMetadata metadata) { }
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime }
	public enum SavedGameRequestStatus { Success, AuthenticationError }
	public interface ISavedGameMetadata { }

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void Delete(ISavedGameMetadata metadata);
	}
}
