namespace PluginInterface
{
    /// <summary>
    /// A back-end that keeps named files in a storage shared between computers.
    /// </summary>
    public interface ISyncPlugin
    {
        /// <summary>
        /// Takes the plug-in's parameter string, for example a folder; throws when it can't be used.
        /// </summary>
        void Init(string parameters);

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        byte[] Read(string fileName);

        void Write(string fileName, byte[] buffer);

        void Delete(string fileName);

        /// <summary>
        /// Ends a sync session.
        /// </summary>
        void Final();

        string GetName();

        string GetDescription();
    }
}
