/*
 * Keeps a fixed catalogue of challenges in a static list, which the constructor of the shared
 * instance fills once. Callers can fetch a challenge by type or draw a random one for a given
 * level. Completion state is not stored here: both completion methods forward to Profile.
 */
using System.Collections.Generic;
using UnityEngine;

public class Challenges {
	public enum Type {
		KILL_10_ZOMBIES_BY_POWER_SLIDING,
		KILL_100_ZOMBIES_BY_POWER_SLIDING,
		DONT_TAKE_DAMAGE_FOR_2_MINUTES,
		SCRAPE_OFF_20_RUNNERS,

		NUM_ENTRIES
	}
	/// <summary>
	/// Shared by every Challenges object. GetChallenge indexes it by the enum's integer value, so
	/// each Add in the constructor must follow the order of Type.
	/// </summary>
	static List<Challenge> challenges = new List<Challenge>();
	static Challenges s_this = new Challenges();
	public static Challenges instance { get { return s_this; } }

	/// <summary>
	/// Each Challenge takes successCount and then level as its last two numbers, so the first entry
	/// needs 10 kills at level 1.
	/// </summary>
	public Challenges() {
		challenges.Add
		(
			new Challenge(
				Challenges.Type.KILL_10_ZOMBIES_BY_POWER_SLIDING
			,	"Kill 10 Zombies by power sliding through them."
			,	"Achievement: You killed 10 zombies by power sliding through them!"
			,	10
			,	1
			)
		);
		
		challenges.Add
		(
			new Challenge(
				Challenges.Type.KILL_100_ZOMBIES_BY_POWER_SLIDING
			,	"Kill 100 Zombies by power sliding through them."
			,	"Achievement: You killed 100 zombies by power sliding through them!"
			,	100
			,	2
			)
		);
		
		challenges.Add
		(
			new Challenge(
				Challenges.Type.DONT_TAKE_DAMAGE_FOR_2_MINUTES
			,	"Don't take any damage for 2 minutes."
			,	"Achievement: You didn't take any damage for 2 minutes!"
			,	120
			,	2
			)
		);
		
		challenges.Add
		(
			new Challenge(
				Challenges.Type.SCRAPE_OFF_20_RUNNERS
			,	"Scrape 20 runners off of your vehicle."
			,	"Achievement: You scraped 20 runners off your vehicle!"
			,	20
			,	1
			)
		);
	}
    public Challenge GetChallenge(Type i) {
        return challenges[(int) i];
    }

	/// <summary>
	/// Collects every challenge whose level matches and picks one with Random.Range, whose integer
	/// upper bound is exclusive. With this catalogue, level 2 draws between the 100-kill and
	/// no-damage entries, and a level with no entries returns null.
	/// </summary>
	public Challenge GetRandomChallenge(int level) {
		Challenge rv = null;

		List<Challenge> possible = new List<Challenge>();

		for( int i=0; i < challenges.Count; i ++ ) {
			if(challenges[i].level == level) {
				possible.Add( challenges[i] );
			}
		}

		if( possible.Count > 0 ) {
			rv = possible[ Random.Range( 0, possible.Count ) ];
		}

		return rv;
	}

    public bool ChallengeCompleted(Type i) {
    	return Profile.ChallengeCompleted( i );
    }

    public void MarkChallengeAsComplete(Challenges.Type type) {
    	Profile.MarkChallengeAsComplete(type);
    }
}

public class Challenge {
    public Challenges.Type type;
    public string descriptionText;
    public int successCount;
    public string successText;
    public int level;

    public Challenge(Challenges.Type type, 
        string descriptionText, string successText,
        int successCount, int level) {

        this.type = type;
        this.descriptionText = descriptionText;
        this.successText = successText;
        this.successCount = successCount;
        this.level = level;
    }
}
