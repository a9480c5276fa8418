using System;
using System.Collections.Generic;
using System.IO;
using MelbeFen.Doll.Motion;
using MelbeFen.ToolBase;
using UnityEngine;

namespace MelbeFen.Doll.Tool
{
	/// <summary>
	/// The doll editor (Ctrl+D). Root adds it and sets MainDollObject to the player. It hosts the
	/// motion info, parts list and motion list windows, which edit MainDollObject.
	/// </summary>
	public class DollEditor : MonoBehaviour
	{
		public static DollEditor	instance		{ get; private set; }

		public DollObject			MainDollObject	{ get; set; }

		/// <summary>
		/// The doll the windows edit.
		/// </summary>
		public DollObject			EditDollObject	{ get { return MainDollObject; } }

		/// <summary>
		/// The doll bound with the edited one: the doll it is bound to, or else the first doll bound
		/// to it. Null when there is none.
		/// </summary>
		public DollObject			BindDollObject
		{
			get
			{
				DollObject doll = EditDollObject;
				if (doll == null)
				{
					return null;
				}
				if (doll.BindTarget != null)
				{
					return doll.BindTarget;
				}
				return 0 < doll.BindParent.Count ? doll.BindParent[0] : null;
			}
		}

		public string				BindPartName	{ get; set; } = "";

		/// <summary>
		/// Handed on to the edited doll every frame: while on, the doll only plays its motion.
		/// </summary>
		public bool					IsEdit			{ get; set; } = true;

		/// <summary>
		/// When off, dolls loaded while the editor is open skip their template parts.
		/// </summary>
		public bool					IsApplyTemplate	{ get; set; } = true;

		public bool					IsZoom			{ get; set; }

		/// <summary>
		/// Handed on to the edited doll every frame. Taken from the doll when the editor starts.
		/// </summary>
		public bool					IsRepeat		{ get; set; } = true;

		public int					EditPart		{ get; set; }

		/// <summary>
		/// The motion being edited. Setting it plays that motion on the edited doll from its first
		/// key; otherwise it follows the motion the doll plays.
		/// </summary>
		public int					EditMotion
		{
			get
			{
				return mEditMotion;
			}
			set
			{
				mEditMotion = value;
				if (EditDollObject != null && EditDollObject.isValidMotion(value))
				{
					EditDollObject.changeMotion(value, 0, 0.0f, true);
				}
			}
		}
		private int					mEditMotion		= 0;

		/// <summary>
		/// The key of the edited motion that the doll last reached, so that each key can be
		/// reached by playing the motion; without repeat, the doll stays on the last one.
		/// </summary>
		public int					EditKeyFrame	{ get; private set; }

		// The chara.dat the edited doll came from, where overWriteData writes.
		private string				mDataPath		= null;

		void Awake()
		{
			// A second editor takes over from the first, whose windows go with it.
			if (instance != null && instance != this)
			{
				Destroy(instance.gameObject);
			}
			instance = this;

#if UNITY_EDITOR
			gameObject.AddComponent<MotionWindow>().setWindowPos(new Vector2(10.0f, 10.0f));
			gameObject.AddComponent<PartsWindow>().setWindowPos(new Vector2(240.0f, 10.0f));
			gameObject.AddComponent<MainWindow>().setWindowPos(new Vector2(870.0f, 10.0f));
#endif
		}

		void Start()
		{
			DollObject doll = EditDollObject;
			if (doll == null)
			{
				return;
			}
			mDataPath = Path.GetFullPath("data/Doll/" + doll.DollName + "/chara.dat");
			IsRepeat = doll.IsRepeat;
			mEditMotion = doll.MotionIndex;
			EditKeyFrame = findKeyFrame_(doll.getMotionData(), doll.MotionStep);
		}

		void Update()
		{
			DollObject doll = EditDollObject;
			if (doll == null)
			{
				return;
			}
			doll.IsEdit = IsEdit;
			doll.IsRepeat = IsRepeat;
		}

