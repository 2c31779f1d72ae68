// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): ParadoxNotion.Design inspector attributes; they only carry their values.
using System;

namespace ParadoxNotion.Design
{
	[AttributeUsage(AttributeTargets.All)]
	public class NameAttribute : Attribute {
		public readonly string name;
		public NameAttribute(string name) { this.name = name; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class DescriptionAttribute : Attribute {
		public readonly string description;
		public DescriptionAttribute(string description) { this.description = description; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class CategoryAttribute : Attribute {
		public readonly string category;
		public CategoryAttribute(string category) { this.category = category; }
	}

	///Shows the field in the inspector only while the named field equals checkValue.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ShowIfAttribute : Attribute {
		public readonly string fieldName;
		public readonly bool checkValue;
		public ShowIfAttribute(string fieldName, bool checkValue = true) { this.fieldName = fieldName; this.checkValue = checkValue; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class EventReceiverAttribute : Attribute {
		public readonly string[] eventMessages;
		public EventReceiverAttribute(params string[] args) { eventMessages = args; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ForceObjectFieldAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class DoNotListAttribute : Attribute { }

	///Customised: lets the inspector pick an instance of any type derived from the field's type.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class AllowDerivedAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class RequiredFieldAttribute : Attribute { }
}
