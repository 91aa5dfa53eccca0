/*
 * Pairs a rank number with the rating at which the next rank begins; Clone copies both.
 */
using UnityEngine;

public class Rank
{
    public int rankNumber;
    public int nextRankAt;
    internal Rank Clone() {
        return new Rank() {
            rankNumber = this.rankNumber,
            nextRankAt = this.nextRankAt
        };
     }
}
