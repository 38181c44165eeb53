/*
 * Leaderboard scope: global, friends only, or mixed.
 */
namespace AlreNor.Services.MetaGame.Ranking
{
    public enum RANKS_TYPE
    {
        GLOBAL,
        FRIENDS,
        MIXED
    }
}
