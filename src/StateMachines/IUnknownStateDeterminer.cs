/*
 * Answers whether the state machine should start in its unknown state.
 */
namespace PrisaDex.StateMachines
{
    public interface IUnknownStateDeterminer
    {
        bool ShouldStartInUnknownState { get; }
    }
}
