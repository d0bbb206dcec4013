/*
 * Plain enums shared across the game. BuildType and Tag are flag sets whose members are distinct
 * bits, so several can be combined in one value.
 */
using System;

namespace Scripts.Enums
{
    public enum RoadStyle
    {
        None,
        Bridge
    }

    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum CarType
    {
        Sedan,
        Truck
    }

    public enum PageType
    {
        NONE,
        MENU,
        GAME,
        GAMEOVER
    }

    /// <summary>
    /// Music and car sound events; TrySuccess is neither and stands for no music.
    /// </summary>
    public enum PlayEvent
    {
        /// <summary>
        /// TrySuccess is 0, so a default PlayEvent is TrySuccess.
        /// </summary>
        TrySuccess,
        Menu,
        InGame,
        LevelComplete,
        GameOver,
        CarIdle,
        CarDrive,
        CarBreak,
        CarCrash
    }

    public enum CarState
    {
        NONE,
        IDLE,
        DRIVE,
        BRAKE,
        CRASH
    }

    public enum RoadSector
    {
        Tile,
        LeftEntry,
        RightEntry,
        LeftIn,
        CenterIn,
        RightIn,
        LeftOut,
        CenterOut,
        RightOut
    }

    [Flags]
    public enum BuildType
    {
        /// <summary>
        /// None is 0, the empty set; Entry | Traffic, for example, is 9.
        /// </summary>
        None = 0,
        Entry = 1,
        TrafficPath = 2,
        EntryPath = 4,
        Traffic = 8
    }

    /// <summary>
    /// The object tags a road tile's children carry.
    /// </summary>
    [Flags]
    public enum Tag
    {
        /// <summary>
        /// Tag has no zero member, so default(Tag) matches no named tag.
        /// </summary>
        Untagged = 1,
        Road = 2,
        Decor = 4,
        EntryLeft = 8,
        EntryRight = 16
    }

    public enum WorldStyle
    {
        Default
    }
}
