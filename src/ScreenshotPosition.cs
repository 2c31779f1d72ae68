/*
 * Scene marker for scripted screenshots. Screenshot moves the world camera to each marker and
 * captures one PNG per time value. Setup and Teardown bracket the run by pausing time sync,
 * disabling the camera manager and hiding UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class ScreenshotPosition : RefTrackedBehavior<ScreenshotPosition>
{
	public void SetupForScreenshot()
	{
		TimeManager.Instance.PauseSync();
		CameraManager.Instance.enabled = false;
		CanvasSettings.DisableUI = true;
	}

	public void Teardown()
	{
		TimeManager.Instance.ResumeSync();
		CameraManager.Instance.enabled = true;
		CanvasSettings.DisableUI = false;
	}

	public IEnumerator Screenshot(string path, List<ScreenshotPosition> positions, List<float> times)
	{
		Camera cam = WorldCamera.Instance.Camera;

		SetupForScreenshot();

		var now = System.DateTime.Now;

		int screenshotIndex = 0;
		foreach (var position in positions)
		{
			Vector3 pos = position.transform.position;
			Quaternion rot = position.transform.rotation;

			// Fix camera position.
			cam.transform.position = pos;
			cam.transform.rotation = rot;
			// Each position is shot at every time value, so positions.Count times times.Count
			// images are taken.
			for (int i = 0; i < times.Count; i++)
			{
				var time = times[i];
				TimeManager.Instance.SetTime(time);
				SkyboxManager.Instance.ForceUpdate();

				yield return new WaitForSeconds(2);

				// Turns 5 degrees and back with waits between, leaving no net rotation.
				cam.transform.Rotate(new Vector3(0, -5, 0));
				yield return new WaitForSeconds(1);
				cam.transform.Rotate(new Vector3(0, 5, 0));

				yield return new WaitForSeconds(2);
				// Waits for the frame to finish rendering before capturing.
				yield return new WaitForEndOfFrame();

				// Take a picture!
				string imgPath = path + string.Format("/Screenshot ({2}-{3}-{4}-{5})_{0}_{1}.png", screenshotIndex, time * 24, now.Day, now.Month, now.Hour, now.Minute);
				Application.CaptureScreenshot(imgPath);
				Debug.Log("Output screencap to " + imgPath);
			}
			// Counts positions, not images; the final log reports this count.
			screenshotIndex++;
		}

		Teardown();

		Debug.Log(string.Format("Output {0} screenshots to {1}", screenshotIndex, path));
	}

	public void OnDrawGizmos()
	{
		// Box spans from two units below the marker up to it, and the line shows its facing.
		Gizmos.DrawWireCube(transform.position - Vector3.up, new Vector3(1, 2, 1));
		Gizmos.DrawLine(transform.position, transform.position + transform.forward);
	}
}
