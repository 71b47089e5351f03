/*
 * Menu screen manager with no behavior beyond ScreenManager.
 */
namespace Assets
{
    public sealed class MenuManager : ScreenManager
    {
    }
}
