/*
 * Poolable stage background holding a renderer and a set of parallax layers; when pooled, each
 * layer is reset with 0, and the editor Reset callback fills both fields from child components.
 */
using System.Collections.Generic;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Visuals
{
    public class StageBackground : SimplePoolable
    {
        [UsedImplicitly, SerializeField] 
        private Renderer _renderer;
        
        [UsedImplicitly, SerializeField] 
        private List<ParallaxBackground> _parallaxBackgrounds;
        
        public Renderer Renderer => _renderer;

        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);

            foreach (var parallaxBackground in _parallaxBackgrounds)
            {
                parallaxBackground.Reset(0F);
            }
        }

        /// <summary>
        /// Unity calls this in the editor when the component is added or reset, not at runtime.
        /// </summary>
        private void Reset()
        {
            _renderer = GetComponentInChildren<Renderer>();
            _parallaxBackgrounds = GetComponentList<ParallaxBackground>();
        }
    }
}
