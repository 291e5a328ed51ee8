// Stand-in for the VoxelBusters native plug-ins: the device's share sheet and the popover anchor of
// its native views. A shown sheet is kept in Shown and reports NextResult to its completion.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult
    {
        CLOSED,
        COMPLETED
    }

    public class ShareSheet
    {
        public string Text { get; set; }

        public Texture2D Image { get; private set; }

        public void AttachImage(Texture2D image)
        {
            Image = image;
        }
    }

    public class NativeUI
    {
        /// <summary>Where the next native popover points (the last pointer position).</summary>
        public Vector2 PopoverPoint { get; private set; }

        public void SetPopoverPointAtLastTouchPosition()
        {
            PopoverPoint = Input.mousePosition;
        }
    }
}

namespace VoxelBusters.NativePlugins.Sharing
{
    public class SharingService
    {
        /// <summary>What the player does with the next sheet (a test may set CLOSED).</summary>
        public static eShareResult NextResult = eShareResult.COMPLETED;

        public List<ShareSheet> Shown { get; } = new List<ShareSheet>();

        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Shown.Add(sheet);
            onCompletion?.Invoke(NextResult);
        }
    }
}
