/*
 * Shows or hides a model by switching its first two child renderers on or off together, and sets
 * its local rotation directly from a given quaternion.
 */
using UnityEngine;

public class Glider : HurtMonoBehavior
{
    private Renderer _renderObj;
    private Renderer _renderObj2;
    private Renderer _renderObj3;

    // Use this for initialization
    private void Start()
    {
        // Start needs at least two child renderers. Show and Hide do nothing until Start has run.
        this._renderObj = this.GetComponentsInChildren<Renderer>()[0];
        this._renderObj2 = this.GetComponentsInChildren<Renderer>()[1];
    }

    // Update is called once per frame
    private void Update()
    {
    }
	
	public void SetAngle(Quaternion angle)
	{
		this.transform.localRotation = angle;
	}

    public void Show()
    {
        if (this._renderObj == null)
            return;
        this._renderObj.enabled = true;
        this._renderObj2.enabled = true;
    }

    public void Hide()
    {
        if (this._renderObj == null)
            return;
        this._renderObj.enabled = false;
        this._renderObj2.enabled = false;
    }
}
