/*
 * Shows the win and loss medal results that StatsDataManager computes for the current medal count,
 * against opponents at a fixed set of offsets. Reset and Increase change the player's count, and
 * every repaint recomputes both tables.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestRatingMedal : MonoBehaviour {
	private int medal = 0;
	
	/// <summary>
	/// Offsets from the player's medal count, running from +800 to -800; each one becomes the
	/// opponent value medal + rating.
	/// </summary>
	private List<int> ratings = new List<int> () {
		800, 400, 200, 150, 100, 50, 25, 0,
		-25, -50, -100, -150, -200, -400, -800
	};

	private Queue<string> logs = new Queue<string>();

	private Vector2 scrollPosition = Vector2.zero;
	
	void Start () {
		
	}
	
	void Update () {
		
	}
	
	void OnGUI () {
		GUILayout.BeginArea(new Rect(0, 0, Screen.width/2, Screen.height));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		
		GUILayout.Label("Medal:" + medal);

		if (GUILayout.Button("Reset")) {
			medal = 0;
		}

		if (GUILayout.Button("Increase")) {
			medal += 50;
		}

		foreach (int rating in ratings) {
			int winMedal = StatsDataManager.Instance.CalculateWinRating(medal, medal + rating);
			GUILayout.Label("Win " + rating.ToString("D4") + " -> " + winMedal.ToString("D4"));
		}

		foreach (int rating in ratings) {
			int loseMedal = StatsDataManager.Instance.CalculateLoseRating(medal, medal + rating);
			// The lose result is negated before display, and D4 pads to four digits, so 25 shows
			// as 0025 and -25 as -0025.
			GUILayout.Label("Los " + rating.ToString("D4") + " -> " + (-loseMedal).ToString("D4"));
		}
		
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}
}
