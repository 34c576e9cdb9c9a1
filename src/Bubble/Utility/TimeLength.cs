/*
 * Four ordered duration categories, from Min to Long.
 */
namespace Bubble.Utility
{
    public enum TimeLength
    {
        Min,
        Short,
        Normal,
        Long
    }
}
