/*
 * States of a power-up; Inactive is zero, the default value.
 */
namespace Carbon.Simulation
{
    public enum PowerUpState
    {
        Inactive = 0,
        Countdown,
        Closed,
        Open,
    }
}
