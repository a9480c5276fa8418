using System.Collections.Generic;
using UnityEngine;
using MelbeFen.Controller;
using MelbeFen.File;
using MelbeFen.Graphics.Primitive;
using MelbeFen.ToolBase;

namespace MelbeFen.Map.Tool
{
	/// <summary>
	/// The map editor (Ctrl+M), added by MapMgr.OnMapEditor. It is the small window that switches the edit mode and
	/// loads or saves the area through Framework's file dialogs, and it hosts the other windows (details, image list,
	/// layers) and the selectors of tiles and areas. In floor mode it picks floor end points itself: a click near an
	/// end point selects it, a click on a floor selects both its ends, Shift adds, a drag lays a new floor from where
	/// it started to where it ends, and Delete removes the selected floors.
	/// </summary>
	public class MapEditor : ToolWindow
	{
		public enum EditMode
		{
			cFloor,
			cTile,
			cArea,
		}

		// The order is that of the details window's grid.
		public enum AreaKind
		{
			cStartPos,
			cDollCreate,
			cChangeBgm,
			cChangeMap,
		}

		/// <summary>
		/// One selected end point of a floor: its start point (Root) or its end point (Tip).
		/// </summary>
		public class FloorInfo
		{
			public enum Point
			{
				Root,
				Tip,
			}

			public Floor mFloor;
			public Point mPoint;

			public FloorInfo( Floor floor, Point point )
			{
				mFloor = floor;
				mPoint = point;
			}
		}

		// Half the length of the segments cast through the cursor to find the floor under it.
		private const float cFloorPickMargin = 4.0f;

		public static MapEditor instance { get; private set; }

		public EditMode CurrentEditMode { get; private set; } = EditMode.cFloor;
		public AreaKind CurrentAreaMode { get; set; } = AreaKind.cStartPos;

		public List<FloorInfo> SelectedFloor { get; private set; } = new List<FloorInfo>();

		/// <summary>
		/// The floors of SelectedFloor, each once.
		/// </summary>
		public List<Floor> SelectedFloorObject
		{
			get
			{
				var floors = new List<Floor>();
				foreach ( var info in SelectedFloor ) {
					if ( !floors.Contains( info.mFloor ) ) {
						floors.Add( info.mFloor );
					}
				}
				return floors;
			}
		}

		// The sheet and centre that a click in tile mode paints with (set by the image list).
		public string CurrentTilePath { get; set; }
		public Vector2 CurrentTileCenter { get; set; }

		private TileObjMultiSelector	mTileSelector	= new TileObjMultiSelector();
		private AreaObjMultiSelector	mAreaSelector	= new AreaObjMultiSelector();
		private List<ToolWindow>		mWindows		= new List<ToolWindow>();
		private bool					mIsLayingFloor	= false;

		void Awake()
		{
			// A second Ctrl+M replaces the editor that is open.
			if ( instance ) {
				Destroy( instance.gameObject );
			}
			instance = this;

			mWindowRect = new Rect( 10.0f, 10.0f, 200.0f, 70.0f );
			addWindow_<SpriteListWindow>( new Vector2( 10.0f, 90.0f ) );
			addWindow_<TileLayerWindow>( new Vector2( 10.0f, 480.0f ) );
			addWindow_<InformationWindow>( new Vector2( 680.0f, 10.0f ) );
		}

		void Start()
		{
			initialize();
		}

		void Update()
		{
			mTileSelector.syncItems();
			mAreaSelector.syncItems();
			forgetLostFloors_();

			switch ( CurrentEditMode ) {
			case EditMode.cFloor:
				updateFloor_();
				break;

			case EditMode.cTile:
				mTileSelector.update();
				break;

			case EditMode.cArea:
				mAreaSelector.update();
				break;
			}

			drawFloors_();
		}

		public override string getName()
		{
			return "マップエディタ";
		}

