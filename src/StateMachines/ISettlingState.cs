/*
 * Marks the settling state and adds no members to IState.
 */
namespace PrisaDex.StateMachines
{
    public interface ISettlingState : IState
    {
    }
}
