/// <summary>
/// Shared match-3 settings: grid step and scale, movement thresholds, win increases and asset paths
/// for task prefabs and particles. CELL_SIZE and CELL_SIZE_COEF are static fields, not constants,
/// so they can be changed at runtime. Cells, arrows and block sprites read them whenever they lay
/// themselves out.
/// </summary>
public static class Match3_ConstContainer
{
    /// <summary>
    /// One grid step in local units; a cell in column x sits at x * CELL_SIZE.
    /// </summary>
    public static int CELL_SIZE = 70;

    /// <summary>
    /// Size multiplier for arrows and block sprites; at exactly 1, block sprites are not rescaled.
    /// </summary>
    public static float CELL_SIZE_COEF = 1;

    public const int PIXELS_COUNT_FOR_MOVING_STANDALONE = 10;
    public const int PIXELS_COUNT_FOR_MOVING_MOBILE = 30;

    public const float NEED_FOR_FOOD_INCREASE_FOR_WIN = 0.5f;
    public const float NEED_FOR_HEALTH_INCREASE_FOR_WIN = 0.25f;
    public const float NEED_FOR_SMILE_INCREASE_FOR_WIN = 0.35f;

    public const string PREFAB_TASK_ITEM = "Match3/Prefabs/TaskItemStep";
    public const string PREFAB_TASK_SCORE = "Match3/Prefabs/TaskScoreStep";
    public const string PREFAB_TASK_CELL_BLOCK = "Match3/Prefabs/TaskCellBlockStep";

    public const string PARTICLE_LINEDESTROYER_PATH = "Particles/Prefabs/Match3_ElectricityBoltTexture";
    public const string PARTICLE_STARS_PATH = "Particles/Prefabs/Match3_Stars";
    public const string PARTICLE_BUBBLE_PATH = "Particles/Prefabs/Match3_Bubble";
    public const string PARTICLE_FIREWORK_PATH = "Particles/Prefabs/Match3_Firework";
    public const string PARTICLE_SCORE20_PATH = "Particles/Prefabs/Match3_Score20";
    public const string PARTICLE_SCORE50_PATH = "Particles/Prefabs/Match3_Score50";
    public const string PARTICLE_SCORE100_PATH = "Particles/Prefabs/Match3_Score100";
}
