/*
 * Marks the unknown state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface IUnknownState : IState
    {
    }
}
