/*
 * Supplies power icons, either each power's trophy sprite or PNGs embedded in the assembly for the
 * configured icon pack. Loaded sprites are cached by resource name and destroyed together with
 * their textures on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ForsakenPowerWheel
{
    /// <summary>Owns the optional replacement icon sprites and their texture lifetime.</summary>
    internal sealed class IconProvider : IDisposable
    {
        private readonly ModConfig _modConfig;
        private readonly Action<string> _logError;
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        internal IconProvider(ModConfig modConfig, Action<string> logError)
        {
            _modConfig = modConfig;
            _logError = logError;
        }

        internal Sprite GetIcon(PowerDefinition powerDefinition)
        {
            if (UsesVanillaIcons) return powerDefinition.TrophyIcon;
            // The resource name is built from the icon pack value and the power id, so each pack
            // and power pair is loaded and cached separately.
            string resourceName = "ForsakenPowerWheel.Icons." + _modConfig.IconPack.Value + "." + powerDefinition.Id + ".png";
            if (_sprites.TryGetValue(resourceName, out Sprite existing))
                return existing ? existing : powerDefinition.TrophyIcon;

            Texture2D texture = null;
            try
            {
                using (Stream stream = typeof(IconProvider).Assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) throw new InvalidOperationException("Missing embedded icon: " + resourceName);
                    using (MemoryStream memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        // LoadImage resizes the 2×2 placeholder to the PNG's size. Passing true
                        // marks the texture as no longer readable.
                        if (!texture.LoadImage(memory.ToArray(), true))
                            throw new InvalidOperationException("Invalid PNG: " + resourceName);
                        texture.filterMode = FilterMode.Bilinear;
                        texture.wrapMode = TextureWrapMode.Clamp;
                        Sprite sprite = Sprite.Create(texture,
                            new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                        _sprites.Add(resourceName, sprite);
                        return sprite;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the half-built texture is destroyed and a null is cached, so the
                // error is logged once per resource.
                if (texture) UnityEngine.Object.Destroy(texture);
                _sprites[resourceName] = null;
                _logError("Could not load trophy icon: " + ex);
                return powerDefinition.TrophyIcon;
            }
        }

        internal bool UsesVanillaIcons { get => _modConfig.IconPack.Value == IconPack.Original; }

        public void Dispose()
        {
            foreach (Sprite sprite in _sprites.Values)
            {
                if (!sprite) continue;
                // Each sprite's texture was created in GetIcon, so both are destroyed here.
                UnityEngine.Object.Destroy(sprite.texture);
                UnityEngine.Object.Destroy(sprite);
            }
            _sprites.Clear();
        }
    }
}
