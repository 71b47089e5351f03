namespace Assets
{
    /// <summary>
    /// A manager held by a child of GameManager; GameManager starts the required ones one after
    /// another by ascending priority and waits for each, then starts the others.
    /// </summary>
    public interface IManager
    {
        int Priority { get; }
        bool Initialized { get; }
        bool Required { get; }
        void BeginInit();
    }
}
