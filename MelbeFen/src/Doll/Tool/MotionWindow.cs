#if UNITY_EDITOR
using MelbeFen.Doll.Motion;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Doll.Tool
{
	class MotionWindow : MelbeFen.ToolBase.ToolWindow
	{
		public override string getName()
		{
			return "モーション一覧";
		}

		class MotionInfo
		{
			public MelbeFen.ToolBase.InputBase<string> Name = new MelbeFen.ToolBase.StringInputBox(32);
		}
		List<MotionInfo> mMotionInfoList = new List<MotionInfo>();

		void Start()
		{
			initialize();
		}

		Vector2 mScroll = Vector2.zero;

		public override void calcWindow()
		{
			if (DollEditor.instance == null)
			{
				return;
			}
			DollObject dollObject = DollEditor.instance.EditDollObject;
			if (dollObject == null)
			{
				return;
			}

			clearGUIRect_();

			//追加ボタン
			var guiPos = new Vector2(10.0f, 20.0f);
			if (GUI.Button(addGUIRect_(guiPos, new Vector2(48.0f, 20.0f)), "追加"))
			{
				dollObject.addMotion();
			}
			guiPos.y += 32.0f;
			Rect viewRect = addGUIRect_(guiPos, new Vector2(200.0f, 256.0f));
			Rect contentsRect = new Rect(guiPos.x, guiPos.y, 180.0f, 24 * dollObject.MotionNum);
			{
				while (mMotionInfoList.Count < dollObject.MotionNum)
				{
					mMotionInfoList.Add(new MotionInfo());
				}
				mScroll = GUI.BeginScrollView(viewRect, mScroll, contentsRect, false, true);

				var startPos = guiPos;
				for (int loop = 0, loopMax = dollObject.MotionNum; loop < loopMax; ++loop)
				{
					guiPos.x = startPos.x;
					MotionData motionData = dollObject.getMotionData(loop);
					if (GUI.Button(addGUIRect_(guiPos, new Vector2(24.0f, 24.0f)), ""))
					{
						DollEditor.instance.EditMotion = loop;
					}
					guiPos.x += 24.0f;

					//各モーションの名前を編集
					string motionName = motionData.Name;
					var nameInput = mMotionInfoList[loop].Name;
					if (motionData.Path == null)
					{
						nameInput.IsEditable = true;
					}
					else
					{
						nameInput.IsEditable = (motionData.Path.IndexOf("..") < 0);
					}
					if (addInputBox_(0, 160, ref guiPos, ref nameInput, ref motionName))
					{
						motionData.Name = motionName;
					}
				}
				GUI.EndScrollView();
			}

			applyGUIRect_();
			GUI.DragWindow();
		}
	}
}
#endif // UNITY_EDITOR
