/*
 * Rotates and scales the shared radial's transform for the wheel while it is open, and holds
 * listed icons at fixed world rotations so they stay upright. The constructor records the stock
 * rotation and scale, and Dispose writes them back. Controller rotates its input directions by the
 * same start angle, so pointer angles line up with the turned wheel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valheim.UI;

namespace ForsakenPowerWheel
{
    /// <summary>Builds a modal-local wheel orientation and restores the singleton on close.</summary>
    internal sealed class Orientation : IDisposable
    {
        private readonly Transform _wheelTransform;
        private readonly Quaternion _originalWheelRotation;
        private readonly Dictionary<Transform, Quaternion> _iconRotations = new Dictionary<Transform, Quaternion>();
        private readonly Vector3 _originalWheelScale;
        private readonly Transform _centerIconTransform;
        private readonly Quaternion _originalCenterRotation;

        internal Orientation(RadialBase radial, float scale)
        {
            _wheelTransform = radial.transform;
            _originalWheelRotation = _wheelTransform.localRotation;
            _originalWheelScale = _wheelTransform.localScale;
            // The scale is limited to 0.25–1.5, and a NaN or infinite scale becomes 1. For
            // example, the 0.6 used for vanilla icons passes through unchanged.
            Scale = float.IsNaN(scale) || float.IsInfinity(scale) ? 1f : Mathf.Clamp(scale, 0.25f, 1.5f);
            _wheelTransform.localScale = _originalWheelScale * Scale;
            _centerIconTransform = RadialAccess.CenterIcon(RadialAccess.ElementInfo(radial)).transform;
            _originalCenterRotation = _centerIconTransform.localRotation;
            TrackIcon(_centerIconTransform);
            // The wheel is turned by −StartAngleDegrees, about −25.7° with seven powers, and
            // ToNativeDirection turns input by the same amount in the opposite direction.
            _wheelTransform.localRotation = _originalWheelRotation * Quaternion.Euler(0f, 0f, -StartAngleDegrees);
        }

        /// <summary>
        /// The rotation is measured back three segments from 180°. With the seven powers that gives
        /// 180 − 3 × 51.4 ≈ 25.7°.
        /// </summary>
        private static float StartAngleDegrees { get => 180f - 3f * (360f / PowerCatalog.Powers.Count); }

        internal float Scale { get; }

        /// <summary>Keeps Valheim's selection mathematics well away from the error at 0/360 degrees.</summary>
        internal static Vector2 ToNativeDirection(Vector2 direction)
        {
            return Quaternion.Euler(0f, 0f, StartAngleDegrees) * direction;
        }

        internal void TrackIcon(Transform iconTransform)
        {
            // Records the world rotation at the time of tracking. Add throws if the same transform
            // is tracked twice.
            _iconRotations.Add(iconTransform, iconTransform.rotation);
        }

        internal void KeepIconsUpright()
        {
            foreach (KeyValuePair<Transform, Quaternion> item in _iconRotations)
                if (item.Key) item.Key.rotation = item.Value;
        }

        public void Dispose()
        {
            // Restores only transforms that still exist, then forgets the tracked icons.
            if (_wheelTransform)
            {
                _wheelTransform.localRotation = _originalWheelRotation;
                _wheelTransform.localScale = _originalWheelScale;
            }
            if (_centerIconTransform) _centerIconTransform.localRotation = _originalCenterRotation;
            _iconRotations.Clear();
        }
    }
}
