using System;
using UnityEngine;

namespace FigmaToUnityUiToolKit.Internal
{
    /// <summary>
    /// Ties a generated element, by its data-connector name, to the data it shows at runtime.
    /// </summary>
    [Serializable]
    public abstract class DataConnector
    {
        [SerializeField] private string _name;

        protected DataConnector(string name)
        {
            _name = name;
        }

        public string Name => _name;
    }

    /// <summary>
    /// One key in a source: a Localization table collection or an Addressables group.
    /// </summary>
    [Serializable]
    public class DataConnectorKey
    {
        [SerializeField] private string _source;
        [SerializeField] private string _key;

        public DataConnectorKey(string source, string key)
        {
            _source = source;
            _key = key;
        }
    }

    /// <summary>
    /// The text and the font (its mask) of a text layer, each a key in its own table collection.
    /// </summary>
    [Serializable]
    public class TextSetKeys
    {
        public DataConnectorKey text;
        public DataConnectorKey mask;
    }

    /// <summary>
    /// An image found under a key of a Localization asset table collection.
    /// </summary>
    [Serializable]
    public class DataConnector_CollectionKey : DataConnector
    {
        public DataConnectorKey selectedConnector;

        public DataConnector_CollectionKey(string name, string collection, string key) : base(name)
        {
            selectedConnector = new DataConnectorKey(collection, key);
        }
    }

    /// <summary>
    /// A text layer: its characters in a string table and its font in an asset table.
    /// </summary>
    [Serializable]
    public class DataConnector_TextSet : DataConnector
    {
        public TextSetKeys selectedConnector;

        public DataConnector_TextSet(string name, string textCollection, string textKey, string maskCollection, string maskKey) : base(name)
        {
            selectedConnector = new TextSetKeys
            {
                text = new DataConnectorKey(textCollection, textKey),
                mask = new DataConnectorKey(maskCollection, maskKey)
            };
        }
    }

    /// <summary>
    /// An image registered in an Addressables group under its address.
    /// </summary>
    [Serializable]
    public class DataConnector_AddressableAsset : DataConnector
    {
        public DataConnectorKey selectedConnector;

        public DataConnector_AddressableAsset(string name, string group, string key) : base(name)
        {
            selectedConnector = new DataConnectorKey(group, key);
        }
    }
}
