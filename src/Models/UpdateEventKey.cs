/*
 * Keeps the string keys that name update events, such as level start and completion, crashes,
 * rewards, score and progress, as constants in one static class.
 */
namespace Scripts.Models
{
    /// <summary>
    /// Each value is const, so it is copied into calling code at compile time, and changing one
    /// means rebuilding every assembly that uses it.
    /// </summary>
    public static class UpdateEventKey
    {
        public const string PlayerCarOnRoad = "PLAYER_CAR_ON_ROAD";
        public const string OnCrashCar      = "CrashCar";
        public const string PlayerCarNear   = "PlayerNear";
        public const string PlayerCarReward = "PlayerCarReward";
        public const string LevelStarted    = "LEVEL_STARTED";
        public const string UserActivity    = "USER_ACTIVITY";
        public const string LevelCompleted  = "LEVEL_COMPLETED";
        public const string GameOver        = "GameOver";
        public const string StepCompleted   = "StepCompleted";
        public const string Update          = "Update";
        public const string Score           = "Score";
        public const string Progress        = "Progress";
        public const string PlayerLevel     = "Level";
    }
}
