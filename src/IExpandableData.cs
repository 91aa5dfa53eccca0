using System;
using System.Collections.Generic;

/// <summary>
/// One node of an ExpandableTree. A node with null children is a leaf and shows no expander.
/// </summary>
public interface IExpandableData {
	string id { get; }
	string text { get; }
	ICollection<IExpandableData> children { get; }
	Action<IExpandableData> doOnClick { get; }
}
