/*
 * Passes every descendant transform of this object, excluding its own transform, to the inherited
 * scroller as simple items, and logs the name of each new item it reports.
 */
using System.Linq;
using UnityEngine;

namespace Valdaro.UI {
	public class TransformScroller : ItemScroller<SimpleScrollItem> {
		[JetBrains.Annotations.UsedImplicitly]
		private void Start() {
			var items = GetComponentsInChildren<Transform>().Where(t => t != transform)
				.Select(t => new SimpleScrollItem(t));
			this.Setup(items, null, (i) => {
				Debug.Log("New item: " + i.Transform.name);
			});
		}
	}
}
