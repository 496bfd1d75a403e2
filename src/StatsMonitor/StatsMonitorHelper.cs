/*
 * Connects a saved ShowFPS config integer to the StatsMonitor component on the same GameObject and
 * to a text label. Start reads the setting and applies it through ChangeMonitorSetting, which
 * stores it in monitorMode. UpdateFPS then writes the FPS figure only while that mode is 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

namespace StatsMonitor
{
	public class StatsMonitorHelper : MonoBehaviour
	{

		StatsMonitor statsMonitor;
		public RectTransform anchorT;
		public Text fpsText;
		int monitorMode;

		// Use this for initialization
		void Start()
		{
			// This lookup must succeed before the next line, because ChangeMonitorSetting
			// dereferences statsMonitor for settings 0 and 1.
			statsMonitor = this.gameObject.GetComponent<StatsMonitor>();
			ChangeMonitorSetting(ConfigManager.ReadInt("Graphics", "ShowFPS"));
		}

		public void UpdateFPS(int newFPS)
		{
			if(monitorMode == 1)
			{
				fpsText.text = "FPS: " + newFPS;
			}
			else
			{
				fpsText.text = string.Empty;
			}
		}

		public void ChangeMonitorSetting(int newSetting)
		{
			monitorMode = newSetting;

			// Values other than 0 and 1 are still stored, so UpdateFPS blanks the label, but the
			// StatsMonitor's mode and style are left as they were.
			if(newSetting == 0) {
				statsMonitor.Mode = Mode.Inactive;
				fpsText.text = string.Empty;
			}
			else if(newSetting == 1) {
				statsMonitor.Style = Style.Minimal;
				statsMonitor.Mode = Mode.Passive;
			}
		}

		void SetMonitorPosition()
		{
		}

		IEnumerator DelayedPosSet()
		{
			Debug.Log("Waiting a second " + Time.time);
			yield return new WaitForSeconds(1.0f);

			Debug.Log("repositioning stats UI " + Time.time);
			RectTransform statsRT = statsMonitor.GetComponent<RectTransform>();
			statsRT.SetParent(anchorT, true);
			statsRT.anchoredPosition3D = Vector3.zero;
			statsRT.localScale = Vector3.one;
		}
	}
}
