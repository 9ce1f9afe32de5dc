/*
 * Lists the modes a tween can play in: Once, Loop and PingPong.
 */
namespace Tweener
{
    public enum TweenerPlayType
    {
        Once,
        Loop,
        PingPong
    }
}
