using MelbeFen.File;
using MelbeFen.ToolBase;

namespace MelbeFen.Map.Tool
{
	/// <summary>
	/// The map editor's window over the tiles' layers. MapMgr hands it the layer data while it is open.
	/// </summary>
	public class TileLayerWindow : ToolWindow
	{
		public static TileLayerWindow instance { get; private set; }

		void Awake()
		{
			instance = this;
		}

		public override string getName()
		{
			return "レイヤー";
		}

		public void loadData( BinaryData data )
		{
		}

		public void loadData( RawData data )
		{
		}
	}
}
