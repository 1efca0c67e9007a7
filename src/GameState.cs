/// <summary>
/// Holds the enum, delegate and event-argument types that GameStateManager uses to report game end,
/// the afterscreen and running-state changes.
/// </summary>
public class GameState
{
	public enum Types
	{
		GameEnd = 0,
		ShowingAfterscreen = 1,
	}

	public delegate void RunningStateChanged(bool isRunning);

	public class StateEventArgs : System.EventArgs
	{
		public Types Type
		{
			get;
			set;
		}

		public bool Disconnected
		{
			get;
			set;
		}
	}

	public class GameEndEventArgs : System.EventArgs
	{
		public int WinnerPhotonId
		{
			get;
			set;
		}

		public bool IsLocalPlayerWinner
		{
			get;
			set;
		}
	}
}
