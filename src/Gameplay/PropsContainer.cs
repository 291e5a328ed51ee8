using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Gameplay {
    
    /// <summary>
    ///     This class stores all props that can be shown on one side of the platform
    /// </summary>
    [Serializable]
    class PropsContainer {
        /// <summary>
        ///     Name of the root object for this container
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private string _rootName;

        /// <summary>
        ///     All objects that will be always activated when this container is activated
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private GameObject _root;


        /// <summary>
        ///     An object father for all mandatory props
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private GameObject _mandatory;

        /// <summary>
        ///     All container objects containing random props that will be activated when
        ///     this container is shown
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private List<GameObjectArray> _randomObjects;

        public string RootName => _rootName;

        /// <summary>
        ///     Number of random objects that can be shown.
        /// </summary>
        public int RandomObjectCount => _randomObjects.Sum(obj => obj.Length);

        /// <summary>
        ///     Is this container currently shown?
        /// </summary>
        public bool IsShown { get; private set; }

        /// <summary>
        ///     Objects that are currently shown, so we can hide them later all at once
        /// </summary>
        private List<GameObject> _activatedObjects;

        /// <summary>
        /// Created lazily because Unity serialization does not run field initializers for this
        /// non-serialized list.
        /// </summary>
        private List<GameObject> ActivatedObjects => _activatedObjects ?? (_activatedObjects = new List<GameObject>());

        /// <summary>
        ///     Show this container
        /// </summary>
        public void Show() {
            // The root is enabled first so activated children actually become visible in the
            // hierarchy.
            _root.SetActive(true);
            foreach (GameObjectArray obj in _randomObjects) {
                if (obj.Length > 0) {
                    // One prop per slot is chosen uniformly; the upper bound of Range with ints is
                    // exclusive.
                    GameObject selectedObj = obj.gameObjects.ElementAt(UnityEngine.Random.Range(0, obj.Length));
                    if (selectedObj != null) {
                        Activate(selectedObj);
                    } else {
                        Debug.LogWarning("No props");
                    }
                }
            }

            // The mandatory group is optional.
            if (_mandatory != null) {
                Activate(_mandatory);
            }

            IsShown = true;
        }

        /// <summary>
        ///     Store objects that we obtained through the editor script
        /// </summary>
        /// <param name="objects"></param>
        public void StoreObjects(GameObject root, List<GameObjectArray> objects, GameObject mandatory) {
            // The list is stored by reference, not copied.
            _randomObjects = objects;
            _mandatory = mandatory;
            _root = root;
        }

        public void Hide() {
            // Only objects activated by Show are switched off; props hidden by other means keep
            // their state.
            _root.SetActive(false);
            foreach (GameObject obj in ActivatedObjects) {
                obj.SetActive(false);
            }

            // Cleared so a later Show does not hide objects from an earlier round twice.
            ActivatedObjects.Clear();
            IsShown = false;
        }

        /// <summary>
        /// Deactivates every candidate prop, not just activated ones, so the prefab is saved in a
        /// clean state.
        /// </summary>
        public void HideInEditor() {
            foreach (GameObjectArray arr in _randomObjects) {
                foreach (GameObject go in arr.gameObjects) {
                    go.SetActive(false);
                }
            }

            if (_mandatory != null) {
                _mandatory.SetActive(false);
            }
            _root.SetActive(false);
        }

        public void FillLeafContainers() {
            void FillLeafContainerForGameObject(GameObject go) {
                // includeInactive is needed because props are disabled in the saved prefab.
                foreach (LeafPropsContainer container in go.GetComponentsInChildren<LeafPropsContainer>(includeInactive: true)) {
                    container.FillContainer();
                }
            }

            if (_mandatory != null) {
                FillLeafContainerForGameObject(_mandatory);
            }
            foreach (GameObjectArray arr in _randomObjects) {
                foreach (GameObject go in arr.gameObjects) {
                    FillLeafContainerForGameObject(go);
                }
            }
        }

        private void Activate(GameObject obj) {
            ActivatedObjects.Add(obj);
            obj.SetActive(true);

            // Only direct children are checked; enumerating a Transform yields only direct
            // children, so this test always passes.
            foreach (Transform child in obj.transform) {
                if (child.parent == obj.transform) {
                    var leafContainer = child.GetComponent<LeafPropsContainer>();
                    if (leafContainer != null) {
                        leafContainer.Show();
                    }
                }
            }
        }

        /// <summary>
        ///     Create container with given root name.
        ///     Root name should be the name of the object that stores the container
        /// </summary>
        /// <param name="rootName"></param>
        /// <returns></returns>
        public static PropsContainer Create(string rootName) {
            // Only the name is set; the other fields stay empty until StoreObjects runs from
            // Reset.
            PropsContainer container = new PropsContainer {
                _rootName = rootName
            };
            return container;
        }

        /// <summary>
        ///     Serializable array of game objects
        /// </summary>
        [Serializable]
        public class GameObjectArray {
            public GameObject[] gameObjects;

            /// <summary>
            /// Throws if gameObjects was never assigned.
            /// </summary>
            public int Length => gameObjects.Length;
        }
    }
}
