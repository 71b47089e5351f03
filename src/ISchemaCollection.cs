namespace Assets
{
    /// <summary>
    /// Saved progress kept per content entry; SyncWithSchema matches its entries to the content.
    /// </summary>
    public interface ISchemaCollection : ISerializable
    {
        void SyncWithSchema();
    }
}
