/*
 * Empty marker attribute with no data or behavior.
 */
using System;

public class ReorderableListAttribute : Attribute { }
