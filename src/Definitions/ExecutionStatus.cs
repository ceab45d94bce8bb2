/*
 * Names four execution states; IDLE has value 0, so it is the default.
 */
namespace GlassHopper.Definitions
{
    public enum ExecutionStatus
    {
        IDLE,
        RUNNING,
        WAITING,
        READY,
    }
}
