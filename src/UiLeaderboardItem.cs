/*
 * Fills one leaderboard row from the values it is given and styles the local player's own row
 * differently from the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiLeaderboardItem : MonoBehaviour {
	[SerializeField] private Text nickname = null;
	[SerializeField] private Text rank = null;
	[SerializeField] private Text rankExp = null;
	[SerializeField] private Image blazon = null;
	[SerializeField] private Text score = null; 

	[SerializeField] private Image leftSideImage = null;
	[SerializeField] private Sprite othersSprite = null;
	[SerializeField] private Sprite meSprite = null;


	public void Init(string nickname, int rank, int score, bool me, int blazonID)
	{
		this.nickname.text = nickname;
		// The rank is shown with a trailing period, so 3 becomes "3.".
		this.rank.text = string.Format("{0}.", rank);
		this.score.text = score.ToString();
		blazon.sprite = Singleton<BlazonManager>.Instance.GetBlazon(blazonID);

		// The player's own row gets meSprite and a black name and rank; other rows get
		// othersSprite and a light blue tint.
		if (me)
		{
			leftSideImage.sprite = meSprite;
			this.nickname.color = Color.black;
			this.rank.color = Color.black;
		}
		else
		{
			leftSideImage.sprite = othersSprite;
			this.nickname.color = new Color(185f / 255f, 229f / 255f, 251f / 255f);
			this.rank.color = new Color(185f / 255f, 229f / 255f, 251f / 255f);
		}
	}
}
