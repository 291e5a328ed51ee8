/*
 * Asset tying a visuals id and a passenger type id to the prefab used for that passenger and to an
 * image and label background colour for sharing. The prefab is left out of JSON, and equality
 * compares only Id and TypeId.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PassengerVisuals : ScriptableObject
	{
		[SerializeField, UsedImplicitly]
		private string _id;
		
		[SerializeField,PassengerTypeId]
		private string _typeId;
		
		[SerializeField]
		private GameObject _prefab;
		
		[SerializeField]
		private Sprite _shareImage;
		
		[SerializeField]
		private Color _shareImageLabelBackroundColor;

		#region Properties
		
		public string Id
		{
			get { return _id; }
		}

		public string TypeId {
			get
			{
				return _typeId;
			}
		}

		public Sprite ShareImage {
			get
			{
				return _shareImage;
			}
		}

		public Color ShareImageLabelBackgroundColor {
			get
			{
				return _shareImageLabelBackroundColor;
			}
		}
		
		[JsonIgnore]
		public GameObject Prefab {
			get
			{
				return _prefab;
			}
		}
		#endregion

		public override bool Equals(object obj)
		{
			if ( obj == null )
			{
				return false;
			}

			PassengerVisuals visualsObj =  obj as PassengerVisuals;
			// Calls Equals on the other object's ids, so those must be non-null there.
			return visualsObj != null && visualsObj.Id.Equals(Id) && visualsObj.TypeId.Equals(TypeId);
		}
	}
}
