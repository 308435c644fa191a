/*
 * Marks the ramping state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface IRampingState : IState
    {
    }
}
