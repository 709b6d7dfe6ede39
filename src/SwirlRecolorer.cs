/*
 * The component on each portal that shows the color stored in its ZDO. A palette color tints the
 * swirl particles and the glow light, and the flame with the color times FlameBrightness. A pack
 * name mixes the pack's colors: each layer takes its own slice of 3 colors, each sparkle a random
 * color of its slice, and the flame and glow slide through every pack color. An empty or unknown
 * name puts back the colors the portal had before it was first recolored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ColoredPortals
{
    internal sealed class SwirlRecolorer : MonoBehaviour
    {
        /// <summary>
        /// How long the flame and the glow take to slide from one pack color to the next.
        /// </summary>
        private const float SecondsPerPackColor = 1.5f;

        private const int SliceSize = 3;

        private const int SparklesLayer = 0;
        private const int FlameLayer = 1;
        private const int SmokeLayer = 2;

        private readonly Dictionary<ParticleSystem, MinMaxGradient> _vanillaParticles =
            new Dictionary<ParticleSystem, MinMaxGradient>();

        private readonly Dictionary<Light, Color> _vanillaLights = new Dictionary<Light, Color>();

        private ZNetView _view;
        private string _appliedName;
        private IReadOnlyDictionary<string, Color> _appliedPalette;
        private Color[] _mixedColors;

        private void Awake()
        {
            _view = GetComponent<ZNetView>();
        }

        private void Update()
        {
            var zdo = OwnZdo();
            if (zdo == null)
            {
                return;
            }

            // A rebuilt palette comes as a new dictionary, so a changed Palette or Pack setting is
            // seen here as well as a new name.
            if (PortalColorStore.Read(zdo) != _appliedName || ModConfig.PaletteColors != _appliedPalette)
            {
                ForceRefresh();
            }

            if (_mixedColors != null)
            {
                SlideFlameAndGlow();
            }
        }

        /// <summary>
        /// Shows the color stored in the portal's ZDO now.
        /// </summary>
        internal void ForceRefresh()
        {
            var zdo = OwnZdo();
            if (zdo == null)
            {
                return;
            }

            if (_appliedName == null)
            {
                SaveVanillaColors();
            }

            _appliedName = PortalColorStore.Read(zdo);
            _appliedPalette = ModConfig.PaletteColors;
            _mixedColors = null;

            Color color;
            Color[] packColors;
            if (ModConfig.PaletteColors.TryGetValue(_appliedName, out color))
            {
                ApplySingle(color);
            }
            else if (ModConfig.TryGetPackColors(_appliedName, out packColors))
            {
                _mixedColors = packColors;
                ApplyMixed();
            }
            else
            {
                RestoreVanillaColors();
            }
        }

        /// <summary>
        /// The portal's ZDO, or null when there is none or another mod manages the portal.
        /// </summary>
        private ZDO OwnZdo()
        {
            var zdo = _view != null && _view.IsValid() ? _view.GetZDO() : null;
            return zdo == null || PortalColorStore.IsManagedByOtherMod(zdo) ? null : zdo;
        }

        private void SaveVanillaColors()
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>())
            {
                _vanillaParticles[system] = system.main.startColor;
            }

            foreach (var glow in GetComponentsInChildren<Light>())
            {
                _vanillaLights[glow] = glow.color;
            }
        }

        private void RestoreVanillaColors()
        {
            foreach (var saved in _vanillaParticles)
            {
                var main = saved.Key.main;
                main.startColor = saved.Value;
            }

            foreach (var saved in _vanillaLights)
            {
                saved.Key.color = saved.Value;
            }
        }

        private void ApplySingle(Color color)
        {
            foreach (var system in _vanillaParticles.Keys)
            {
                var main = system.main;
                main.startColor = LayerOf(system) == FlameLayer ? color * ModConfig.FlameBrightness : color;
            }

            foreach (var glow in _vanillaLights.Keys)
            {
                glow.color = color;
            }
        }

        private void ApplyMixed()
        {
            foreach (var system in _vanillaParticles.Keys)
            {
                int layer = LayerOf(system);
                if (layer == FlameLayer)
                {
                    continue;
                }

                // Random between the keys of the slice, so most sparkles blend two neighbours.
                var slice = Enumerable.Range(0, SliceSize)
                    .Select(index => new GradientColorKey(
                        _mixedColors[(SliceStart(layer) + index) % _mixedColors.Length],
                        index / (float)(SliceSize - 1)))
                    .ToArray();

                var gradient = new Gradient();
                gradient.SetKeys(slice, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });

                var main = system.main;
                main.startColor = new MinMaxGradient(gradient) { mode = ParticleSystemGradientMode.RandomColor };
            }

            SlideFlameAndGlow();
        }

        private void SlideFlameAndGlow()
        {
            int count = _mixedColors.Length;
            float position = Time.time / SecondsPerPackColor;
            int step = (int)Math.Floor(position);
            int from = (SliceStart(FlameLayer) + step) % count;
            var color = Color.Lerp(_mixedColors[from], _mixedColors[(from + 1) % count], position - step);

            foreach (var system in _vanillaParticles.Keys.Where(system => LayerOf(system) == FlameLayer))
            {
                var main = system.main;
                main.startColor = color * ModConfig.FlameBrightness;
            }

            foreach (var glow in _vanillaLights.Keys)
            {
                glow.color = color;
            }
        }

        /// <summary>
        /// The first pack color of a layer's slice; the layers start a third of the pack apart.
        /// </summary>
        private int SliceStart(int layer)
        {
            return layer * Math.Max(1, _mixedColors.Length / SliceSize) % _mixedColors.Length;
        }

        private static int LayerOf(ParticleSystem system)
        {
            var name = system.name.ToLowerInvariant();
            if (name.Contains("flame"))
            {
                return FlameLayer;
            }

            return name.Contains("smoke") ? SmokeLayer : SparklesLayer;
        }
    }
}
