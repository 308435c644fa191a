/*
 * Marks the waiting state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface IWaitingState : IState
    {
    }
}