		public override void calcWindow()
		{
			// 編集モード
			modeToggle_( new Rect( 10.0f, 20.0f, 60.0f, 20.0f ), EditMode.cFloor, "床" );
			modeToggle_( new Rect( 70.0f, 20.0f, 60.0f, 20.0f ), EditMode.cTile, "タイル" );
			modeToggle_( new Rect( 130.0f, 20.0f, 60.0f, 20.0f ), EditMode.cArea, "エリア" );

			// 読込、保存
			if ( GUI.Button( new Rect( 10.0f, 44.0f, 88.0f, 20.0f ), "マップ読込" ) ) {
				var paths = Framework.OpenLoadFileDialog( "MapData (*.xml)|*.xml" );
				if ( 0 < paths.Count ) {
					loadData( paths[0] );
				}
			}
			if ( GUI.Button( new Rect( 102.0f, 44.0f, 88.0f, 20.0f ), "マップ保存" ) ) {
				var paths = Framework.OpenSaveFileDialog( "MapData (*.xml)|*.xml" );
				if ( 0 < paths.Count ) {
					saveData( paths[0] );
				}
			}

			GUI.DragWindow();
		}

		public List<Tile> getSelectedTile()
		{
			var tiles = new List<Tile>();
			foreach ( var item in mTileSelector.getSelectedItem() ) {
				if ( item.getItem() ) {
					tiles.Add( item.getItem() );
				}
			}
			return tiles;
		}

		public List<MapAreaObjBase> getSelectedArea()
		{
			var areas = new List<MapAreaObjBase>();
			foreach ( var item in mAreaSelector.getSelectedItem() ) {
				if ( item.getItem() ) {
					areas.Add( item.getItem() );
				}
			}
			return areas;
		}

