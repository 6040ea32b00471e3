
/*
 * Screen lifecycle stages: transitioning on, active, transitioning off, hidden.
 */
namespace ProjectX.ScreenManagment
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
