/*
 * Status values that SelectLevel stores for each level index.
 */
namespace Bubble.Level
{
    public enum LevelStatus
    {
        None,
        Unlock,
        Locked,
        Passed,
        Success,
    }
}
