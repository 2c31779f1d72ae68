// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): dialogue-tree interfaces and the behaviour-tree Action node name src refers to.
namespace NodeCanvas.DialogueTrees
{
	public interface IDialogueActor { }
	public interface IStatement { }
}

namespace NodeCanvas.BehaviourTrees
{
	///Behaviour-tree action node (named by an alias only).
	public class Action : NodeCanvas.Framework.Node { }
}
