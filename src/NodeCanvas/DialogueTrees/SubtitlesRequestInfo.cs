/*
 * Carries the actor, the statement and a Continue callback for a single subtitle request.
 */
using System;

namespace NodeCanvas.DialogueTrees
{

    ///<summary>A Subtitle request info passed to a IDialogueActor.</summary>
    public class SubtitlesRequestInfo
    {
        public IDialogueActor actor;
        public IStatement statement;
        public Action Continue;
        
        public SubtitlesRequestInfo(IDialogueActor actor, IStatement statement, Action callback) {
            this.actor = actor;
            this.statement = statement;
            this.Continue = callback;
        }
    }
}
