namespace SyroNix.Extensions
{
    /// <summary>
    /// Компонента отложенного выполнения событий
    /// </summary>
    public class DelayedEvent
    {
    }
}
