namespace PowerUps {

    /// <summary>
    /// The arena's power-ups. GameMaster resets them between matches; no arena places any, so
    /// there is nothing to put back.
    /// </summary>
    public class Manager : Singleton<Manager> {

        public void ResetData() {
        }
    }
}
