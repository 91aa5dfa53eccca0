using System;
using System.Collections.Generic;

/// <summary>
/// Picks items with chances in proportion to their weights, drawing from the given random range
/// (min inclusive, max exclusive) so the pick follows the caller's seeded random state. Choose
/// leaves the item in; callers remove it themselves.
/// </summary>
public class WeightedChoice<T> {
	private Func<int, int, int> randomRange;
	private List<T> items = new List<T>();
	private List<int> weights = new List<int>();
	private int totalWeight;

	public WeightedChoice(Func<int, int, int> randomRange) {
		this.randomRange = randomRange;
	}

	public int Count { get { return items.Count; } }

	/// <summary>
	/// Weights below 1 are never chosen while any positive weight remains.
	/// </summary>
	public void AddChoice(T item, int weight) {
		items.Add(item);
		weights.Add(Math.Max(0, weight));
		totalWeight += Math.Max(0, weight);
	}

	/// <summary>
	/// Removes the first entry for the item, if any.
	/// </summary>
	public void RemoveChoice(T item) {
		int i = items.IndexOf(item);
		if (i < 0) return;
		totalWeight -= weights[i];
		items.RemoveAt(i);
		weights.RemoveAt(i);
	}

	public void Clear() {
		items.Clear();
		weights.Clear();
		totalWeight = 0;
	}

	public bool IsAnyChoices() {
		return items.Count > 0;
	}

	/// <summary>
	/// Throws when there is nothing to choose. When every weight is 0 each item is equally likely.
	/// </summary>
	public T Choose() {
		if (items.Count == 0) {
			throw new InvalidOperationException("WeightedChoice has no choices.");
		}
		if (totalWeight <= 0) {
			return items[randomRange(0, items.Count)];
		}
		int r = randomRange(0, totalWeight);
		for (int i = 0; i < items.Count; i++) {
			r -= weights[i];
			if (r < 0) return items[i];
		}
		return items[items.Count - 1];
	}
}
