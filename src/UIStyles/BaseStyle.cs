/*
 * Named base for styles, with an overridable hook to capture one from a GameObject.
 */
using UnityEngine;

namespace UIStyles
{
    public class BaseStyle
    {
        public string Name = "Unnamed Style";

        public virtual void CreateFromSelection(GameObject go)
        {
        }
    }
}
