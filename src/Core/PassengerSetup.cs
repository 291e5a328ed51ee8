/*
 * A passenger's colour and type, stored as two ids and serialized by Unity and Json.NET. On first
 * read it resolves each id to its content object through ContentManager and caches the result
 * outside JSON. Equality and ToString use only the two ids.
 */
using Valdaro.Services;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PassengerSetup
	{
		[SerializeField,PassengerColorId]
		private string _colorId;

		[SerializeField,PassengerTypeId]
		private string _typeId;

		[JsonIgnore]
		private PassengerProfile _profile;

		[JsonIgnore]
		private PassengerType _type;

		public string ColorId
		{
			get
			{
				return _colorId;
			}
			set
			{
				_colorId = value;
			}
		}

		public string TypeId
		{
			get
			{
				return _typeId;
			}
			set
			{
				_typeId = value;
			}
		}

		[JsonIgnore]
		public PassengerProfile Profile
		{
			get
			{
				// A cached profile survives a later ColorId change; a null lookup result is not
				// cached, so the lookup runs again on the next read.
				return _profile ?? (_profile = ContentManager.Passengers.GetColorById(ColorId));
			}
		}

		[JsonIgnore]
		public PassengerType Type
		{
			get
			{
				return _type ?? (_type = ContentManager.Passengers.GetTypeById(TypeId));
			}
		}

		public override bool Equals(object obj)
		{
			if ( obj == null )
			{
				return false;
			}

			PassengerSetup setupObj =  obj as PassengerSetup;
			// GetHashCode is not overridden, so hash sets and dictionary keys won't match equal
			// setups.
			return setupObj != null && string.Equals(setupObj.ColorId, ColorId) && string.Equals(setupObj.TypeId, TypeId);
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", ColorId, TypeId);
		}
	}
}
