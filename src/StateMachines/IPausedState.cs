/*
 * Marks the paused state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface IPausedState : IState
    {
    }
}
