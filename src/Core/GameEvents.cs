/*
 * Shared event payloads and the enums they carry. Every event is a struct marking IGameEvent,
 * published and received through EventBus<T>. The audio directors read several of these fields to
 * choose and shape sounds.
 */
using LastRide.Fire;
using LastRide.Narrative;
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Empty marker interface; it adds no members.
    /// </summary>
    public interface IGameEvent { }

    public enum PlayerMode { InVan, OnFoot, OnFootWithLamp }
    public enum SurfaceType { Snow, Ice, DeepSnow }
    /// <summary>
    /// Numbered from 1, so each act's value matches its name.
    /// </summary>
    public enum ActId { Act1 = 1, Act2 = 2, Act3 = 3 }
    public enum FireSourceKind { Stove, Lamp }
    public enum DeathCause { Frozen, SparkExtinguished }
    /// <summary>
    /// SoundscapeDirector fades the ambience to silence on Credits and to menuAmbienceLevel on
    /// MainMenu, and plays full ambience in Playing, Dying, Restoring and Ending.
    /// </summary>
    public enum GameState { MainMenu, Playing, Paused, Dying, Restoring, Ending, Credits }
    public enum WeatherPhase { None, Calm, Storm }

    public struct GameStateChanged : IGameEvent { public GameState Previous; public GameState Current; }
    public struct PlayerModeChanged : IGameEvent { public PlayerMode Previous; public PlayerMode Current; }
    public struct ActChanged : IGameEvent { public ActId Previous; public ActId Current; }
    public struct CheckpointReached : IGameEvent { public string CheckpointId; }
    public struct CheckpointRestored : IGameEvent { public string CheckpointId; }
    /// <summary>
    /// SfxDirector plays the pickup sound only when Delta is positive.
    /// </summary>
    public struct InventoryChanged : IGameEvent { public FuelType Fuel; public int Count; public int Delta; }
    public struct SparkMoved : IGameEvent { public FireSourceKind From; public FireSourceKind To; }
    public struct FireRekindled : IGameEvent { public FireSourceKind Source; }
    public struct FireEmbersStarted : IGameEvent { public FireSourceKind Source; }
    public struct FireExtinguished : IGameEvent { public FireSourceKind Source; }
    /// <summary>
    /// AddedSeconds sets the pitch of the throw sound, scaled against 120 seconds.
    /// </summary>
    public struct FuelThrown : IGameEvent { public FuelType Fuel; public FireSourceKind Source; public float AddedSeconds; }
    public struct StoveFlapChanged : IGameEvent { public bool Open; }
    /// <summary>
    /// Entered is false when warmth leaves the critical range, which is when SfxDirector plays its
    /// tell.
    /// </summary>
    public struct WarmthCritical : IGameEvent { public bool Entered; }
    public struct InteractionPromptChanged : IGameEvent { public string Text; }
    public struct WeatherPhaseChanged : IGameEvent { public WeatherPhase Previous; public WeatherPhase Current; }
    /// <summary>
    /// The length of Force sets gust loudness in the van.
    /// </summary>
    public struct WindGustStarted : IGameEvent { public Vector3 Force; public float Duration; }
    public struct MechanismJammed : IGameEvent { public float Duration; }
    public struct AudioLogStarted : IGameEvent { public AudioLogData Log; }
    public struct AudioLogLineChanged : IGameEvent { public AudioLogData Log; public int LineIndex; public string Text; public float Duration; }
    public struct AudioLogFinished : IGameEvent { public AudioLogData Log; }
    public struct StoryTriggerFired : IGameEvent { public string TriggerId; }
    /// <summary>
    /// Strength above 1 adds no loudness, since the footstep gain is clamped.
    /// </summary>
    public struct RobotStep : IGameEvent { public SurfaceType Surface; public float Strength; }
    public struct PlayerDied : IGameEvent { public DeathCause Cause; }
    public struct TutorialHintRequested : IGameEvent { public string Text; public float Duration; }
    public struct VanBrokeDown : IGameEvent { }
    public struct PlayerFreezing : IGameEvent { }
    public struct SparkDelivered : IGameEvent { }
    public struct FinaleCompleted : IGameEvent { }
    public struct FinaleLiftArrived : IGameEvent { }
    public struct WindGustEnded : IGameEvent { }
}
