/*
 * Marks the settled state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface ISettledState : IState
    {
    }
}
