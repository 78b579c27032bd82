/*
 * Four named constants numbered zero to three in order; WaitTimeout, being zero, is the default.
 */
namespace MinervaEntities
{
    public enum eToastWaitMode
    {
        WaitTimeout, WaitMouse, WaitInfinite, WaitNothing
    }
}