		/// <summary>
		/// True while the mouse is over one of the editor's windows, where a click is not meant for the map.
		/// </summary>
		public bool isFocusWindow()
		{
			if ( isFocus() ) {
				return true;
			}
			foreach ( var window in mWindows ) {
				if ( window.enabled && window.isFocus() ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Loads an area file (the map XML) in place of what is on the map.
		/// </summary>
		public void loadData( string path )
		{
			SelectedFloor.Clear();
			MapMgr.instance.loadRawData( path );
		}

		/// <summary>
		/// Writes what is on the map as an area file that MapMgr.loadRawData reads back: the scroll limit, the floors,
		/// the sheets (their paths relative to the file's folder), the tiles, the layers and the areas.
		/// </summary>
		public void saveData( string path )
		{
			var map = MapMgr.instance;
			// Tiles deleted since the last frame have moved their parents' indices in the list.
			mTileSelector.syncItems();

			var data = new RawData();
			var scroll_node = new RawData.Node( "ScrollLimit" );
			scroll_node.addChild( "ScrollMax", CameraSetting.ScrollMax );
			scroll_node.addChild( "ScrollMin", CameraSetting.ScrollMin );
			data.addNode( scroll_node );
			map.FloorMgr.saveData( ref data );
			map.TileMgr.saveSpriteList( ref data, path );
			map.TileMgr.saveTileData( ref data );
			TileLayerWindow.instance.saveData( ref data );
			map.AreaObjMgr.saveData( ref data );
			data.save( path );
		}

		private void addWindow_<T>( Vector2 pos ) where T : ToolWindow
		{
			var window = gameObject.AddComponent<T>();
			window.setWindowPos( pos );
			mWindows.Add( window );
		}

		private void modeToggle_( Rect rect, EditMode mode, string label )
		{
			if ( GUI.Toggle( rect, CurrentEditMode == mode, label ) ) {
				CurrentEditMode = mode;
			}
		}

		private bool isShift_()
		{
			return Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift );
		}

		// Drops the selected points of floors that are gone (deleted, or replaced by a load).
		private void forgetLostFloors_()
		{
			var floors = MapMgr.instance.FloorMgr.FloorList;
			SelectedFloor.RemoveAll( info => {
				foreach ( var floor in floors ) {
					if ( ReferenceEquals( floor, info.mFloor ) ) {
						return false;
					}
				}
				return true;
			} );
		}

		private void updateFloor_()
		{
			var floor_mgr = MapMgr.instance.FloorMgr;

			if ( isFocusWindow() ) {
				// A click on a window lays no floor when it is let go.
				if ( Mouse.IsPushMouse( Mouse.Button.Left ) ) {
					mIsLayingFloor = false;
				}
				return;
			}

			// delete : 選択中の床を削除
			if ( Input.GetKeyDown( KeyCode.Delete ) ) {
				foreach ( var floor in SelectedFloorObject ) {
					floor_mgr.deleteFloor( floor );
				}
				SelectedFloor.Clear();
			}

			// 左クリック : 選択、ドラッグで新規作成
			if ( Mouse.IsPushMouse( Mouse.Button.Left ) ) {
				if ( !isShift_() ) {
					SelectedFloor.Clear();
				}
				foreach ( var info in pickFloor_( Mouse.Position ) ) {
					if ( !SelectedFloor.Exists( s => s.mFloor == info.mFloor && s.mPoint == info.mPoint ) ) {
						SelectedFloor.Add( info );
					}
				}
				mIsLayingFloor = true;
			}
			if ( Mouse.IsReleaseMouse( Mouse.Button.Left ) ) {
				// entryFloor snaps both ends onto the end points near them.
				if ( mIsLayingFloor && Mouse.IsEndDrag( Mouse.Button.Left ) ) {
					var start = Mouse.GetDragStartPos( Mouse.Button.Left ).Value;
					var end = Mouse.GetDragEndPos( Mouse.Button.Left ).Value;
					floor_mgr.entryFloor( new Vector3( start.x, start.y ), new Vector3( end.x - start.x, end.y - start.y ) );
				}
				mIsLayingFloor = false;
			}
			if ( mIsLayingFloor && Mouse.IsDrag( Mouse.Button.Left ) ) {
				PrimitiveDrawer.AddLine( Mouse.GetDragStartPos( Mouse.Button.Left ).Value, Mouse.Position, Color.yellow );
			}
		}

		/// <summary>
		/// What a click at pos selects: the end point there (within the snapping margin of FloorMgr.adjustPoint), or
		/// else both ends of the floor under it, or nothing.
		/// </summary>
		private List<FloorInfo> pickFloor_( Vector3 pos )
		{
			var floor_mgr = MapMgr.instance.FloorMgr;
			var picked = new List<FloorInfo>();
			pos.z = 0.0f;

			var point = pos;
			if ( floor_mgr.adjustPoint( ref point ) ) {
				foreach ( var floor in floor_mgr.FloorList ) {
					if ( floor.getPosition() == point ) {
						picked.Add( new FloorInfo( floor, FloorInfo.Point.Root ) );
						return picked;
					}
					if ( floor.getPosition() + floor.getScaledVector() == point ) {
						picked.Add( new FloorInfo( floor, FloorInfo.Point.Tip ) );
						return picked;
					}
				}
			}

			// A vertical segment finds the floors that lie across it, a horizontal one the walls.
			var hit = new FloorMgr.HitInfo();
			var body = floor_mgr.rayCastFloor( ref hit, pos + new Vector3( 0.0f, cFloorPickMargin ), new Vector3( 0.0f, -2.0f * cFloorPickMargin ), FloorMgr.RayCastMode.cNearest );
			if ( body == null ) {
				body = floor_mgr.rayCastFloor( ref hit, pos + new Vector3( -cFloorPickMargin, 0.0f ), new Vector3( 2.0f * cFloorPickMargin, 0.0f ), FloorMgr.RayCastMode.cNearest );
			}
			if ( body != null ) {
				picked.Add( new FloorInfo( body, FloorInfo.Point.Root ) );
				picked.Add( new FloorInfo( body, FloorInfo.Point.Tip ) );
			}
			return picked;
		}

		// Floors have no image: the editor draws them, the one-way ones in cyan, with the selected points in red.
		private void drawFloors_()
		{
			foreach ( var floor in MapMgr.instance.FloorMgr.FloorList ) {
				PrimitiveDrawer.AddLine( floor.getPosition(), floor.getPosition() + floor.getScaledVector(), floor.IsThrough ? new Color( 0.0f, 1.0f, 1.0f ) : Color.white );
			}
			if ( CurrentEditMode == EditMode.cFloor ) {
				foreach ( var info in SelectedFloor ) {
					var point = info.mPoint == FloorInfo.Point.Root ? info.mFloor.getPosition() : info.mFloor.getPosition() + info.mFloor.getScaledVector();
					PrimitiveDrawer.AddSphere( point, 4.0f * CameraSetting.Zoom, Color.red );
				}
			}
		}
	}
}
