/*
 * These tests check editor helpers against the game's real content and generated output. One test
 * boots a Game and walks the loaded stage, lift-visual and passenger libraries by reflection,
 * requiring each field marked with a SelectableStringAttribute to hold only ids its dropdown
 * lists. Another writes empty .wav files to a temp folder, feeds their relative paths to
 * AudioClipLibHelper and parses the emitted source back into paths. The rest check
 * ObjectiveItem.Parse, how TestGenerate splits units over test passengers, and an
 * export-then-external-load round trip of the lift and stage libraries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Fox.Helpers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Host;
using Valdaro.Services;
using Xunit;
using Object = UnityEngine.Object;

namespace Valdaro.Tests
{
	public class EditorHelperTests
	{
		[Fact]
		public void DropdownsOfferEveryIdTheLoadedContentUses()
		{
			using (var game = new Game())
			{
				// The ContentManager libraries are read only after the manager reports ready,
				// within 20 game seconds.
				Assert.True(game.StepUntil(() => GameManager.Instance != null && GameManager.Instance.IsReady, 20f), "no game manager");
				var checkedValues = 0;
				// Each root gets its own seen set, so an object shared by two roots is checked
				// once per root.
				foreach (var library in new object[] { ContentManager.Stages.Stages, ContentManager.Lifts.DefaultVisuals, ContentManager.Passengers })
				{
					checkedValues += CheckDropdowns(library, new HashSet<object>());
				}
				// Requiring more than 10 checked ids keeps the test from passing on a walk that
				// never reached an id field.
				Assert.True(checkedValues > 10, "too few dropdown values in the content: " + checkedValues);

				var lifts = new LiftIdAttribute();
				// DisplayedValues runs parallel to Items, so the index of id "2" in Items must
				// give that lift's name.
				var rocket = Array.IndexOf(lifts.Items, "2");
				Assert.Equal(ContentManager.Lifts.GetItemById("2").Name, lifts.DisplayedValues[rocket]);
				// StageIdAttribute(true) must list every stage id, in content order.
				Assert.Equal(ContentManager.Stages.Select(s => s.Id), new StageIdAttribute(true).Items);
			}
		}

		/// <summary>
		/// Walks the serialized data as the inspector draws it: each id field with a dropdown must hold one of its items.
		/// </summary>
		private static int CheckDropdowns(object data, HashSet<object> seen)
		{
			// Strings, Unity objects, primitives and enums are leaves. seen.Add returns false for
			// an object already visited, which stops cycles and repeats.
			if (data == null || data is string || data is Object || data.GetType().IsPrimitive || data.GetType().IsEnum || !seen.Add(data))
			{
				return 0;
			}
			// Any other IEnumerable is walked item by item with the same seen set; strings were
			// stopped above.
			if (data is IEnumerable list)
			{
				return list.Cast<object>().Sum(item => CheckDropdowns(item, seen));
			}
			var count = 0;
			// Private fields of a base class are not returned by a derived type's GetFields, so
			// the loop climbs the base types. DeclaredOnly reads each level's own fields exactly
			// once.
			for (var type = data.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var value = field.GetValue(data);
					var dropdown = field.GetCustomAttribute<SelectableStringAttribute>();
					if (dropdown == null)
					{
						// Fields without a dropdown are recursed into, down to nested data.
						count += CheckDropdowns(value, seen);
						continue;
					}
					// A dropdown field holds either one string or a string collection; null
					// becomes an empty array.
					var ids = value is string one ? new[] { one } : ((IEnumerable<string>)value ?? new string[0]).ToArray();
					// Null and empty ids count as unset and are skipped; every other id adds one
					// to the count.
					foreach (var id in ids.Where(i => !string.IsNullOrEmpty(i)))
					{
						Assert.True(dropdown.Items.Contains(id), $"{type.Name}.{field.Name} holds '{id}', not among {string.Join(", ", dropdown.Items)}");
						count++;
					}
				}
			}
			return count;
		}

		[Fact]
		public void AudioClipConstantsFollowTheClipFolders()
		{
			// A GUID in "N" format (32 hex digits) gives each run its own folder.
			var folder = Path.Combine(Path.GetTempPath(), "valdaro-tests", Guid.NewGuid().ToString("N"));
			try
			{
				// The five clips sit at depths up to three, including an Sfx folder inside Sfx/Ui
				// and a clip at the root; zero-byte files suffice because only paths matter.
				foreach (var clip in new[] { "Music/InGameTwo.wav", "Sfx/GiftReveal.wav", "Sfx/Ui/Click.wav", "Sfx/Ui/Sfx/Pop.wav", "Intro.wav" })
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, clip)));
					File.WriteAllBytes(Path.Combine(folder, clip), new byte[0]);
				}
				// Each file becomes a relative path with no extension and '/' separators, e.g.
				// "Sfx/Ui/Click".
				var paths = Directory.GetFiles(folder, "*.wav", SearchOption.AllDirectories)
					.Select(f => Path.ChangeExtension(Path.GetRelativePath(folder, f), null).Replace(Path.DirectorySeparatorChar, '/'))
					.ToList();
				var helper = new AudioClipLibHelper("AudioClips", "Valdaro.Audio");
				paths.ForEach(p => helper.Add(p));

				// Reads the generated source back: class nesting by braces, each constant under its classes.
				var constants = new List<string>();
				var scopes = new Stack<string>();
				var text = helper.Write();
				foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
				{
					if (line.StartsWith("namespace ") || line.StartsWith("public static class "))
					{
						// Splitting on space and '{' keeps a trailing brace off the name: word 1
						// of a namespace line, word 3 of "public static class Name".
						scopes.Push(line.Split(' ', '{')[line.StartsWith("namespace ") ? 1 : 3]);
					}
					else if (line == "}")
					{
						scopes.Pop();
					}
					else
					{
						// Any other line must be a constant. Its name is the first word after the
						// prefix, and its value must be nameof that name.
						var name = line.Substring("public const string ".Length).Split(' ')[0];
						Assert.EndsWith($"{name} = nameof({name});", line);
						// A Stack enumerates top first, so Reverse puts the outermost scope first.
						// Skip(2) drops the namespace and the root class: [Valdaro.Audio,
						// AudioClips, Sfx, Ui] plus Click gives "Sfx/Ui/Click".
						constants.Add(string.Join("/", scopes.Reverse().Skip(2).Append(name)));
					}
				}
				// An empty stack means every opened scope was closed.
				Assert.Empty(scopes);
				Assert.StartsWith("namespace Valdaro.Audio{", text);
				// Sorting both sides makes the comparison ignore order: each clip gets one
				// constant at its folder's nesting, and no extra constants appear.
				Assert.Equal(paths.OrderBy(p => p), constants.OrderBy(c => c));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ObjectiveItemsReadFromCountAndPlatformText()
		{
			// "3 (2)" yields count 3 and 2 platforms, with MaxActiveInstances 1, while "12(4)"
			// yields -1; the space before the parenthesis is optional.
			var large = ObjectiveItem.Parse("3 (2)", "Red", "Large");
			Assert.Equal((3, 2, "Red", "Large", 1), (large.Count, large.PlatformsGenerated, large.PassengerColorId, large.PassengerTypeId, large.MaxActiveInstances));
			var many = ObjectiveItem.Parse("12(4)", "Blue", "Normal");
			Assert.Equal((12, 4, -1), (many.Count, many.PlatformsGenerated, many.MaxActiveInstances));
			// A zero count, or no parenthesised platform number, makes Parse return null.
			Assert.Null(ObjectiveItem.Parse("0 (1)", "Blue", "Normal"));
			Assert.Null(ObjectiveItem.Parse("3", "Blue", "Normal"));
		}

		[Fact]
		public void TestGenerateSplitsTheUnitsOverTheTestPassengers()
		{
			// Takes the first objective in any stage whose requirements are generated. It is
			// shared content, so the changes below are undone in finally.
			var objective = ContentManager.Stages.SelectMany(s => s.Objectives).First(o => o.GenerationMode == ObjectiveRequirementMode.Generated);
			var passengers = ContentManager.Passengers;
			// The test setups are the first three colours crossed with every passenger type.
			objective.TestPassengerSetups = passengers.PassengerColors.Take(3)
				.SelectMany(c => passengers.PassengerTypes.Select(t => new PassengerSetup { ColorId = c.Id, TypeId = t.Id }))
				.ToList();
			var heavy = passengers.PassengerTypes.First(t => t.Weight == 2);
			var unlocked = new PassengerSetup { ColorId = passengers.PassengerColors[0].Id, TypeId = heavy.Id };
			// Marks one colour's weight-2 type as recently unlocked through the objective's
			// private field.
			Placeholders.Set(objective, "_testPassengerSetupsRecentlyUnlocked", new List<PassengerSetup> { unlocked });
			try
			{
				objective.TestGenerate();
			}
			finally
			{
				objective.TestPassengerSetups = new List<PassengerSetup>();
				Placeholders.Set(objective, "_testPassengerSetupsRecentlyUnlocked", new List<PassengerSetup>());
			}

			// Lines such as "Red/Heavy: 2 (1)", then "Sum: 6".
			var lines = objective.TestGeneratedItems.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
			// Every line but the final Sum adds count × type weight: "Red/Heavy: 2 (1)" gives type
			// Heavy and count 2, so 2 × 2 = 4 units.
			var units = lines.Take(lines.Count - 1).Sum(l =>
			{
				// Splitting on '/' and ':' gives colour, type and the rest; index 1 is the type.
				var type = l.Split('/', ':')[1];
				var count = int.Parse(l.Split(':')[1].Trim().Split(' ')[0]);
				return count * passengers.GetTypeById(type).Weight;
			});
			Assert.Equal(objective.UnitsToDeliver, units);
			Assert.Equal("Sum: " + objective.UnitsToDeliver, lines.Last());
			// The recently unlocked setup must get a share of the units.
			Assert.Contains(lines, l => l.StartsWith(unlocked.ColorId + "/" + heavy.Id + ":"));

			// Six units from recent unlocks of 3, 2, 3 and 1: the second 3 no longer fits, the 1 behind it is taken.
			Assert.Equal(6, objective.UnitsToDeliver);
			var recent = new[] { "Large", "Heavy", "Large", "Normal" }.Select((t, i) => new PassengerSetup { ColorId = passengers.PassengerColors[i].Id, TypeId = t }).ToList();
			// All types in Blue are offered as the available setups, while the four recent unlocks
			// are the ones used. Each chosen unlock gets count 1, and a skipped one produces no
			// item.
			var items = objective.GenerateObjectiveRequirements(passengers.PassengerTypes.Select(t => new PassengerSetup { ColorId = "Blue", TypeId = t.Id }).ToList(), recent);
			Assert.Equal(new[] { recent[0], recent[1], recent[3] }.Select(s => s + ":1"), items.Select(i => i.PassengerColorId + "/" + i.PassengerTypeId + ":" + i.Count));
		}

		[Fact]
		public void ExportedLibrariesAreReadBackByTheExternalLoader()
		{
			// This folder becomes Application.dataPath, so the export writes here; it is created
			// only by the export.
			var assets = Path.Combine(Path.GetTempPath(), "valdaro-tests", Guid.NewGuid().ToString("N"));
			try
			{
				using (var game = new Game())
				{
					Application.isEditor = true;
					Application.dataPath = assets;
					// The flag is set on each GameManager before it wakes, which makes the first
					// game write the JSON libraries.
					game.Setup<GameManager>(gm => Placeholders.Set(gm, "_exportContentJson", true));
					Assert.True(game.StepUntil(() => GameManager.Instance != null && GameManager.Instance.IsReady, 20f), "no game manager");
				}
				Assert.True(File.Exists(Path.Combine(assets, "UnityCloud", "UnityCloudBuildManifest_Debug.json.txt ")), "no build manifest");

				// The designer publishes the exported files with a higher version and a renamed lift.
				var liftsFile = Path.Combine(assets, "lifts.json");
				var stagesFile = Path.Combine(assets, "stages.json");
				var lifts = JObject.Parse(File.ReadAllText(liftsFile));
				var stages = JObject.Parse(File.ReadAllText(stagesFile));
				// The exported items keep the loaded order and ids.
				Assert.Equal(ContentManager.Lifts.Select(l => l.Id), lifts["Items"].Select(i => (string)i["Id"]));
				Assert.Equal(ContentManager.Stages.Select(s => s.Id), stages["Items"].Select(i => (string)i["Id"]));
				// Raising the version by one lets the later wait tell when the external copy has
				// replaced the built-in one.
				lifts["Version"] = ContentManager.Lifts.Version + 1;
				lifts["Items"][0]["Name"] = "Renamed";
				stages["Version"] = ContentManager.Stages.Version + 1;
				stages["Items"].Last["ThrustAllowance"] = 77;
				File.WriteAllText(liftsFile, lifts.ToString());
				File.WriteAllText(stagesFile, stages.ToString());

				using (var game = new Game())
				{
					game.Setup<GameManager>(gm =>
					{
						Placeholders.Set(gm, "_loadExternalLibraries", true);
						// The loaders get file URIs built from the absolute paths.
						Placeholders.Set(ContentManager.Lifts, "_externalLibUrl", new Uri(liftsFile).AbsoluteUri);
						Placeholders.Set(ContentManager.Stages, "_externalLibUrl", new Uri(stagesFile).AbsoluteUri);
					});
					// The download runs beside the frames, in real time.
					Assert.True(SpinWait.SpinUntil(() => game.StepUntil(() => GameManager.Instance != null && GameManager.Instance.IsReady && ContentManager.Stages.Version == (int)stages["Version"], 1f), 10000), "not read back");
					// The renamed first lift and the last stage's thrust of 77 show the file
					// contents were applied, not just the version.
					Assert.Equal("Renamed", ContentManager.Lifts.First().Name);
					Assert.Equal(77, ContentManager.Stages.Last().ThrustAllowance);
				}
			}
			finally
			{
				// The next game loads the content afresh.
				Object.DestroyImmediate(ContentManager.Lifts);
				Object.DestroyImmediate(ContentManager.Stages);
				// The folder exists only if the export ran, and Directory.Delete throws on a
				// missing folder.
				if (Directory.Exists(assets))
				{
					Directory.Delete(assets, true);
				}
			}
		}
	}
}
