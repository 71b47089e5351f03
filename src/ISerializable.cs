namespace Assets
{
    /// <summary>
    /// A part of the player's save: written to and read from the save file in a fixed order, or
    /// filled with a new player's values.
    /// </summary>
    public interface ISerializable
    {
        void ReadFrom(FileSerializer ctx);
        void WriteTo(FileSerializer ctx);
        void LoadDefault();
    }
}
