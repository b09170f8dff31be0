/*
 * Holds the constant ID strings for Play Games achievements and leaderboards. Being const, each
 * value is copied into its callers when they compile.
 */
using UnityEngine;

public static class GPGSIds
{
    /// <summary>
    /// The achievement_ names hold achievement IDs, and the leaderboard_ names hold leaderboard
    /// IDs.
    /// </summary>
    public const string achievement_terraformer = "ACHIEVEMENT_TERRAFORMER_ID";
    public const string achievement_tappy_growth = "ACHIEVEMENT_TAPPY_GROWTH_ID";
    public const string achievement_plants = "ACHIEVEMENT_PLANTS_ID";
    public const string leaderboard_fastest_looper = "LEADERBOARD_FASTEST_LOOPER_ID";
    public const string leaderboard_pushing_the_boundaries = "LEADERBOARD_PUSHING_THE_BOUNDARIES_ID";
    public const string achievement_meloniaire = "ACHIEVEMENT_MELONIAIRE_ID";
    public const string leaderboard_high_rollers = "LEADERBOARD_HIGH_ROLLERS_ID";
    public const string achievement_coretastic = "ACHIEVEMENT_CORETASTIC_ID";
    public const string achievement_conqueror = "ACHIEVEMENT_CONQUEROR_ID";
}
