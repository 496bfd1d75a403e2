// Stands in for the StatsMonitor kit (an FPS/memory overlay): the component holds its Mode and Style, draws nothing.
using UnityEngine;

namespace StatsMonitor
{
	public enum Mode
	{
		Active,
		Inactive,
		Passive,
		Timed
	}

	public enum Style
	{
		Minimal,
		StatsOnly,
		Standard,
		Full
	}

	public class StatsMonitor : MonoBehaviour
	{
		public Mode Mode = Mode.Active;
		public Style Style = Style.Standard;
	}
}
