/*
 * Editor attributes that turn a string field into a choice among the content ids ContentManager
 * currently holds, with one attribute per content kind. Each overrides Items and rebuilds the
 * array with a LINQ projection on every read. The choices therefore follow the loaded content, and
 * ContentManager must be ready when the editor asks. Most pass null to the base as the null-value
 * text; the lift and stage attributes let the field declaration supply it, as Stage does with
 * LiftId("None").
 */
using Fox.Helpers;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using System.Linq;

namespace Valdaro.Core
{
	public class GiftIdAttribute : SelectableStringAttribute
	{
		public GiftIdAttribute() : base(null)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Gifts.Select(g => g.Id).ToArray();
			}
		}
	}

	public class PassengerColorIdAttribute : SelectableStringAttribute
	{
		public PassengerColorIdAttribute() : base(null)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Passengers.PassengerColors.Select(g => g.Id).ToArray();
			}
		}
	}

	public class LiftIdAttribute : SelectableStringAttribute
	{
		public LiftIdAttribute(string nullValueText = null) : base(nullValueText)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Lifts.Select(g => g.Id).ToArray();
			}
		}

		/// <summary>
		/// Lift names are shown in place of ids; both arrays come from the same sequence in the
		/// same order, so the i-th name matches the i-th id.
		/// </summary>
		public override string[] DisplayedValues
		{
			get
			{
				return ContentManager.Lifts.Select(g => g.Name).ToArray();
			}
		}
	}

	public class StageIdAttribute : SelectableStringAttribute
	{
		private readonly bool _useDebugLib;
		public StageIdAttribute(bool useDebugLib = false, string nullValueText = null) : base(nullValueText)
		{
			_useDebugLib = useDebugLib;
		}

		public override string[] Items
		{
			get
			{
				StageLibrary lib = _useDebugLib ? GameManager.Instance.EditorLib : ContentManager.Stages;
				return lib.Select(s => s.Id).ToArray();
			}
		}
	}

	public class PickupIdAttribute : SelectableStringAttribute
	{
		public PickupIdAttribute() : base(null)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Pickups.Select(g => g.Id).ToArray();
			}
		}
	}

	public class PassengerTypeIdAttribute : SelectableStringAttribute
	{
		public PassengerTypeIdAttribute() : base(null)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Passengers.PassengerTypes.Select(g => g.Id).ToArray();
			}
		}
	}
	
	public class PassengerVisualVariationIdAttribute : SelectableStringAttribute
	{
		public PassengerVisualVariationIdAttribute() : base(null)
		{
		}

		public override string[] Items
		{
			get
			{
				return ContentManager.Passengers.PassengerVisualVariations.Select(g => g.Id).ToArray();
			}
		}
	}
}
