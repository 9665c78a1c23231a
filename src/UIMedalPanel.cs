/*
 * Shows a medal count, with the setter writing the label. Start loads the online medal from
 * StatsDataManager. GetGameCenterMedal replaces it with the player's leaderboard score, and
 * OnClick opens the leaderboards only once authenticated.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIMedalPanel : MonoInstance<UIMedalPanel> {
	// ---------- inspector ----------
	public Text medalText;

	// ---------- internal ----------
	int medal;

	public int Medal
	{
		get
		{
			return medal;
		}
		set
		{
			medal = value;
			medalText.text = medal.ToString ();
		}
	}

	// Use this for initialization
	void Start () {

		Medal = StatsDataManager.Instance.GetOnlineMedal ();
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void GetGameCenterMedal() {
		GameCentersManager.Instance.LoadCurrentPlayerScore("LEADERBOARD_ID_PLACEHOLDER", delegate(long value)
		                                        {
			// The score comes as a long and is cast to int for the label.
			Medal = (int)value;
		});
	}

	public void OnClick() {
		AudioManager.Instance.Play("Click");
		GameCentersManager.Instance.Init();
		
		if (GameCentersManager.Instance.IsAuthenticated) {
			GameCentersManager.Instance.ShowLeaderBoards();
		}
	}
}
