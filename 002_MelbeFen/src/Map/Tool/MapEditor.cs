using UnityEngine;

namespace MelbeFen.Map.Tool
{
	/// <summary>
	/// The map editor (Ctrl+M), added by MapMgr.OnMapEditor.
	/// </summary>
	public class MapEditor : MonoBehaviour
	{
		public static MapEditor instance { get; private set; }

		void Awake()
		{
			instance = this;
		}
	}
}
