/*
 * The states a task can be in; Queued is the default value.
 */
namespace Octopus.Core.Model
{
    public enum TaskState
    {
        Queued,
        Executing,
        Cancelling,
        Canceled,
        Failed,
        TimedOut,
        Success
    }
}
