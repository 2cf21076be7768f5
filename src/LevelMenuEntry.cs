/*
 * Draws one row of a campaign's level list: the one-based level number, a locked, unlocked or
 * completed icon, a hint icon when the solution is unlocked, and a bonus icon when the level
 * offers reward moves. Locked rows fade to a fifth of the row's original alpha. loadLevel starts
 * the level only when it is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelMenuEntry : MonoBehaviour {

	public int index  = 0;
	public Image imageIndicator, imageBonusIndicator, imageHintIndicator;
	public Sprite iconLocked, iconUnlocked, iconCompleted, iconBonusPending;
	[HideInInspector]
	public Level.LevelData data;
	private Color colorDefault;

	void Start () {
		// The original colour is saved before updateUI changes its alpha, so the fade is worked
		// out from the prefab's value.
		colorDefault = GetComponent<Image>().color;
	
		this.updateUI();
	}

	void updateUI() {
        GetComponentInChildren<Text>().text = "" + __.l("TERM_LEVEL") + " " + (index+1);

		bool hasRewardMoves = (data.rewardMoves != null && data.rewardMoves.units > 0);
		
		bool unlocked = data.unlocked;
        bool completed = data.playerStats.completed;
		bool bonusMoves = data.playerStats.bonusMoves;
		bool unlockedSolution = data.playerStats.unlockedSolution;

		imageIndicator.sprite = unlocked ? (completed ? iconCompleted : iconUnlocked) : iconLocked;
		imageHintIndicator.enabled = unlockedSolution;
		imageBonusIndicator.enabled = false;
		
		Color col = imageBonusIndicator.color;
		if (hasRewardMoves) {
			imageBonusIndicator.enabled = true;
			// Earned bonus moves show the reward collectable's icon at full opacity. Pending ones
			// show iconBonusPending at half opacity.
			imageBonusIndicator.sprite = bonusMoves ? Game.get().collectableOfType(data.rewardMoves.type).icon : iconBonusPending;
			col = imageBonusIndicator.color;
			col.a = bonusMoves ? 1f : 0.5f;
			imageBonusIndicator.color = col;
		}

		col = GetComponent<Image>().color;
		// For example, an original alpha of 1 becomes 0.2 on a locked row.
		col.a = unlocked ? colorDefault.a : 0.2f * colorDefault.a;
		GetComponent<Image>().color = col;
	}

	public void loadLevel() {
		if (data.unlocked) {
			Game.get().startGame(data.index);
		}
	}
}
