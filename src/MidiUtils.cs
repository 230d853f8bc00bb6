/*
 * Turns a MIDI track into a timed list of PlayerState steps for the player's path. Note-on events
 * are grouped by time and thinned so that consecutive steps lie at least a speed-dependent gap
 * apart. The kept times are then walked in order to pick a direction for each step, to decide
 * where a direction repeats as a jump, and to decide where a small road is flagged. Difficulty
 * rules change across three bands of the song and are read from the shared GameUIManager config,
 * and the list is trimmed at both ends before it is returned.
 */
using MidiCS;
using MidiCS.Events;
using MidiCS.Events.Meta;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class MidiUtils
{
    /// <summary>
    /// Used with playerSpeed to decide when the next step is too close for a jump.
    /// </summary>
    public static float jumpDistance = 3f;

    /// <summary>
    /// Seconds are beats times seconds per beat: at 120 bpm with 480 ticks per quarter note, 960
    /// ticks give (60/120) × 2 = 1 second.
    /// </summary>
    public static double ticksToSeconds(float ticks, double bpm, double ticksPerQn, int grid = 4)
    {
        //Number of beats convirted to seconds pass
        var seconds = (60d / bpm) * (ticks / ticksPerQn);
        return seconds;
    }


    /// <summary>
    /// Reads, and may write, GameUIManager.GameConfig, and reads curStage, curTrack and
    /// instance.easyMode, so all of these must be set before the call.
    /// </summary>
    public static List<PlayerState> midiToStepsCode(MidiTrack midi, float playerSpeed, float minSpeed)
    {

        // Band boundaries as fractions of the run, 0.4 and 0.7 unless pointStar gives at least two
        // percentages; a value of 40 becomes 0.4.
        var point1 = 0.4;
        var point2 = 0.7;

        if (GameUIManager.GameConfig != null && GameUIManager.GameConfig.pointStar != null && GameUIManager.GameConfig.pointStar.Length >= 2)
        {
            point1 = GameUIManager.GameConfig.pointStar[0] * 0.01;
            point2 = GameUIManager.GameConfig.pointStar[1] * 0.01;
        }

        // Missing settings are filled with defaults that are written back into the shared config,
        // so later readers see them; each array holds one entry per star band.
        if (GameUIManager.GameConfig.smallRoadRatePerStar == null || GameUIManager.GameConfig.smallRoadRatePerStar.Length <= 0)
        {
            GameUIManager.GameConfig.smallRoadRatePerStar = new[] { 10, 6, 3 };
        }

        if (GameUIManager.GameConfig.minDistanceForSmallRoad <= 0)
        {
            GameUIManager.GameConfig.minDistanceForSmallRoad = 3;
        }

        if (GameUIManager.GameConfig.jumpRatePerStar == null || GameUIManager.GameConfig.jumpRatePerStar.Length <= 0)
        {
            GameUIManager.GameConfig.jumpRatePerStar = new[] { 1, 1, 1 };
        }

        var specialNoteKey = 76;

        Debug.Log("all notes: " + midi.Messages.Count(x => x is NoteOnEvent));
        //get list note at time
        Dictionary<double, NoteOnEvent> noteDict = midi.Messages.Where(x => x is NoteOnEvent).GroupBy(x => (x as NoteOnEvent).AtTime, x => x as NoteOnEvent, (atTime, notes) =>
        {
            // One note is kept per AtTime, key 76 if the group has it and otherwise the first, so
            // a chord becomes a single step time.
            var sp = notes.FirstOrDefault(nn => nn.Key == specialNoteKey);
            if (sp == null)
            {
                sp = notes.FirstOrDefault();
            }
            return new { atTime, note = sp };
        })
            .ToDictionary(x => x.atTime, x => x.note);

        Debug.Log("count special note: " + midi.Messages.Count(x => x is NoteOnEvent && (x as NoteOnEvent).Key == specialNoteKey));

        var playerState = new List<PlayerState>();
        // The last dictionary entry's time serves as the song length for the progress percentage.
        double totalTime = noteDict.LastOrDefault().Value.AtTime;

        //for easy run random
        var rand = new Random();

        // With playerSpeed 0.5 and minSpeed 0.25 these gaps are 1/30 ≈ 0.033 and 1/15 ≈ 0.067.
        float msMaxPerNote = 1f / (60 * playerSpeed);
        float msMinPerNote = 1f / (60 * minSpeed);

        //A way to only get certain number of draumhorn instead of all of them at once
        List<double> lastMusicPos = new List<double>();

        // Time of the last accepted note; it starts at 0, so the first note must also lie beyond
        // the required gap. After this loop it serves as the length against which the 40% and 70%
        // thresholds are measured.
        double tmpCheckTime = 0;
        double minSTep = 100;
        foreach (var key in noteDict.Keys)
        {
            if (lastMusicPos.Count > 0)
            {
                tmpCheckTime = lastMusicPos[lastMusicPos.Count - 1];
            }

            var cur = noteDict[key].AtTime;
            var diff = cur - tmpCheckTime;
            var progress = 100 * cur / totalTime;
            var timeLevelPerStarPoint = GameUIManager.GetTimeLevelPerStarPoint(progress);
            // The gap moves from the minSpeed gap at level 0 to the playerSpeed gap at level 100;
            // with the values above and level 50 it is 0.067 + (0.033 − 0.067) × 0.5 = 0.05.
            var requiredGap = msMinPerNote + (msMaxPerNote - msMinPerNote) * timeLevelPerStarPoint * 0.01f;
            // Notes closer than the gap are only logged, and the next comparison is still made
            // against the last accepted note.
            if (diff > requiredGap)
            {
                if (diff < minSTep)
                {
                    minSTep = diff;
                }
                lastMusicPos.Add(cur);
            }
            else
            {
                Debug.LogWarning("Note: " + lastMusicPos.Count() + " - " + cur.ToString("#0.000") + " - " + diff.ToString("#0.000") + "\n" +
                        "max: " + msMaxPerNote.ToString("0.000") + "   min: " + msMinPerNote.ToString("0.000") + "   msPerNote: " + requiredGap.ToString("0.000") + " progress: " + progress.ToString("0.0") + "   timePerNotePercent: " + timeLevelPerStarPoint);
            }
        }

        lastMusicPos.Add(lastMusicPos[lastMusicPos.Count - 1] + 2);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minSTep.ToString("#0.000") + " - msPerNote: " + msMaxPerNote.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + lastMusicPos.Count + " - " + GameUIManager.curTrack.name);

        // jumpFactor counts direction changes since the last repeat and is compared with jumpRate;
        // countSmallRate counts changes since the last small road.
        int jumpFactor = 0;

        int jumpRate = GameUIManager.GameConfig.jumpRatePerStar[0];

        bool isSmallNote = false;
        int countSmallRate = 0;

        // In easy mode, maxLevelHard caps the repeats counted per band and levelCheck caps the
        // number of small roads.
        float maxLevelHard = GameUIManager.curTrack.level;

        float countHardPerStar = 0;
        float smallRead = 0;
        float levelCheck = GameUIManager.curTrack.level - 2;

        float star = 0;//0: 1 star, 1: 2star, 2:3star

        // levelCheck = floor(level × 0.4 × (star + 1)); for level 5 this gives 2, 4 and 6 across
        // the three bands.
        float timeTemp = 0.4f;

        for (int i = 0; i < lastMusicPos.Count; i++)
        {
            // The last step gets a far-off next time, so it never counts as too close.
            var nextTime = i + 1 >= lastMusicPos.Count ? 10000 : lastMusicPos[i + 1];
            // Previous step whose mapType is UP or later in enum order; when there is none, UP is
            // assumed.
            var lastMap = playerState.LastOrDefault(c => c.mapType >= MapType.UP);
            var lastEnum = lastMap != null ? lastMap.mapType : MapType.UP;
            // A small road needs none pending, a step that is not the last, a previous direction
            // that was not a jump, and a distance of at least minDistanceForSmallRoad gaps, e.g. 3
            // × 0.033 = 0.1.
            var checkSmallNote = isSmallNote == false && i < lastMusicPos.Count - 1 && lastMap != null && lastMap.isJump == false && lastMusicPos[i] - lastMap.atTime >= GameUIManager.GameConfig.minDistanceForSmallRoad * msMaxPerNote;
            //1 star map
            if (lastMusicPos[i] < point1 * tmpCheckTime) //end of level 40%
            {
                //small note
                if (checkSmallNote == true)
                {
                    // Outside easy mode there is no cap; in easy mode smallRead must stay below
                    // levelCheck.
                    if (smallRead < levelCheck || !GameUIManager.instance.easyMode)
                    {
                        if (countSmallRate >= GameUIManager.GameConfig.smallRoadRatePerStar[0])
                        {
                            countSmallRate = 0;
                            isSmallNote = true;
                            smallRead++;
                        }
                    }
                }

                maxLevelHard = GameUIManager.curTrack.level;
                levelCheck = Mathf.FloorToInt(GameUIManager.curTrack.level * timeTemp * (star + 1));
            }
            else if (lastMusicPos[i] < point2 * tmpCheckTime) //end of level 70%
            {
                if (star == 0)
                {
                    countHardPerStar = 0;
                    star = 1;
                }
                //small note
                if (checkSmallNote == true)
                {
                    if (smallRead < levelCheck || !GameUIManager.instance.easyMode)
                    {
                        // The index is clamped, so a shorter config array reuses its last entry.
                        if (countSmallRate >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(1, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
                        {
                            countSmallRate = 0;
                            isSmallNote = true;
                            smallRead++;
                        }
                    }
                }
                maxLevelHard = GameUIManager.curTrack.level + 1;
                levelCheck = Mathf.FloorToInt(GameUIManager.curTrack.level * timeTemp * (star + 1));
            }
            else
            {
                if (star == 1)
                {
                    countHardPerStar = 0;
                    star = 2;
                }
                //small note
                if (checkSmallNote == true)
                {
                    if (smallRead < levelCheck || !GameUIManager.instance.easyMode)
                    {
                        if (countSmallRate >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(2, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
                        {
                            countSmallRate = 0;
                            isSmallNote = true;
                            smallRead++;
                            Debug.Log("small Road at 2 star: " + smallRead);
                        }
                    }
                }
                maxLevelHard = GameUIManager.curTrack.level + 2;
                levelCheck = Mathf.FloorToInt(GameUIManager.curTrack.level * timeTemp * (star + 1));
            }

            List<MapType> allowMapType = new List<MapType>() { MapType.UP, MapType.LEFTUP, MapType.RIGHTUP };
            if (lastEnum == MapType.UP) //can't Down
            {
                allowMapType.Remove(MapType.DOWN);
            }
            else if (lastEnum == MapType.LEFT || lastEnum == MapType.LEFTUP) //can't right
            {
                allowMapType.Remove(MapType.RIGHT);
                allowMapType.Remove(MapType.RIGHTUP);
            }
            else if (lastEnum == MapType.RIGHT || lastEnum == MapType.RIGHTUP) //can't left
            {
                allowMapType.Remove(MapType.LEFT);
                allowMapType.Remove(MapType.LEFTUP);
            }

            // Repeating the last direction is ruled out when the easy-mode cap is reached, when
            // there is no previous direction, when the next step is within (jumpDistance + 1) /
            // (playerSpeed × 60), about 0.133 at speed 0.5, or when too few changes have passed.
            if ((countHardPerStar >= maxLevelHard && GameUIManager.instance.easyMode) || (lastMap == null || nextTime - lastMusicPos[i] <= (jumpDistance + 1) / (playerSpeed * 60)) || jumpFactor < jumpRate)
            {
                allowMapType.Remove(lastEnum); //H and Draumhorn or R and L can't exit a time
            }
            var newEnum = allowMapType[rand.Next(0, allowMapType.Count)];

            // Once enough changes have passed and a repeat is still allowed, the repeat is forced
            // rather than left to chance.
            if (jumpFactor >= jumpRate && allowMapType.Contains(lastEnum))
            {
                newEnum = lastEnum;
                countHardPerStar++;
            }

            // Each step after the first is preceded by a NORMAL entry at the same time that
            // carries the small-road flag; the flag is cleared before the direction entry is
            // built.
            if (i != 0)
            {
                playerState.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)lastMusicPos[i],
                    isSmall = isSmallNote
                });

                isSmallNote = false;
            }

            // A repeat is a jump: the change counter resets and the next jumpRate comes from the
            // band this step falls in.
            if (newEnum == lastEnum)
            {
                jumpFactor = 0;

                if (lastMusicPos[i] < point1 * tmpCheckTime) //end of level 40%
                {
                    jumpRate = GameUIManager.GameConfig.jumpRatePerStar[0];
                }
                else if (lastMusicPos[i] < point2 * tmpCheckTime) //end of level 70%
                {
                    jumpRate = GameUIManager.GameConfig.jumpRatePerStar[Mathf.Min(1, GameUIManager.GameConfig.jumpRatePerStar.Length - 1)];
                }
                else
                {
                    jumpRate = GameUIManager.GameConfig.jumpRatePerStar[Mathf.Min(2, GameUIManager.GameConfig.jumpRatePerStar.Length - 1)];
                }
            }
            else
            {
                jumpFactor++;
                countSmallRate++;
            }

            playerState.Add(new PlayerState
            {
                mapType = i == 0 ? MapType.LEFT : newEnum,
                atTime = (float)lastMusicPos[i],
                isJump = newEnum == lastEnum,
                isSmall = isSmallNote
            });
        }

        //remove duplicate map
        var removeStart = 0;
        // Looks at the first ten entries, stopping at the first whose mapType is VERTICAL or
        // later, and drops everything before the last NORMAL entry found.
        for (int i = 0; i < 10; i++)
        {
            if (playerState[i].mapType >= MapType.VERTICAL)
                break;
            if (playerState[i].mapType == MapType.NORMAL)
            {
                removeStart = i;
            }
        }
        Debug.Log("remove: " + removeStart);
        for (int i = 0; i < removeStart; i++)
        {
            playerState.RemoveAt(0);
        }
        // Trailing NORMAL entries are dropped so the path ends on a direction; index 0 is never
        // removed here.
        for (int i = playerState.Count - 1; i > 0; i--)
        {
            if (playerState[i].mapType == MapType.NORMAL)
            {
                playerState.RemoveAt(playerState.Count - 1);
            }
            else
            {
                break;
            }
        }

        Debug.Log("----Game Level: " + GameUIManager.curTrack.level + "  SMALL count: " + playerState.Count(x => x.isSmall) + "  JUMP count: " + playerState.Count(x => x.isJump));
        return playerState;
    }
}
