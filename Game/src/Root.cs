/*
 * MonoBehaviour that boots the game. Awake adds Framework, then Start wires up the file dialogs,
 * sets 30 fps with vsync off, sets up the camera, registers doll types by name, loads the first
 * map area and initializes particles. LateUpdate handles the debug keys. Pressing R starts a
 * two-phase reset: RequestResetScene sets a flag and fades to black. Once the fade ends, Update
 * deletes every doll, recreates the player, reloads the stage and fades back in.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

using MelbeFen;
using MelbeFen.Doll;
using MelbeFen.Doll.Tool;
using MelbeFen.Graphics;
using MelbeFen.Map;
using MelbeFen.ToolBase;

public class Root : MonoBehaviour
{
	public PostProcessResources postProcessResources;

	[DllImport("user32.dll", EntryPoint = "SaveFileDialog")]
	extern static void SaveFileDialog();
	[DllImport("user32.dll", EntryPoint = "OpenFileDialog")]
	extern static void OpenFileDialog();

	void Awake()
	{
		gameObject.AddComponent<Framework>();
	}

	// Use this for initialization
	void Start()
	{
		// Framework calls these delegates to pick files. They return the chosen paths as a list.
		Framework.OpenLoadFileDialog = openLoadFileDialog;
		Framework.OpenSaveFileDialog = openSaveFileDialog;

		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;

		CameraSetting.Zoom = 1.0f;
		CameraSetting.Target = new GameObject("CameraTarget");
		CameraSetting.SetPosition(Vector3.zero);
		CameraSetting.ChaseRate = 0.1F;

		// The names registered here are the strings DollObject.Create accepts, as in
		// Create("Ryoko") below.
		DollObject.RegisterDollType("DollBase",typeof(DollBase));
		DollObject.RegisterDollType("PlayerBase", typeof(PlayerBase));
		DollObject.RegisterDollType("Ryoko", typeof(Ryoko));
		DollObject.RegisterDollType("Hopper", typeof(Hopper));
		DollObject.RegisterDollType("FootBat", typeof(FootBat));
		DollObject.RegisterDollType("Wolf", typeof(Wolf));

		StartScene("Entrance", "FirstScene");

		ParticleSystem.Initialize();
	}

	/// <summary>
	/// Each call creates a new player, registers it with Framework and points the camera at it
	/// before the stage loads.
	/// </summary>
	public static void StartScene(string map, string area)
	{
		// プレイヤーを作って登録
		GameObject player_obj = DollObject.Create("Ryoko");
		Framework.registPlayerObject(player_obj.GetComponent<Ryoko>());

		// カメラのターゲットにプレイヤーを設定
		CameraSetting.Target = player_obj;

		MapMgr.instance.changeStage(map, area);
	}

	static bool sIsResetScene = false;
	public static void ResetScene()
	{
		// Clearing the flag first stops Update from running the reset again on the next frame.
		sIsResetScene = false;

		// プレイヤーを作って登録
		GameObject player_obj = DollObject.Create("Ryoko");
		Framework.registPlayerObject(player_obj.GetComponent<Ryoko>());

		// カメラのターゲットにプレイヤーを設定
		CameraSetting.Target = player_obj;

		// Reloads the current stage instead of switching map and area like StartScene does.
		MapMgr.instance.resetStage();
	}

	void LateUpdate()
	{
		// ポストエフェクトのＯｎ／Ｏｆｆ
		if(Input.GetKeyDown(KeyCode.P))
		{
			PostProcessLayer layer = Framework.Camera.gameObject.GetComponent<PostProcessLayer>();
			if (layer)
			{
				layer.enabled = !layer.enabled;
			}
		}

		// ツールの起動
		if (Input.GetKey(KeyCode.LeftControl))
		{
			if (Input.GetKeyDown(KeyCode.M))
			{
				MapMgr.instance.OnMapEditor();
			}

			if (Input.GetKeyDown(KeyCode.D))
			{
				GameObject obj = new GameObject("DollEditor");
				// Each Ctrl+D press creates another DollEditor, aimed at the current main player.
				obj.AddComponent<DollEditor>().MainDollObject = Framework.MainPlayer;
			}

			if (Input.GetKeyDown(KeyCode.L))
			{
				// Ctrl+L toggles the log window, which is looked up by its GameObject name.
				GameObject log_window_object = GameObject.Find("LogWindow");
				if(log_window_object)
				{
					Destroy(log_window_object);
				}
				else
				{
					GameObject obj = new GameObject("LogWindow");
					obj.AddComponent<LogWindow>();
				}
			}
		}

		if(Input.GetKeyDown(KeyCode.R))
		{
			RequestResetScene();
		}
	}

	public static void RequestResetScene()
	{
		sIsResetScene		= true;
		Fader.instance.Color	= Color.black;
		Fader.instance.EndMargin	= 10;
		// Fades to black. Update polls Fader.IsEnd to know when it can swap the scene.
		Fader.instance.requestFade(1.0f, 10);
	}

	// Update is called once per frame
	void Update()
	{
		if (sIsResetScene)
		{
			if(Fader.instance.IsEnd)
			{
				// Removing every doll first, the old player included, keeps it from remaining next
				// to the new player ResetScene creates.
				DollObject.DeleteAllDoll();
				ResetScene();

				// Fades back out to transparent now that the stage has been rebuilt.
				Fader.instance.requestFade(0.0f, 10);
			}
		}
	}

	private List<string> openSaveFileDialog(string filter = "")
	{
		// ファイル保存ダイアログを生成
		var sfd = new System.Windows.Forms.SaveFileDialog();
		sfd.Filter = filter;
		// ダイアログを表示する
		sfd.ShowDialog();
		// FileNames is an empty array if the dialog is cancelled, so callers get an empty list.
		return new List<string>(sfd.FileNames);
	}

	private List<string> openLoadFileDialog(string filter = "")
	{
		// ファイルを開く
		var ofd = new System.Windows.Forms.OpenFileDialog();
		ofd.Filter = filter;
		// With Multiselect on, the returned list can hold several paths.
		ofd.Multiselect  = true;
		// ダイアログを表示する
		ofd.ShowDialog();
		return new List<string>(ofd.FileNames);
	}
}
