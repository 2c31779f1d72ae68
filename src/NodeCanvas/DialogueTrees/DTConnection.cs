using NodeCanvas.Framework;

namespace NodeCanvas.DialogueTrees
{

    ///<summary>DialogueTree connections are Statement type Connections of the DialogueTree</summary>
    public class DTConnection : Connection //not much at the moment
    {

    }
}
