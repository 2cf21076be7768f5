/*
 * Holds one campaign's settings and derives its unlock and completion state from its levels. The
 * levels are fetched from Game by UID on first use and cached until refresh is called. Unlocking
 * can chain through previousCampaign, which must be set at runtime because it is not serialized.
 * Reading lastUnlockedLevel also marks levels as unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Campaign : MonoBehaviour
{
    [Serializable]
    public class CampaignData
    {
        [HideInInspector]
        public int index;

        public string name = "Campaign";

        public string description = string.Empty;

        public int UID;

        public bool isTutorial;

        public Sprite guideImage;

        public Sprite backgroundImage;

        public AudioClip[] musicPlaylist = new AudioClip[0];

        public Material materialSurface;

        public Material materialBlock;

        [NonSerialized]
        public List<Level.LevelData> _levels;

        [NonSerialized]
        public CampaignData previousCampaign;

        public bool preUnlocked;

        public bool unlocked {
            get {
                // A campaign with no levels is never unlocked, even when preUnlocked is set.
                if (levels.Count > 0) {
                    if (lastCompletedLevel != null) {
                        return true;
                    }
                    if (previousCampaign != null) {
                        var level = previousCampaign.lastCompletedLevel;
                        // The previous campaign counts only if its final level is completed: with
                        // 5 levels it needs indexInCampaign >= 4.
                        return level != null && level.indexInCampaign >= (previousCampaign.levelsTotal - 1);
                    }
                    // Reached only by a campaign with no completed levels and no previousCampaign.
                    return preUnlocked;
                }
                return false;
            }
        }

        public bool completed {
            get {
                // With zero levels this gives 0 == 0, so an empty campaign counts as completed.
                return completedCount == levels.Count;
            }
        }

        public int completedCount {
            get {
                int count = 0;
                foreach (var level in levels) {
                    if (level.playerStats.completed) {
                        count++;
                    }
                }
                return count;
            }
        }

        public float percentCompleted {
            get {
                if (levels.Count == 0) {
                    // An empty campaign reports 100%, which matches completed being true.
                    return 1F;
                }
                int count = 0;
                foreach (var level in levels) {
                    if (level.playerStats.completed) {
                        count++;
                    }
                }
                return (float)count / levels.Count;
            }
        }

        public Level.LevelData lastUnlockedLevel {
            get {
                // The first level is open whenever the campaign is unlocked. Each completed level
                // then opens the next one, and the highest such level wins. For A, B, C with only
                // A completed, the result is B.
                Level.LevelData lastUnlocked = unlocked ? levels[0] : null;

                if (lastUnlocked != null) {
                    lastUnlocked.unlocked = true;
                }

                // Stops one short of the end because the last level has no successor to open.
                for (int i = 0; i < (levels.Count - 1); i++) {
                    if (levels[i].playerStats.completed) {
                        lastUnlocked = levels[i + 1];
                        lastUnlocked.unlocked = true;
                    }
                }

                return lastUnlocked;
            }
        }

        public Level.LevelData lastCompletedLevel {
            get {
                // Scans every level, so the result is the highest-index completed level, not the
                // one completed most recently.
                Level.LevelData lastCompleted = null;

                for (int i = 0; i < levels.Count; i++) {
                    if (levels[i].playerStats.completed) {
                        lastCompleted = levels[i];
                    }
                }

                return lastCompleted;
            }
        }

        public List<Level.LevelData> levels {
            get {
                if (_levels == null) {
                    // Cached after the first call, so later changes to the game's level list are
                    // seen only after refresh.
                    _levels = Game.get().levelsForCampaign(UID);
                }
                return _levels;
            }
        }

        public int levelsTotal {
            get { return levels.Count; }
        }

        public void refresh() {
            _levels = Game.get().levelsForCampaign(UID);
        }
    }

    public CampaignData data;

    void Start() {
        
    }

    void Update() {
        
    }
}
