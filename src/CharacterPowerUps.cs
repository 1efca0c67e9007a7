using System;

/// <summary>
/// A player's special: it earns a point for every hit on the opponent (or from the debug button),
/// and when the points reach MaxPoints the special runs for a while: DoubleDamage doubles the
/// player's collision damage, SpeedBoost makes it faster. Each upgrade of the special lengthens
/// it. The active window is kept in game frames, so a rewind replays it exactly.
/// </summary>
public class CharacterPowerUps {

    public enum Type {
        DoubleDamage,
        SpeedBoost
    }

    public const int MaxPoints = 3;
    private const float Duration = 5f;
    private const float DurationPerUpgrade = 1f;

    public event Action<int, int> onPointsChangedEvent = delegate { };

    private readonly Player player;
    private Type type;
    private int upgrade;
    private int points;
    private int activeFromFrame;
    private int activeToFrame;

    public CharacterPowerUps(Player player) {
        this.player = player;
    }

    public void Init(Type type, int upgrade) {
        this.type = type;
        this.upgrade = upgrade;
    }

    /// <summary>
    /// No points and no special running.
    /// </summary>
    public void ResetData() {
        points = 0;
        activeFromFrame = 0;
        activeToFrame = 0;
        onPointsChangedEvent(player.Id, points);
    }

    /// <summary>
    /// Adds one point; raiseEvent announces the new count through onPointsChangedEvent. The point
    /// that fills the bar starts the special at the frame in process and empties the bar.
    /// </summary>
    public void SendEvent_AddPoint(bool raiseEvent) {
        points++;
        if(points >= MaxPoints) {
            points = 0;
            activeFromFrame = GameStateManager.frameInProcess;
            activeToFrame = activeFromFrame + PhysicsController.GetFramesCount(Duration + DurationPerUpgrade * upgrade);
        }
        if(raiseEvent) {
            onPointsChangedEvent(player.Id, points);
        }
    }

    public bool IsActive(Type special, int frame) {
        return type == special && frame >= activeFromFrame && frame < activeToFrame;
    }
}