		void LateUpdate()
		{
			DollObject doll = EditDollObject;
			if (doll == null)
			{
				return;
			}

			// Once a motion change has gone through, the edited motion is the one the doll plays.
			if (!doll.IsReserveChangeMotion && !doll.IsChangingMotion)
			{
				mEditMotion = doll.MotionIndex;
			}

			// On a key the doll has just set MotionStep to the step of the key it reached.
			MotionData motion = doll.getMotionData();
			if (doll.IsKeyFrame || motion.getKeyLength() <= EditKeyFrame)
			{
				EditKeyFrame = findKeyFrame_(motion, doll.MotionStep);
			}
		}

		void OnDestroy()
		{
			if (EditDollObject != null)
			{
				EditDollObject.IsEdit = false;
			}
		}

		/// <summary>
		/// Loads the doll whose chara.dat the open dialog picks into the edited doll.
		/// </summary>
		public void loadData()
		{
			DollObject doll = EditDollObject;
			string path = askPath_(Framework.OpenLoadFileDialog, "CharaData (chara.dat)|chara.dat");
			if (doll == null || path == null)
			{
				return;
			}

			// The doll loads data/Doll/<name>/ from the working directory, so the file has to be in
			// such a folder, and the load runs from the folder above its data folder.
			var dollDir = new DirectoryInfo(Path.GetDirectoryName(path));
			var dataDir = dollDir.Parent == null ? null : dollDir.Parent.Parent;
			if (dataDir == null || dataDir.Parent == null || dollDir.Parent.Name != "Doll" || dataDir.Name != "data")
			{
				LogWindow.AddLog("DollEditor", "data/Doll/<name>/chara.dat ではありません: " + path);
				return;
			}
			string workDir = Environment.CurrentDirectory;
			try
			{
				Environment.CurrentDirectory = dataDir.Parent.FullName;
				doll.loadDoll(dollDir.Name);
			}
			finally
			{
				Environment.CurrentDirectory = workDir;
			}

			mDataPath = path;
			EditPart = 0;
			EditKeyFrame = 0;
		}

		/// <summary>
		/// Saves the edited doll, its chara.dat and motion files, where the save dialog says.
		/// </summary>
		public void saveData()
		{
			DollObject doll = EditDollObject;
			string path = askPath_(Framework.OpenSaveFileDialog, "CharaData (chara.dat)|chara.dat");
			if (doll != null && path != null)
			{
				doll.saveRawData(path);
			}
		}

		/// <summary>
		/// Saves the edited doll over the chara.dat it came from.
		/// </summary>
		public void overWriteData()
		{
			if (EditDollObject != null && mDataPath != null)
			{
				EditDollObject.saveRawData(mDataPath);
			}
		}

		/// <summary>
		/// Saves the motion the edited doll plays, alone, where the save dialog says.
		/// </summary>
		public void saveCurrentMotionData()
		{
			DollObject doll = EditDollObject;
			string path = askPath_(Framework.OpenSaveFileDialog, "MotionData (*.mot)|*.mot");
			if (doll == null || path == null)
			{
				return;
			}
			// Motions are written as differences from the template, except the template itself.
			MotionData motion = doll.getMotionData();
			MotionData template = doll.getTemplateData();
			if (template != null && template.Name == motion.Name)
			{
				template = null;
			}
			motion.saveRawData(path, doll, template);
		}

		private static string askPath_(Framework.FileDialogDelegate dialog, string filter)
		{
			List<string> paths = dialog == null ? null : dialog(filter);
			if (paths == null || paths.Count == 0)
			{
				return null;
			}
			return Path.GetFullPath(paths[0]);
		}

		// The last key whose step the given step has reached.
		private static int findKeyFrame_(MotionData motion, float step)
		{
			int key = motion.getKeyLength() - 1;
			while (0 < key && step < motion.getStep(key))
			{
				--key;
			}
			return Mathf.Max(key, 0);
		}
	}
}
