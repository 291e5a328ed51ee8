/*
 * Feeds the serialized pickup list to the generic content library base, typed with
 * PickupConstants.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	public class PickUpLibrary : Fox.Helpers.GenericContentLibrary<Pickup, PickupConstants>
	{
		[UsedImplicitly,SerializeField]
		private List<Pickup> _pickups;

		protected override List<Pickup> Contents
		{
			get
			{
				return _pickups;
			}
		}
	}
}
