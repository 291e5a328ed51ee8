/*
 * Each frame, turns the sprite to the game camera's rotation so it lies parallel to the view plane
 * rather than pointing at the camera position.
 */
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.UI {
    [RequireComponent( typeof( SpriteRenderer))]
    public class CameraFacingBillboard : MonoBehaviour {
        public Camera m_Camera;

        private void Awake () {
            m_Camera = this.GetGameManager().GameCamera.Camera;
        }

        void Update () {
            transform.LookAt( transform.position + m_Camera.transform.rotation * Vector3.forward,
                m_Camera.transform.rotation * Vector3.up);
        }
    }
}
