using System.Collections.Generic;
using UnityEngine;
using MelbeFen.File;
using MelbeFen.ToolBase;

namespace MelbeFen.Map.Tool
{
	/// <summary>
	/// The map editor's window over the tiles' layers. MapMgr hands it the layer data while it is open.
	/// It lists each layer that the tiles use, with how many tiles are on it, and a toggle that shows or hides the
	/// layer in the editor: a hidden layer's tiles are not drawn and cannot be picked. The editor's save writes which
	/// layers are shown (a LayerList node), and loadData takes that back.
	/// </summary>
	public class TileLayerWindow : ToolWindow
	{
		public static TileLayerWindow instance { get; private set; }

		// 非表示のレイヤー
		private List<int> mHiddenLayer = new List<int>();

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			initialize();
		}

		void Update()
		{
			foreach ( var tile in MapMgr.instance.TileMgr.getTileList() ) {
				var renderer = tile.GetComponent<MeshRenderer>();
				if ( renderer ) {
					renderer.enabled = isVisible( tile.Layer );
				}
			}
		}

		public override string getName()
		{
			return "レイヤー";
		}

		public bool isVisible( int layer )
		{
			return !mHiddenLayer.Contains( layer );
		}

		public void setVisible( int layer, bool is_visible )
		{
			mHiddenLayer.Remove( layer );
			if ( !is_visible ) {
				mHiddenLayer.Add( layer );
			}
		}

		public override void calcWindow()
		{
			clearGUIRect_();
			Vector2 pos = new Vector2( 10.0f, 20.0f );
			addGUIRect_( pos, new Vector2( 180.0f, 0.0f ) );

			foreach ( var layer in countLayers_() ) {
				bool is_visible = isVisible( layer.Key );
				Rect rect = addGUIRect_( pos, new Vector2( 180.0f, 20.0f ) );
				if ( GUI.Toggle( rect, is_visible, "レイヤー " + layer.Key + " (" + layer.Value + ")" ) != is_visible ) {
					setVisible( layer.Key, !is_visible );
				}
				pos.y += rect.height;
			}

			applyGUIRect_();
			GUI.DragWindow();
		}

		/// <summary>
		/// Adds a LayerList node: one Layer (Index Int32, IsVisible Bool) for each layer the tiles use, lowest first.
		/// </summary>
		public void saveData( ref RawData data )
		{
			var list_node = new RawData.Node( "LayerList" );
			foreach ( var layer in countLayers_() ) {
				var node = list_node.addChild( "Layer" );
				node.addChild( "Index", layer.Key );
				node.addChild( "IsVisible", isVisible( layer.Key ) );
			}
			data.addNode( list_node );
		}

		/// <summary>
		/// The binary .layer file: records until its end, each s2 layer and u1 shown (1) or hidden (0).
		/// </summary>
		public void loadData( BinaryData data )
		{
			mHiddenLayer.Clear();
			while ( !data.IsEOF ) {
				int layer = data.readSigned2byte();
				setVisible( layer, data.readUnSigned1byte() == 1 );
			}
		}

		/// <summary>
		/// Reads the LayerList node; without one every layer is shown.
		/// </summary>
		public void loadData( RawData data )
		{
			mHiddenLayer.Clear();
			var list_node = data.findNodeByName( "LayerList" );
			if ( list_node == null ) {
				return;
			}
			foreach ( var node in list_node.getChild() ) {
				var index_node = node.findChildByName( "Index" );
				var visible_node = node.findChildByName( "IsVisible" );
				if ( index_node != null && visible_node != null ) {
					setVisible( index_node.getValue<int>(), visible_node.getValue<bool>() );
				}
			}
		}

		// The tiles' layers, lowest first, with how many tiles are on each.
		private SortedDictionary<int, int> countLayers_()
		{
			var layers = new SortedDictionary<int, int>();
			foreach ( var tile in MapMgr.instance.TileMgr.getTileList() ) {
				int count;
				layers.TryGetValue( tile.Layer, out count );
				layers[tile.Layer] = count + 1;
			}
			return layers;
		}
	}
}
