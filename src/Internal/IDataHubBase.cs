namespace FigmaToUnityUiToolKit.Internal
{
    /// <summary>
    /// What the export fills: one data connector for each text and image layer it writes.
    /// </summary>
    public interface IDataHubBase
    {
        void AddConnector<T>(T connector) where T : DataConnector;
    }
}
