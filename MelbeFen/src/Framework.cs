using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

using MelbeFen.Collision;
using MelbeFen.Controller;
using MelbeFen.Doll;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Map;
using MelbeFen.Sound;

namespace MelbeFen
{
	/// <summary>
	/// Sets the game's services going: the camera, the managers and the static setups, and drives
	/// the per-frame ones. Root adds it in Awake.
	/// </summary>
	public class Framework : MonoBehaviour
	{
		public delegate List<string> FileDialogDelegate( string filter );

		public static UnityEngine.Camera	Camera		{ get; private set; }
		public static DollObject			MainPlayer	{ get; private set; }

		// Set by the game (Root.Start): open and save dialogs that return the chosen paths.
		public static FileDialogDelegate	OpenLoadFileDialog { get; set; }
		public static FileDialogDelegate	OpenSaveFileDialog { get; set; }

		public static void registPlayerObject( DollObject player )
		{
			MainPlayer = player;
		}

		/// <summary>
		/// World position to GUI coordinates (origin at the top left).
		/// </summary>
		public static Vector3 ConvertToScreenPosFromWorldPos( Vector3 world_pos )
		{
			var pos = Camera.WorldToScreenPoint( world_pos );
			pos.y = Camera.pixelHeight - pos.y;
			return pos;
		}

		void Awake()
		{
			ShaderMgr.Initialize();
			Layer.Setup();
			Mouse.Initialize();
			PrimitiveDrawer.Initialize();
			DollObject.Initialize();

			var camera_obj = new GameObject( "MainCamera" );
			Camera = camera_obj.AddComponent<UnityEngine.Camera>();
			camera_obj.AddComponent<PostProcessLayer>();

			new GameObject( "MapMgr" ).AddComponent<MapMgr>();
			new GameObject( "Fader" ).AddComponent<Fader>();
			new GameObject( "SoundMgr" ).AddComponent<SoundMgr>();
			new GameObject( "BgmMgr" ).AddComponent<BgmMgr>();
		}

		void Update()
		{
			Mouse.Update();
			PrimitiveDrawer.Clear();
		}

		void LateUpdate()
		{
			var pos = CameraSetting.update();
			Camera.transform.position = new Vector3( pos.x, pos.y, Camera.transform.position.z );
			Camera.orthographicSize = Screen.height / 2 / CameraSetting.Zoom;
			PrimitiveDrawer.Draw();
		}
	}
}
