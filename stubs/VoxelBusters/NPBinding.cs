// Stand-in for the VoxelBusters native plug-ins: the binding that hands out the device services
// (rate dialog and store links, local notifications, share sheet, game services, popover UI) and
// the plug-in settings the game edits at run time.
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;
using VoxelBusters.NativePlugins.Sharing;

public static class NPBinding
{
    private static Utility _utility;
    private static NotificationService _notificationService;
    private static SharingService _sharing;
    private static GameServices _gameServices;
    private static NativeUI _ui;

    public static Utility Utility => _utility ?? (_utility = new Utility());

    public static NotificationService NotificationService => _notificationService ?? (_notificationService = new NotificationService());

    public static SharingService Sharing => _sharing ?? (_sharing = new SharingService());

    public static GameServices GameServices => _gameServices ?? (_gameServices = new GameServices());

    public static NativeUI UI => _ui ?? (_ui = new NativeUI());

    /// <summary>A fresh device (test entry): the services forget their state; the game server keeps its scores.</summary>
    public static void Reset()
    {
        _utility = null;
        _notificationService = null;
        _sharing = null;
        _gameServices = null;
        _ui = null;
        NotificationService.ClearEvents();
    }
}

namespace VoxelBusters.NativePlugins
{
    public static class NPSettings
    {
        public static UtilitySettings Utility { get; } = new UtilitySettings();
    }
}

namespace VoxelBusters.NativePlugins.Internal
{
    public class UtilitySettings
    {
        public RateMyAppSettings RateMyApp { get; } = new RateMyAppSettings();
    }

    /// <summary>Texts of the native rate dialog.</summary>
    public class RateMyAppSettings
    {
        public string Message { get; set; } = "";
        public string RateItButtonText { get; set; } = "Rate it";
        public string RemindMeLaterButtonText { get; set; } = "Remind me later";
        public string DontAskButtonText { get; set; } = "Don't ask again";
    }
}
