/*
 * Serialized description of one passenger kind: its id, weight, width, whether it will exit
 * anywhere, and the colour ids it may have. The constants hold known type id strings, and
 * CanBeOfColor checks whether a colour profile's id is in the allowed list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PassengerType : IPassengerType
	{
		public const string Normal = "Normal";
		public const string Heavy = "Heavy";
		public const string Large = "Large";
		public const string Confused = "Confused";

		#region Data
		[UsedImplicitly,SerializeField]
		private string _id;

		[UsedImplicitly, SerializeField]
		private int _weight;

		[UsedImplicitly,SerializeField]
		private float _width;

		[UsedImplicitly,SerializeField,PassengerColorId]
		private List<string> _availableForColors;

		[UsedImplicitly,SerializeField]
		private bool _willExitAnywhere;
		#endregion

		#region Properties

		public bool WillExitAnywhere
		{
			get
			{
				return _willExitAnywhere;
			}
		}

		public float Width
		{
			get
			{
				return _width;
			}
		}

		public string Id
		{
			get
			{
				return _id;
			}
		}

		public int Weight
		{
			get
			{
				return _weight;
			}
		}

		#endregion

		#region API
		/// <summary>
		/// Ordinal, case-sensitive id match; color and the list must be non-null.
		/// </summary>
		public bool CanBeOfColor(IColorProfile color)
		{
			return _availableForColors.Contains(color.Id);
		}
		#endregion
	}
}
