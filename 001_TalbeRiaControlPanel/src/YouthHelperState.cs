/*
 * A two-value state: Ready is zero and the default, and LimitReached is one.
 */
namespace TalbeRia.ControlPanel;

public enum YouthHelperState
{
    Ready,
    LimitReached,
}
