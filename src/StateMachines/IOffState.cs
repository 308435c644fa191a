/*
 * Marks the state machine's off state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface IOffState : IState
    {
    }
}
