/*
 * Sizes wheel icon images, optionally at their sprite's own pixel size fitted into the slot. It
 * records each rect's first sizeDelta so every Apply starts from that value and Dispose restores
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ForsakenPowerWheel
{
    /// <summary>Temporarily restores native-size padded trophies on Valheim's fixed wheel.</summary>
    internal sealed class IconLayout : IDisposable
    {
        private readonly Dictionary<RectTransform, Vector2> _originalSizes = new Dictionary<RectTransform, Vector2>();

        internal void Apply(UnityEngine.UI.Image image, bool useOriginalSize, float wheelScale, float iconScale = 1f)
        {
            image.preserveAspect = true;
            RectTransform rect = image.rectTransform;
            if (!_originalSizes.ContainsKey(rect)) _originalSizes.Add(rect, rect.sizeDelta);
            // Resetting to the recorded size first keeps repeated Apply calls each frame from
            // compounding.
            rect.sizeDelta = _originalSizes[rect];

            Vector2 size = rect.rect.size;
            if (useOriginalSize && image.sprite)
            {
                Vector2 art = image.sprite.rect.size;
                // Art is only shrunk, never enlarged. For example, 200×100 art in a 100×100 slot
                // gives a fit of 0.5 and a size of 100×50, while 64×64 art stays 64×64.
                float fit = Mathf.Min(1f, Mathf.Min(size.x / art.x, size.y / art.y));
                size = art * fit;
            }

            // Icon scale is visual emphasis only. The outer compensation
            // keeps center text, hitboxes, and hover math at stock scale.
            float clampedIconScale = float.IsNaN(iconScale) || float.IsInfinity(iconScale) ? 1f : Mathf.Clamp(iconScale, 0.5f, 3f);
            // Dividing by wheelScale cancels the wheel's shrink. For example, a centre iconScale
            // of 1.5 on a 0.6 wheel gives 2.5, which appears as 1.5 on screen.
            float compensation = clampedIconScale / wheelScale;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x * compensation);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y * compensation);
        }

        public void Dispose()
        {
            foreach (KeyValuePair<RectTransform, Vector2> item in _originalSizes)
                if (item.Key) item.Key.sizeDelta = item.Value;
            _originalSizes.Clear();
        }
    }
}
