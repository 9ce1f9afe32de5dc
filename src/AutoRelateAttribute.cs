using System;

/// <summary>
/// Marks a BaseUIGroup field whose child group binds and releases along with its owner.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AutoRelateAttribute : Attribute {}
