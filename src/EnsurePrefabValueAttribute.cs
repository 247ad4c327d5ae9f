using System;

/// <summary>
/// Marks a field whose value every prefab instance must keep at the given default.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnsurePrefabValueAttribute : Attribute {
	public readonly object value;

	public EnsurePrefabValueAttribute(object value) {
		this.value = value;
	}
}
