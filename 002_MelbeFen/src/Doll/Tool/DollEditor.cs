using UnityEngine;

namespace MelbeFen.Doll.Tool
{
	/// <summary>
	/// The doll editor (Ctrl+D). Root adds it and sets MainDollObject to the player.
	/// </summary>
	public class DollEditor : MonoBehaviour
	{
		public static DollEditor	instance		{ get; private set; }

		public DollObject			MainDollObject	{ get; set; }

		/// <summary>
		/// When off, dolls loaded while the editor is open skip their template parts.
		/// </summary>
		public bool					IsApplyTemplate	{ get; set; } = true;

		void Awake()
		{
			instance = this;
		}
	}
}
