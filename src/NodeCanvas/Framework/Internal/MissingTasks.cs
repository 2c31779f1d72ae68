using System.Linq;
using ParadoxNotion.Design;

namespace NodeCanvas.Framework.Internal {
	
	///Please resolve the MissingTask issue by either replacing the task or importing the missing task type in the project
	[DoNotList]
	[Description("Please resolve the MissingTask issue by either replacing the task or importing the missing task type in the project")]
	public class MissingAction : ActionTask {
		/// <summary>
		/// Must be non-null, since info splits it; "A.B.Foo" shows as "* Foo *".
		/// </summary>
		public string missingType;
		public string recoveryState;
		protected override string info => $"<color=#ff6457>* {missingType.Split('.').Last()} *</color>";
	}

	///Please resolve the MissingTask issue by either replacing the task or importing the missing task type in the project
	[DoNotList]
	[Description("Please resolve the MissingTask issue by either replacing the task or importing the missing task type in the project")]
	public class MissingCondition : ConditionTask {
		public string missingType;
		public string recoveryState;
		/// <summary>
		/// Same display rule as MissingAction: only the last dot-separated part is shown.
		/// </summary>
		protected override string info => $"<color=#ff6457>* {missingType.Split('.').Last()} *</color>";
	}
}
