using System.Collections.Generic;
using System.Linq;
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Gameplay {
    /// <summary>
    ///     This component is responsible for showing props on the platform
    /// </summary>
    public class PlatformProps : PoolableFoxBase {
        /// <summary>
        ///     List of all containers, so we can fill them all
        /// </summary>
        [SerializeField]
        private PropsContainer[] _allContainers;

        /// <summary>
        ///     Container with props that will always show on a platform
        ///     no matter which direction it's going to.
        /// </summary>
        [SerializeField]
        private PropsContainer _targetOnlyProps = PropsContainer.Create(DecoOnlyTarget);

        /// <summary>
        ///     Container for props that will only show on left side of the platform
        /// </summary>
        [SerializeField]
        private PropsContainer _leftOnlyProps = PropsContainer.Create(DecoOnlyLeft);

        /// <summary>
        ///     Container for props that will only show on right side of the platform
        /// </summary>
        [SerializeField]
        private PropsContainer _rightOnlyProps = PropsContainer.Create(DecoOnlyRight);

        /// <summary>
        ///     Container for props that can show both on left and right of the plaftorm
        /// </summary>
        [SerializeField]
        private PropsContainer _leftAndRightProps = PropsContainer.Create(DecoLeftAndRight);

        /// <summary>
        ///     Container that will currently be shown
        /// </summary>
        private PropsContainer _containerToShow;

        /// <summary>
        ///     We need to store local position, because this object is parented in the prefab's hirearchy,
        ///     unlike other objects on the platform.
        ///     Position is lost when pooling, so we restore it here
        /// </summary>
        private Vector3 _localPosition;

        /// <summary>
        ///     Name of the container
        /// </summary>
        private const string DecoOnlyLeft = "DecoOnlyLeft",
            DecoOnlyRight = "DecoOnlyRight",
            DecoOnlyTarget = "DecoOnlyTarget",
            DecoLeftAndRight = "DecoLeftAndRight";

        /// <summary>
        /// Stores the local position before reparenting to the pool root, because reparenting keeps
        /// world position and the offset inside the prefab would otherwise be lost.
        /// </summary>
        public override void PoolNow(Transform poolRoot) {
            base.PoolNow(poolRoot);

            _localPosition = transform.localPosition;
            transform.parent = poolRoot;
            gameObject.SetActive(false);

            // Target props are shown only after SetAsTarget, so they are hidden only when that
            // flag is set.
            if (_targetOnlyProps.IsShown) {
                _targetOnlyProps.Hide();
            }

            // Assumes Build ran at least once; _containerToShow is null until then and this call
            // would throw.
            _containerToShow.Hide();
        }

        public override void ResumePooledObject() {
            base.ResumePooledObject();
            gameObject.SetActive(true);
            // Restores the offset saved in PoolNow; the caller is expected to have reparented the
            // object under its platform first.
            transform.localPosition = _localPosition;
        }

        /// <summary>
        ///     Build the props based on which direction the elevator is going
        /// </summary>
        /// <param name="isLeft">Is the elevator going to left channel?</param>
        public void Build(bool isLeft) {
            // In edit mode every container is forced fully inactive first, so leftovers from
            // earlier editor previews do not stay visible.
            if (!Application.isPlaying) {
                foreach (PropsContainer container in _allContainers) {
                    container.HideInEditor();
                }
            }


            // Build always clears the target props; SetAsTarget must be called after Build for the
            // target floor.
            _targetOnlyProps.Hide();
            List<PropsContainer> possibleContainers = new List<PropsContainer>{
            _leftAndRightProps,
            isLeft ? _leftOnlyProps : _rightOnlyProps
        };
            // Weighted by the number of random slots, so a container with 3 slots is picked three
            // times as often as one with 1. If both weigh zero, the helper returns null and Show
            // throws.
            _containerToShow = possibleContainers.GetRandomElementByWeight(container => container.RandomObjectCount);
            _containerToShow.Show();
        }

        /// <summary>
        /// Called by Unity when the component is reset in the inspector; this rebuilds every
        /// container from the child hierarchy.
        /// </summary>
        [UsedImplicitly]
        public void Reset() {
            _allContainers = new[] {_targetOnlyProps, _leftOnlyProps, _rightOnlyProps, _leftAndRightProps};
            foreach (PropsContainer container in _allContainers) {
                FillContainer(container);
                container.FillLeafContainers();
                container.HideInEditor();
            }
        }

        private void FillContainer(PropsContainer container) {
            // Expects a child named exactly after RootName, holding a child named "Mandatory";
            // otherwise Find returns null and this throws.
            Transform root = transform.Find(container.RootName).transform;
            List<PropsContainer.GameObjectArray> randomObjecs = new List<PropsContainer.GameObjectArray>();
            foreach (Transform child in root) {
                // Only children whose names start with "Random" become slot groups; each of their
                // direct children is one candidate prop.
                if (child.name.StartsWith("Random")) {
                    randomObjecs.Add(new PropsContainer.GameObjectArray {
                        gameObjects = child.Cast<Transform>().Select(item => item.gameObject).ToArray()
                    });
                }
            }

            container.StoreObjects(root.gameObject, randomObjecs, root.Find("Mandatory").gameObject);
            container.Hide();
        }

        public void SetAsTarget() {
            _targetOnlyProps.Show();
        }
    }
}
