/// <summary>
/// Ends a match that runs too long. The master steps it with the match time: once the match has
/// run `timeLimit` seconds it announces sudden death (once) and drains both players' health,
/// faster every second, until one of them reaches 0 and GameMaster ends the game.
/// </summary>
public class SuddenDeathController {

    public float timeLimit = 60f;

    /// <summary>
    /// After t seconds of sudden death each player loses DrainGrowth * t health per second.
    /// </summary>
    private const float DrainGrowth = 5f;

    private float _time;
    private bool _isAnnounced;

    public void ResetData() {
        _time = 0f;
        _isAnnounced = false;
    }

    public void Update(float delta) {
        _time += delta;
        if(_time < timeLimit) {
            return;
        }

        if(!_isAnnounced) {
            _isAnnounced = true;
            if(!NetworkSettings.IS_SERVER) {
                Singleton<UiManager>.Instance.screenGame.ShowText(MatchStatus.suddenDeath);
            }
        }

        float damage = DrainGrowth * (_time - timeLimit) * delta;
        for(int i = 0; i < GameMaster.players.Count; i++) {
            GameMaster.players[i].AddDamage(damage, Player.DamageType.None);
        }
    }
}
