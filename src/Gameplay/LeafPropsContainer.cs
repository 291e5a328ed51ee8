/*
 * Gathers child groups of props into a serialized PropsContainer and shows them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 0649

namespace Valdaro.Gameplay
{
	public class LeafPropsContainer : MonoBehaviour
	{
		[SerializeField]
		private PropsContainer _props = PropsContainer.Create("LeafPropsContainer");

		public void Show()
		{
			if(!Application.isPlaying)
				_props.HideInEditor();
			
			_props.Show();
		}

		/// <summary>
		/// Each direct child whose name starts with "Random" becomes one array of its own children;
		/// a child named "Mandatory" must exist, or Find returns null and the call throws.
		/// </summary>
		public void FillContainer()
		{
			var list = new List<PropsContainer.GameObjectArray>();
			foreach (Transform group in transform)
			{
				if (group.name.StartsWith("Random"))
				{
					list.Add(
						new PropsContainer.GameObjectArray
						{
							gameObjects = group.Cast<Transform>()
								.Select((child) => child.gameObject).ToArray()
						});
				}
			}

			_props.StoreObjects(gameObject, list, transform.Find("Mandatory").gameObject);
			_props.Hide();
			_props.HideInEditor();
		}
	}
}
