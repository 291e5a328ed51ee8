// Stand-in for the Unity engine: Renderer and the renderer kinds the game and host use. Nothing is drawn.
// Bounds rule: a unit box (a SpriteRenderer: its sprite's size in world units, when the sprite has a size)
// scaled by the transform's lossyScale, rotated by its rotation and placed at its world position, as an
// axis-aligned box.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material _material;
        [NonSerialized] private bool _ownsMaterial;

        public bool enabled = true;
        public string sortingLayerName = "Default";

        public Material sharedMaterial
        {
            get => _material;
            set
            {
                _material = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>The renderer's own material: the first read copies the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial)
                {
                    _material = _material != null ? new Material(_material) { name = _material.name + " (Instance)" } : new Material();
                    _ownsMaterial = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _ownsMaterial = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var t = transform;
                var scale = t.lossyScale;
                var rotation = t.rotation;
                var extents = Vector3.zero;
                var half = local.size * 0.5f;
                // The world extents of a rotated box are the sums of its rotated half-axes, taken absolute.
                foreach (var axis in new[] { new Vector3(half.x * scale.x, 0, 0), new Vector3(0, half.y * scale.y, 0), new Vector3(0, 0, half.z * scale.z) })
                {
                    var r = rotation * axis;
                    extents += new Vector3(Math.Abs(r.x), Math.Abs(r.y), Math.Abs(r.z));
                }
                var center = t.position + rotation * new Vector3(local.center.x * scale.x, local.center.y * scale.y, local.center.z * scale.z);
                return new Bounds(center, extents * 2f);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override Bounds LocalBounds()
        {
            if (sprite == null || sprite.rect.width <= 0 || sprite.rect.height <= 0)
            {
                return base.LocalBounds();
            }
            var size = new Vector3(sprite.rect.width, sprite.rect.height, 0f) / sprite.pixelsPerUnit;
            // The pivot (normalized) is the transform's origin, so the box's centre sits off it.
            var center = new Vector3((0.5f - sprite.pivot.x / sprite.rect.width) * size.x, (0.5f - sprite.pivot.y / sprite.rect.height) * size.y, 0f);
            return new Bounds(center, size);
        }
    }
}
