/*
 * Places a passenger of a configured type and colour at this object's spot for the end
 * celebration. Setup resolves the type and colour by id from ContentManager. It then asks the
 * current stage for the visuals of that type, spawns their prefab as a child of this object, and
 * passes the colour profile and audio group to the spawned IPassengerVisual. In the editor,
 * OnDrawGizmos previews the placement with a mesh and a sphere tinted in the chosen colour.
 */
using System;
using System.Linq;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace Valdaro.Visuals
{
    public class CelebrationPassenger : FoxBase
    {
        [PassengerColorId]
        [UsedImplicitly]
        [SerializeField] private string _color;

        [PassengerTypeId]
        [UsedImplicitly]
        [SerializeField] private string _type;

        [UsedImplicitly]
        [SerializeField] private Mesh _passengerMesh;

        public string Color => _color;
        public string Type => _type;

        public void Setup(AudioMixerGroup endSectionGroup)
        {
            var gameManager = this.GetGameManager();
            // First throws if no type or colour has a matching id, and these two lookups sit
            // outside the try block.
            PassengerType passengerType = ContentManager.Passengers.PassengerTypes.First(c=> c.Id == _type);
            PassengerProfile profile = ContentManager.Passengers.PassengerColors.First(c=>c.Id == _color);

            PassengerVisuals visuals;
            try
            {
                visuals = gameManager.Session.CurrentStage.Stage.GetVisualsForType(passengerType.Id);
            }
            catch (Exception e)
            {
                Debug.LogError("No passenger of type " + passengerType.Id + " was found in the current stage. " + e.Message);
                // If the stage has no visuals for this type, only an error is logged and nothing
                // is spawned.
                return;
            }
            
            GameObject passengerPrefab = visuals.Prefab;
            GameObject instantiatedPassenger = Object.Instantiate(passengerPrefab, transform.position, Quaternion.identity);
            // Parenting makes the spawned passenger move with this object and be destroyed along
            // with it.
            instantiatedPassenger.transform.parent = transform;
            IPassengerVisual visual = GetInterface<IPassengerVisual>(instantiatedPassenger.transform);
            visual.SetupForCelebration(gameManager.StageSession, profile, endSectionGroup);
        }

#pragma warning disable 162
        [UsedImplicitly]
        private void OnDrawGizmos()
        {
            // The preview is drawn only in edit mode, since a real passenger is spawned at
            // runtime.
            if (Application.isPlaying)
            {
                return;
            }
            Gizmos.DrawMesh(_passengerMesh, Position, Quaternion.LookRotation(Vector3.up), new Vector3(3.984912f, 3.984912f, 3.984912f));
            var passengerProfile = ContentManager.Passengers.PassengerColors.First(c => c.Id == _color);
            Gizmos.color = passengerProfile.BaseColor;
            Gizmos.DrawSphere(new Vector3(transform.position.x, transform.position.y + 1.35f, transform.position.z), 0.075f);
        }
#pragma warning restore 162
    }
}
