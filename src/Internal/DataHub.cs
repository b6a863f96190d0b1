using System.Collections.Generic;
using UnityEngine;

namespace FigmaToUnityUiToolKit.Internal
{
    /// <summary>
    /// The asset an export writes beside its UXML: the data connectors of the generated elements.
    /// </summary>
    public class DataHub : ScriptableObject, IDataHubBase
    {
        [SerializeReference] private List<DataConnector> overlayManagementOptions = new List<DataConnector>();

        /// <summary>
        /// A connector of the same kind and name replaces the earlier one, so exporting again into
        /// the same DataHub keeps one connector per layer.
        /// </summary>
        public void AddConnector<T>(T connector) where T : DataConnector
        {
            overlayManagementOptions.RemoveAll(c => c.GetType() == connector.GetType() && c.Name == connector.Name);
            overlayManagementOptions.Add(connector);
        }
    }
}
