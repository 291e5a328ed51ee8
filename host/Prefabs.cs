using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Visuals;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Host
{
	/// <summary>
	/// The prefabs the scenes and the content name, built in code and registered with Resources under those names.
	/// </summary>
	public static class Prefabs
	{
		public static GameObject Level { get; private set; }

		/// <summary>
		/// A prefab: built while inactive so no message runs on it, then registered (it leaves the scene).
		/// </summary>
		public static GameObject Make(string path, bool ui, Action<GameObject> build)
		{
			var go = Create(path.Substring(path.LastIndexOf('/') + 1), null, ui);
			go.SetActive(false);
			build(go);
			Resources.Register(path, go);
			go.SetActive(true);
			return go;
		}

		public static void RegisterAll()
		{
			Level = Make("Prefabs/Level", false, go => On<Platform>(go));
			foreach (var name in new[] { "Prefabs/Platforms/Platform", "Prefabs/Platforms/SpecialPlatform" })
			{
				Make(name, false, Platform);
			}
			foreach (var name in new[] { "Prefabs/Lifts/Lift" })
			{
				Make(name, false, Lift);
			}
			Make("Prefabs/LiftAttributes", true, LiftAttributes);
			var models = new Dictionary<string, GameObject>();
			foreach (var color in new[] { PassengerProfile.Blue, PassengerProfile.Green, PassengerProfile.Yellow, PassengerProfile.Orange, PassengerProfile.Red, PassengerProfile.Purple })
			{
				models[color] = Make("Prefabs/Passengers/Models/" + color, false, PassengerModel);
			}
			foreach (var name in new[] { "Prefabs/Passengers/Passenger" })
			{
				Make(name, false, go => Passenger(go, models));
			}
			foreach (var name in new[] { "Prefabs/Pickups/Time", "Prefabs/Pickups/Life", "Prefabs/Pickups/Speed", "Prefabs/Pickups/Slow" })
			{
				Make(name, false, Pickup);
			}
			foreach (var name in new[] { "Prefabs/Trails/Coin", "Prefabs/Trails/Heart", "Prefabs/Trails/Time" })
			{
				Make(name, false, go => Add<ParticleSystem>(go.transform, "Particles"));
			}
			foreach (var name in new[] { "Prefabs/Stages/Background" })
			{
				Make(name, false, Background);
			}
			foreach (var name in new[] { "Prefabs/Stages/EndSection" })
			{
				Make(name, false, go => EndSection(go, models));
			}
			foreach (var name in new[] { "Prefabs/Stages/MenuBackground" })
			{
				Make(name, false, go => On<SimplePoolable>(go));
			}
		}

		/// <summary>
		/// A platform: its visual root with the tinted floor, and the floor number in a small world-space label.
		/// </summary>
		private static void Platform(GameObject go)
		{
			var visual = go.AddComponent<PlatformVisual>();
			var root = Create("Visual", go.transform);
			var floor = Add<MeshRenderer>(root.transform, "Floor");
			floor.transform.localScale = new Vector3(1.6f, 0.2f, 1f);
			floor.transform.localPosition = new Vector3(1.6f, -0.1f, 0);
			var label = Add<TextMeshPro>(root.transform, "FloorNumber");
			Set(visual, "_visualRoot", root.transform);
			Set(visual, "_tintRenderer", floor);
			Set(visual, "_defaultRenderer", floor);
			Set(visual, "_levelText", label);
			Set(visual, "_levelTextTransform", label.gameObject.GetComponent<RectTransform>() ?? label.gameObject.AddComponent<RectTransform>());
			Fill(visual);
		}

		/// <summary>
		/// A lift: the cabin renderer, seats, thrusters and its world-space canvas with the capacity slots and score.
		/// </summary>
		private static void Lift(GameObject go)
		{
			var visual = go.AddComponent<LiftVisual>();
			var cabin = Add<MeshRenderer>(go.transform, "Cabin");
			cabin.transform.localScale = new Vector3(1.2f, 1.4f, 1f);
			cabin.transform.localPosition = new Vector3(0, 0.7f, 0);
			Set(visual, "_mainRenderer", cabin);
			Set(visual, "_renderer", cabin);
			var canvas = Create("Canvas", go.transform, true);
			canvas.AddComponent<Canvas>();
			var capacity = Create("CapacityGroup", canvas.transform);
			var slots = Create("Slots", capacity.transform);
			Set(visual, "_capacityParent", slots);
			Set(visual, "_capacityGroup", slots.AddComponent<HorizontalLayoutGroup>());
			Set(visual, "_capacitySlotPrefab", Make("Prefabs/UI/CapacitySlot", true, CapacitySlot));
			var score = Create("Score", canvas.transform);
			Set(visual, "_arriversScoreLabel", Add<TextMeshProUGUI>(score.transform, "ArriversScore"));
			foreach (var name in new[] { "_upwardThrusters", "_downwardThrusters", "_idleThrusters", "_dockingParticles", "_speedChangeParticles" })
			{
				Set(visual, name, new List<ParticleSystem> { Add<ParticleSystem>(go.transform, name.TrimStart('_')) });
			}
			Set(visual, "_clips", Audio.Clips(Audio.LiftClipNames));
			Set(visual, "_defaultUnloadVisuals", Audio.Visuals(go.transform, "DefaultUnload"));
			Set(visual, "_perfectUnloadVisuals", Audio.Visuals(go.transform, "PerfectUnload"));
			Fill(visual);
		}

		private static void LiftAttributes(GameObject go)
		{
			var controller = go.AddComponent<LiftAttributeController>();
			var icons = Create("Icons", go.transform);
			Set(controller, "_attributes", new[] { "Snail", "Lightning" }.Select(id => new LiftAttributeController.Attribute
			{
				Id = id,
				Image = Add<Image>(icons.transform, id)
			}).ToArray());
			Fill(controller);
		}

		/// <summary>
		/// A capacity slot: the setups for an empty slot, a single seat and each passenger weight.
		/// </summary>
		private static void CapacitySlot(GameObject go)
		{
			var slot = go.AddComponent<Valdaro.UI.CapacitySlot>();
			var setupType = typeof(Valdaro.UI.CapacitySlot.CapacitySlotSetup);
			var units = new[] { 0, 1 }.Concat(ContentManager.Passengers.PassengerTypes.Select(t => t.Weight)).Distinct();
			Set(slot, "_slotSetups", units.Select(u =>
			{
				var setup = (Valdaro.UI.CapacitySlot.CapacitySlotSetup)Activator.CreateInstance(setupType, true);
				Set(setup, "_units", u);
				return setup;
			}).ToList());
			Fill(slot);
		}

		/// <summary>
		/// A passenger: the visual root that holds the model, its clock and marks on a small canvas, and a model per colour.
		/// </summary>
		private static void Passenger(GameObject go, Dictionary<string, GameObject> models)
		{
			var visual = go.AddComponent<PassengerVisual>();
			Set(visual, "_visualTransform", Create("Visual", go.transform).transform);
			var canvas = Create("Canvas", go.transform, true);
			Set(visual, "_uiCanvas", canvas.AddComponent<Canvas>());
			var clock = Create("Clock", canvas.transform);
			Set(visual, "_timeImage", Add<Image>(clock.transform, "Time"));
			Set(visual, "_visualSetups", models.Select(m =>
			{
				var setup = new PassengerVisualSetup();
				Set(setup, "_name", m.Key);
				Set(setup, "_prefab", m.Value);
				return setup;
			}).ToList());
			Fill(visual);
		}

		/// <summary>
		/// A passenger model: animator, tinted body and the animation settings with a clip of each kind.
		/// </summary>
		private static void PassengerModel(GameObject go)
		{
			var model = go.AddComponent<PassengerVisualComponent>();
			var body = Add<MeshRenderer>(go.transform, "Body");
			body.transform.localScale = new Vector3(0.3f, 0.6f, 0.3f);
			body.transform.localPosition = new Vector3(0, 0.3f, 0);
			Set(model, "_tintRenderers", new List<Renderer> { body });
			Set(model, "_topMostRenderer", body);
			Fill(model);
		}

		private static void Pickup(GameObject go)
		{
			var item = go.AddComponent<PickupItem>();
			var model = Add<MeshRenderer>(go.transform, "Model");
			model.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			Set(item, "_renderer", model);
			Fill(item);
		}

		private static void Background(GameObject go)
		{
			var background = go.AddComponent<StageBackground>();
			var wall = Add<MeshRenderer>(go.transform, "Wall");
			wall.transform.localScale = new Vector3(10f, 12f, 1f);
			wall.transform.localPosition = new Vector3(0, 6f, 5f);
			Set(background, "_renderer", wall);
			Fill(background);
		}

		/// <summary>
		/// The top of the tower: the cheering crowd and the gift the lift collects at the end of a stage.
		/// </summary>
		private static void EndSection(GameObject go, Dictionary<string, GameObject> models)
		{
			var section = go.AddComponent<EndSection>();
			var crowd = new List<CelebrationPassenger>();
			foreach (var color in models.Keys.Take(3))
			{
				var passenger = Add<CelebrationPassenger>(go.transform, "Celebration" + color);
				Set(passenger, "_color", color);
				Set(passenger, "_type", ContentManager.Passengers.PassengerTypes.First().Id);
				crowd.Add(passenger);
			}
			Set(section, "_celebrationPassengers", crowd);
			Set(section, "_mixer", Audio.Mixer);
			Fill(section);

			var giftGo = Create("Gift", go.transform);
			giftGo.transform.localPosition = new Vector3(0, 2f, 0);
			var gift = giftGo.AddComponent<GiftItem>();
			var model = Add<MeshRenderer>(giftGo.transform, "GiftModel");
			model.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			Set(gift, "_renderer", model);
			var border = Add<MeshRenderer>(go.transform, "GiftAreaBorder");
			border.transform.localScale = new Vector3(6f, 0.5f, 5f);
			Set(gift, "_giftAreaBorder", border);
			var cameraEnd = Create("CameraEndPosition", go.transform);
			cameraEnd.transform.localPosition = new Vector3(0, 3f, 0);
			Set(gift, "_cameraEndPosition", cameraEnd.transform);
			Set(gift, "_stageCelebrationParticles", new List<GameObject>());
			Fill(gift);
		}
	}
}
