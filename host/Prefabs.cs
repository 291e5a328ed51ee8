using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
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

		/// <summary>
		/// Registered under the names the content data uses; the ones that need content read it after the prefabs it names.
		/// Once per process: the loaded content keeps pointing at these prefabs.
		/// </summary>
		public static void RegisterAll()
		{
			if (Level != null)
			{
				return;
			}
			Level = Make("Level", false, go => On<Platform>(go));
			var models = new Dictionary<string, GameObject>();
			foreach (var color in new[] { PassengerProfile.Blue, PassengerProfile.Green, PassengerProfile.Yellow, PassengerProfile.Orange, PassengerProfile.Red, PassengerProfile.Purple })
			{
				models[color] = Make("PassengerModel" + color, false, PassengerModel);
			}
			foreach (var variation in new[] { "SingleUnitDefault", "DoubleUnitDefault", "TripleUnitCar", "TripleUnitForklift", "ConfusedDefault" })
			{
				Make("Passenger" + variation, false, go => Passenger(go, models));
			}
			var props = Make("PlatformProps", false, PlatformProps);
			foreach (var name in new[] { "PlatformNormal", "PlatformTop" })
			{
				Make(name, false, go => Platform(go, props));
			}
			foreach (var name in new[] { "BackgroundTutorial", "BackgroundGoldMine01", "BackgroundGoldMine02", "BackgroundSubway01", "BackgroundSubway02" })
			{
				Make(name, false, go => Background(go, name));
			}
			foreach (var name in new[] { "PickupTrail", "CoinTrail", "PickupCollectEffect", "GiftCollectEffect" })
			{
				Make(name, false, go => On<ParticleSystem>(go));
			}
			Make("GiftReward", false, go => Add<MeshRenderer>(go.transform, "Coins"));
			Make("Pickup", false, Pickup);
			Make("LiftAttributesDisplay", true, LiftAttributes);
			var capacitySlot = Make("CapacitySlot", true, CapacitySlot);
			var unloadEffects = new[] { UnloadEffects("UnloadEffect"), UnloadEffects("PerfectUnloadEffect") };
			foreach (var name in new[] { "Lift01", "Lift02", "Lift03" })
			{
				Make(name, false, go => Lift(go, capacitySlot, unloadEffects, name == "Lift02"));
			}
			Make("EndSection", false, go => EndSection(go, models));
		}

		/// <summary>
		/// A platform: its visual root with the tinted floor, and the floor number in a small world-space label.
		/// </summary>
		private static void Platform(GameObject go, GameObject props)
		{
			var visual = go.AddComponent<PlatformVisual>();
			var root = Create("Visual", go.transform);
			var floor = Add<MeshRenderer>(root.transform, "Floor");
			floor.transform.localScale = new Vector3(1.6f, 0.2f, 1f);
			floor.transform.localPosition = new Vector3(1.6f, -0.1f, 0);
			var label = Add<TextMeshPro>(root.transform, "FloorNumber");
			Set(visual, "_visualRoot", root.transform);
			Set(visual, "_tintRenderer", floor);
			Set(visual, "_defaultRenderer", Add<MeshRenderer>(root.transform, "FloorDefault"));
			Set(visual, "_levelText", label);
			Set(visual, "_levelTextTransform", label.gameObject.GetComponent<RectTransform>() ?? label.gameObject.AddComponent<RectTransform>());
			Set(visual, "_propsPrefab", props);
			Fill(visual);
		}

		/// <summary>
		/// The props on a floor: each container holds a "Mandatory" prop and a "Random" group to pick one from (the target's
		/// holds a shelf with items of its own), filled by the editor's Reset as the designer ran it.
		/// </summary>
		private static void PlatformProps(GameObject go)
		{
			var props = go.AddComponent<PlatformProps>();
			Transform random = null;
			foreach (var container in new[] { "DecoOnlyLeft", "DecoOnlyRight", "DecoLeftAndRight", "DecoOnlyTarget" })
			{
				var root = Create(container, go.transform).transform;
				Add<MeshRenderer>(Create("Mandatory", root).transform, "Sign");
				random = Create("Random", root).transform;
				Add<MeshRenderer>(random, "Crate");
				Add<MeshRenderer>(random, "Barrel");
			}
			// The last group is the target's.
			var shelf = Create("Items", Create("Shelf", random).transform);
			shelf.AddComponent<LeafPropsContainer>();
			Create("Mandatory", shelf.transform);
			var items = Create("Random", shelf.transform).transform;
			Add<MeshRenderer>(items, "Bottle");
			Add<MeshRenderer>(items, "Can");
			Invoke(props, "Reset");
		}

		/// <summary>
		/// The effects shown for 1 to 5 passengers unloaded at once, a plain and a perfect set.
		/// </summary>
		private static IntToGameObjectDictionary UnloadEffects(string name)
		{
			var effects = new IntToGameObjectDictionary();
			Set(effects, "_entries", Enumerable.Range(1, 5).Select(i => new IntToGameObjectDictionary.Entry
			{
				Key = i,
				Object = Make(name + i, false, go => On<PassengerUnloadEffect>(go))
			}).ToList());
			return effects;
		}

		/// <summary>
		/// A lift: the cabin renderer, seats, thrusters and its world-space canvas with the capacity slots and score.
		/// </summary>
		private static void Lift(GameObject go, GameObject capacitySlot, IntToGameObjectDictionary[] unloadEffects, bool capsule)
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
			Set(visual, "_capacitySlotPrefab", capacitySlot);
			var score = Create("Score", canvas.transform);
			Set(visual, "_arriversScoreLabel", Add<TextMeshProUGUI>(score.transform, "ArriversScore"));
			var attributes = Create("LiftAttributes", score.transform);
			LiftAttributes(attributes);
			Set(visual, "_liftAttributes", attributes.GetComponent<LiftAttributeController>());
			foreach (var name in new[] { "_upwardThrusters", "_downwardThrusters", "_idleThrusters", "_dockingParticles", "_speedChangeParticles" })
			{
				Set(visual, name, new List<ParticleSystem> { Add<ParticleSystem>(go.transform, name.TrimStart('_')) });
			}
			Set(visual, "_clips", Audio.Clips(Audio.LiftClipNames));
			Set(visual, "_defaultUnloadVisuals", unloadEffects[0]);
			Set(visual, "_perfectUnloadVisuals", unloadEffects[1]);
			Fill(visual);
			if (capsule)
			{
				Capsule(visual);
			}
		}

		/// <summary>
		/// The capsule lift's effects on the lift's animator: its pilot, shown when the lift is a gift, cheers.
		/// </summary>
		private static void Capsule(LiftVisual visual)
		{
			var effects = visual.gameObject.AddComponent<CapsuleSpecialEffects>();
			var animator = Get<Animator>(visual, "_animator");
			Set(effects, "_animator", animator);
			var pilot = Create("Pilot", animator.transform);
			var cheer = pilot.AddComponent<Valdaro.Animation.CelebrationAnimation>();
			Set(cheer, "_animator", pilot.AddComponent<Animator>());
			Set(cheer, "_celebrationID", 2);
			pilot.SetActive(false);
			Set(effects, "_objectsToShowOnGifting", new List<GameObject> { pilot });
			Set(visual, "_liftSpecialEffects", effects);
		}

		/// <summary>
		/// The speed-change icons above the lift, in their own rect with the icons as its first child.
		/// </summary>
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
		/// A capacity slot: the setups for an empty slot and for each passenger weight up to a whole lift.
		/// </summary>
		private static void CapacitySlot(GameObject go)
		{
			var slot = go.AddComponent<Valdaro.UI.CapacitySlot>();
			Set(slot, "_slotSetups", Enumerable.Range(0, 6).Select(u =>
			{
				var setup = new Valdaro.UI.CapacitySlot.CapacitySlotSetup();
				Set(setup, "_units", u);
				Set(setup, "_size", Math.Max(1, u) * 40);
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
			// The almost-dead mark shows only once the passenger panics.
			Get<GameObject>(visual, "_almostDeadGameObject").SetActive(false);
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
			Set(model, "_animationLibrary", Resources.Load<AnimationSetupLibrary>("Content/AnimationSetupLibrary"));
			Set(model, "_clips", Audio.Clips(Audio.PassengerClipNames));
			Set(model, "_sources", new[] { go.AddComponent<AudioSource>() });
			// The animator sits on the model root, beside the component (its state behaviours look for both there).
			Set(model, "_animator", go.AddComponent<Animator>());
			Fill(model);
			var settings = model.AnimationSettings;
			foreach (var clips in new[] { "_liftExitClips", "_celebrationClips", "_idleClips", "_dyingClips", "_enterFromStandingClips", "_enterFromWalkingClips", "_enterFromRunningClips" })
			{
				Set(settings, clips, new List<int> { 0, 1, 2 });
			}
		}

		private static void Pickup(GameObject go)
		{
			var item = go.AddComponent<PickupItem>();
			var model = Add<MeshRenderer>(go.transform, "Model");
			model.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			Set(item, "_renderer", model);
			Fill(item);
		}

		private static void Background(GameObject go, string name)
		{
			var background = go.AddComponent<StageBackground>();
			var wall = Add<MeshRenderer>(go.transform, "Wall");
			wall.transform.localScale = new Vector3(10f, 12f, 1f);
			wall.transform.localPosition = new Vector3(0, 6f, 5f);
			Set(background, "_renderer", wall);
			Fill(background);
			// The movers behind the floors: a cart and a lamp in the mine's first panel, a train in its second and in the
			// subway's first, lamps in the subway's second. The trains run their local x the other way round.
			if (name == "BackgroundGoldMine01")
			{
				var cart = Add<Env_04_MovingCar>(go.transform, "MineCart");
				(cart.speed, cart.direction) = (1.5f, 1);
			}
			if (name == "BackgroundGoldMine02" || name == "BackgroundSubway01")
			{
				var train = Add<Env_03_FastMovingTrain>(go.transform, "Train");
				train.transform.localPosition = new Vector3(-20f, 2f, 4f);
				train.transform.localRotation = Quaternion.Euler(0, 180, 0);
				(train.speed, train.direction) = (14f, -1);
			}
			if (name == "BackgroundGoldMine01" || name == "BackgroundSubway02")
			{
				Add<Env_05_MovingLights>(go.transform, "Lamp").transform.localPosition = new Vector3(1.5f, 10f, 4f);
			}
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
