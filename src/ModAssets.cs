/*
 * Loads AssetBundles and icon sprites from resources embedded in a plugin assembly and caches each
 * one by file name. Bundle and Icon check their cache first. Otherwise they read the resource
 * bytes through Read, using the file name with a type prefix. FirstPrefab and FirstAsset both go
 * through Bundle. A cached null or destroyed entry counts as a miss, so a failed load is retried
 * on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Chargement des ressources de mod livrées dans l'assembly.
    ///
    /// Les bundles (préfixe « LycansBundle. ») et les icônes (préfixe
    /// « LycansIcon. ») sont inclus comme ressources embarquées : pas de
    /// dossier annexe.
    /// </summary>
    public static class ModAssets
    {
        /// <summary>
        /// Keyed by file name only. Two assemblies embedding the same file name get whichever entry
        /// was loaded first.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> Bundles = new Dictionary<string, AssetBundle>();
        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

        public static AssetBundle Bundle(Assembly assembly, string fileName)
        {
            AssetBundle bundle;
            if (Bundles.TryGetValue(fileName, out bundle) && bundle != null)
            {
                return bundle;
            }

            // The full resource name is the prefix plus fileName, for example "LycansBundle."
            // followed by the file name.
            var data = Read(assembly, "LycansBundle." + fileName);
            if (data == null)
            {
                return null;
            }

            bundle = AssetBundle.LoadFromMemory(data);
            // Un bundle déjà chargé sous le même nom refuse un second load :
            // on reprend celui qui est en mémoire.
            if (bundle == null)
            {
                foreach (var loaded in AssetBundle.GetAllLoadedAssetBundles())
                {
                    // Compares the bundle's name with the file name without its extension,
                    // ignoring case. Example: "Props.bundle" matches a loaded bundle named
                    // "props". If several match, the last one found wins.
                    if (loaded != null && string.Equals(loaded.name,
                        Path.GetFileNameWithoutExtension(fileName), StringComparison.OrdinalIgnoreCase))
                    {
                        bundle = loaded;
                    }
                }
            }

            if (bundle == null)
            {
                Log.Warning("[ModAssets] Bundle illisible : " + fileName);
            }

            // A null result is stored too. The lookup above treats it as a miss, so the next call
            // tries again.
            Bundles[fileName] = bundle;
            return bundle;
        }

        public static GameObject FirstPrefab(Assembly assembly, string fileName)
        {
            var bundle = Bundle(assembly, fileName);
            // Returns the first GameObject in the array LoadAllAssets gives back, or null when the
            // bundle or the array is missing or empty.
            var all = bundle != null ? bundle.LoadAllAssets<GameObject>() : null;
            return all != null && all.Length > 0 ? all[0] : null;
        }

        public static T FirstAsset<T>(Assembly assembly, string fileName) where T : UnityEngine.Object
        {
            var bundle = Bundle(assembly, fileName);
            var all = bundle != null ? bundle.LoadAllAssets<T>() : null;
            if (all == null || all.Length == 0)
            {
                Log.Warning("[ModAssets] Aucun " + typeof(T).Name + " dans " + fileName);
                return null;
            }

            return all[0];
        }

        public static Sprite Icon(Assembly assembly, string fileName)
        {
            Sprite sprite;
            if (Icons.TryGetValue(fileName, out sprite) && sprite != null)
            {
                return sprite;
            }

            var data = Read(assembly, "LycansIcon." + fileName);
            if (data == null)
            {
                return null;
            }

            // The 2×2 size is only a starting size. LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(data))
            {
                Log.Warning("[ModAssets] Icône illisible : " + fileName);
                return null;
            }

            // The sprite covers the whole texture, with its pivot at the centre.
            sprite = Sprite.Create(texture,
                new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            Icons[fileName] = sprite;
            return sprite;
        }

        private static byte[] Read(Assembly assembly, string resource)
        {
            // A null stream means no embedded resource has exactly this name.
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    Log.Warning("[ModAssets] Ressource absente de la DLL : " + resource);
                    return null;
                }

                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
