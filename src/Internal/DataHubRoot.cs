using UnityEngine;
using UnityEngine.UIElements;

namespace FigmaToUnityUiToolKit.Internal
{
    /// <summary>
    /// Sits on the scene's UI root and holds the exported UXML with the DataHub that feeds it.
    /// </summary>
    public class DataHubRoot : MonoBehaviour
    {
        [SerializeField] private DataHub _dataHub;
        [SerializeField] private VisualTreeAsset _uxml;

        /// <summary>
        /// Null for both clears the root when an export is cancelled.
        /// </summary>
        public void SetDataHub(DataHub dataHub, VisualTreeAsset uxml)
        {
            _dataHub = dataHub;
            _uxml = uxml;
        }
    }
}
