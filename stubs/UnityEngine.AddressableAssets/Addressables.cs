// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): not Unity's code, written from the game's calls.
// A label is a folder: LoadAssetsAsync<T>(label) loads every asset of type T under Assets/<label>/ (and its
// subfolders, by file path) through Resources (JSON assets and prefabs, see Resources.cs). The loading runs on
// the main loop, so the handle completes in the next frame; a label without such assets fails, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetLabelReference
    {
        public string labelString;
        public override string ToString() => labelString;
    }

    public static class Addressables
    {
        /// <summary>key: a label string or an AssetLabelReference; callback (optional) is called for each asset loaded.</summary>
        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback = null)
        {
            // A string is taken only as a folder label. An asset address, which Unity also accepts
            // as a key, finds nothing here.
            var label = key is AssetLabelReference r ? r.labelString : key as string;
            return new AsyncOperationHandle<IList<T>>(() =>
            {
                var found = string.IsNullOrEmpty(label) ? null : Resources.LoadFolder(label, typeof(T));
                if (found == null || found.Count == 0)
                    throw new Exception($"InvalidKeyException: no asset of type {typeof(T).Name} under the label '{label}'");
                var list = found.Cast<T>().ToList();
                if (callback != null) foreach (var a in list) callback(a);
                return list;
            });
        }

        // Nothing is cached here: a released handle's assets stay as they are.
        public static void Release<T>(AsyncOperationHandle<T> handle) { }
    }
}
