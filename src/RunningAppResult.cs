/*
 * Two outcomes a result can take: completed or cancelled.
 */
namespace SetupPagesLib
{
    public enum RunningAppResult
    {
        COMPLETED,
        CANCELLED
    }
}
