using System;

/// <summary>
/// Marks a spec whose objects need the given data child.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RequiredByChildAttribute : Attribute {
	public Type type;

	public RequiredByChildAttribute(Type type) {
		this.type = type;
	}
}
