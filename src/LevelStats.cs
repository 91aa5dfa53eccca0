using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelStats
{
    Dictionary<string, int> DifficultyValues;

    public string highestDifficulty;
    public int days;

    public LevelStats()
    {
        DifficultyValues = new Dictionary<string, int>() { { "easy", 0 }, { "normal", 1 }, { "hard", 2 }, { "brutal", 3} };
    }

    internal void HighestDifficulty(string difficulty, int days)
    {
        try
        {           
            // Throws for an unknown or null difficulty. On the first call, a known difficulty
            // is taken as the highest. The catch logs it and leaves both fields
            // unchanged.
            if (highestDifficulty == null && DifficultyValues.ContainsKey(difficulty) || DifficultyValues[difficulty] > DifficultyValues[highestDifficulty])
            {
                this.days = days;
                highestDifficulty = difficulty;
            }

            else if (DifficultyValues[difficulty] == DifficultyValues[highestDifficulty])
            {
                // At equal difficulty the fewest days is kept: 12 stored then 9 reported leaves 9.
                this.days = Mathf.Min(this.days, days);
            }


        }
        catch(Exception)
        {
            Debug.LogException(new Exception("Difficulty not recognised. New: " + difficulty + ", old: " + highestDifficulty));
        }
        
    }
}
