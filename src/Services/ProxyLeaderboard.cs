/*
 * Stands in for a leaderboard service using an inspector-filled list of entries, with no server
 * contact. Initialisation and score fetches complete after a delay, and posting a score always
 * reports failure. Init must finish before IsAvailable turns true. FetchScores answers with the
 * top of the stored list plus the local player entry taken from LeaderboardManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
  public class ProxyLeaderboard : FoxBase, ILeaderboardService
  {
    
    /// <summary>
    /// Entries served by FetchScores, in stored order. That order should already be sorted by score
    /// with placements set, which SetupDefaults produces.
    /// </summary>
    [UsedImplicitly]
    [SerializeField]
    private List<LeadeboardProxyEntry> _players;
    
    /// <summary>
    /// Editor context-menu action that fills the list with a fixed set of names and random scores,
    /// then sorts the entries and numbers their placements.
    /// </summary>
    [ContextMenu("Setup defaults")]
    private void SetupDefaults()
    {
      var names = new[]
      {
        "Tavrin Oakhollow",
        "Mirelle Duskwane",
        "Corvan Pellistra",
        "Junia Brackmoor",
        "Osric Thalewind",
        "Pella Varnhedge",
        "Lorcan Silbeck",
        "Yarrow Fenwise",
        "Dessa Kolbrand",
        "Fenwick Orrimar",
        "Sabeth Quillon",
        "Tobin Marrowgate",
        "Velka Stroud",
        "Arden Pyecroft",
        "Nerys Halloway",
        "Brisco Tunmere",
        "Calla Drennick",
        "Jory Wexmoor",
        "Maelis Corbet",
        "Dunstan Ivory",
        "Petra Lowmarsh",
        "Quenby Sallow",
        "Rusk Vendale",
        "Saoirse Glimm",
        "Tamsin Harrowby",
        "Ulric Fennimore",
        "Vada Kestrell",
        "Wystan Brume",
        "Xanthe Moravel",
        "Yestin Corrow",
        "Zelie Ambrose",
        "Aldous Pennyfeather",
        "Bryony Tallis",
        "Caspar Whitlow",
        "Delphine Rookwood",
        "Emrys Gallant",
        "Fiora Dunmere",
        "Gideon Thistle",
        "Hesper Vole",
        "Isolde Brackett",
        "Jasper Quenell",
        "Kerensa Holt",
        "Leofric Marsh",
        "Morwenna Pike",
        "Niall Ostrander",
        "Odile Farrow",
        "Peregrine Lusk",
        "Quinta Ravel",
        "Rosalind Tarn",
        "Silas Merridew",
        "Thea Calloway",
        "Uriel Stonebridge",
        "Verity Ashdown",
        "Wilder Crane",
        "Ysolde Penhallow",
        "Zephyr Lindqvist",
        "Anselm Rooke",
        "Bettina Corwell",
        "Cosmo Ferrant",
        "Dulcie Hargreave",
        "Evander Nettle",
        "Fenella Quarry",
        "Gaspard Wilde",
        "Honora Blyth",
        "Ignatius Vale",
        "Jessamy Thorne",
        "Kasimir Dell",
        "Linnea Soames",
        "Marius Cobb",
        "Nerissa Fallow",
        "Orson Pryde",
        "Philippa Gorse",
        "Quentin Harlow",
        "Rhiannon Beck",
        "Sebastian Moss",
        "Tabitha Crewe",
        "Ulysses Fane",
        "Violetta Strand",
        "Wendell Parrish",
        "Xavier Bellweather",
        "Yolanda Frisk",
        "Zachariah Pennock",
        "Araminta Loxley",
        "Barnaby Sedge",
        "Clementine Hask",
        "Dorian Whitcombe",
        "Elowen Tregar",
        "Florian Mabry",
        "Griselda Nox",
        "Hamish Corrigan",
        "Imogen Vastel",
        "Jethro Plimm",
        "Katrin Eberle",
        "Lucan Fairweather",
        "Minerva Scrope",
        "Nico Brandvold",
        "Ottoline Reave",
        "Percival Drum",
        "Rowena Kilbride",
        "Saffron Tey"
      };

      foreach (var name in names)
      {
        // Entries are appended, not replaced, so running this twice keeps the earlier entries and
        // repeats every name. Integer Random.Range excludes its upper bound, so scores run from
        // 1500 to 99999.
        _players.Add(new LeadeboardProxyEntry
        {
          Name = name,
          Score = Random.Range(1500, 100000)
        });
      }

      // Highest score first lets placement follow list order: the top scorer gets 1, the next 2,
      // and tied scores still get consecutive placements.
      _players = _players.OrderByDescending(i => i.Score).ToList();

      var placement = 1;
      
      foreach (var p in _players)
      {
        p.Placement = placement++;
      }
      
    }

    [UsedImplicitly]
    [SerializeField]
    private Sprite[] _defaultSprites;

    public bool IsAvailable => _isInited;

    /// <summary>
    /// Always false, so this proxy never reports an iOS authentication failure.
    /// </summary>
    public bool AutFailedOnIOS => false;

    private bool _isInited;

    public void FetchScores(int numberOfEntries, TimeScope scope,
      Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
    {
      // Answers after a random 0.2 to 1.4 second wait with success and a null error string. Take
      // returns at most numberOfEntries entries, fewer if the list is shorter, and none for zero
      // or negative counts.
      Delay(Random.Range(0.2f, 1.4f), () =>
      {
        callback.SafeInvoke(true, _players.Take(numberOfEntries).Cast<ILeaderboardEntry>().ToArray(), Singleton<LeaderboardManager>.Instance.LocalPlayerEntry, null);
      });
    }

    public void PostScore(int score, Action<bool> callback)
    {
      // Reports failure immediately and stores nothing.
      callback.SafeInvoke(false);
    }

    public void Init(Action<bool> callback)
    {
      // Availability flips one second after Init; FetchScores does not check it.
      Delay(1f, () =>
      {
        _isInited = true;
        callback.SafeInvoke(true);
      });
    }
  }
}
