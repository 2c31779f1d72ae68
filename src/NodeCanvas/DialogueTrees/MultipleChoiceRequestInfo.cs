/*
 * Bundles the options for a multiple choice prompt with the time allowed and the SelectOption
 * callback, which takes an int. The dictionary maps each statement to an int.
 */
using System;
using System.Collections.Generic;

namespace NodeCanvas.DialogueTrees
{

    ///<summary> Multiple Choice request info passed to a IDialogueActor.</summary>
    public class MultipleChoiceRequestInfo
    {
        public Dictionary<IStatement, int> options;
        public float availableTime;
        public bool showLastStatement;
        public Action<int> SelectOption;

        public MultipleChoiceRequestInfo(Dictionary<IStatement, int> options, float availableTime, bool showLastStatement, Action<int> callback) {
            this.options = options;
            this.availableTime = availableTime;
            this.showLastStatement = showLastStatement;
            this.SelectOption = callback;
        }
        
        /// <summary>
        /// This overload leaves showLastStatement at its default of false.
        /// </summary>
        public MultipleChoiceRequestInfo(Dictionary<IStatement, int> options, float availableTime, Action<int> callback) {
            this.options = options;
            this.availableTime = availableTime;
            this.SelectOption = callback;
        }
    }
}
