#if UNITY_EDITOR
using MelbeFen.ToolBase;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Doll.Tool
{
	class PartsWindow : ToolWindow
	{
		Texture2D mEmptyTexture;


		public override string getName()
		{
			return "パーツ一覧";
		}

		class PartsInfo
		{
			public InputBase<string> Name = new MelbeFen.ToolBase.StringInputBox(32);
			public InputBase<string> Parent = new MelbeFen.ToolBase.StringInputBox(32);
			public InputBase<string> TexturePath = new MelbeFen.ToolBase.StringInputBox(256);
			public InputBase<bool> IsBaseDoll = new MelbeFen.ToolBase.CheckBox("");
			public InputBase<bool> IsApplyParentScale = new MelbeFen.ToolBase.CheckBox("");
		}

		List<PartsInfo> mPartsInfoList = new List<PartsInfo>();

		void Start()
		{
			initialize();
			mEmptyTexture = new Texture2D(1,1);
			mEmptyTexture.SetPixel(0, 0, Color.red);
			mEmptyTexture.Apply();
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
				dollObject.addParts().name = "Parts_" + dollObject.getPartsNum().ToString();
				dollObject.addPartsToMotionData();
				dollObject.updatePartsDictionary();
				dollObject.updatePartsProcessList();
			}
			guiPos.y += 32.0f;
			Rect viewRect = addGUIRect_(guiPos, new Vector2(320.0f, 256.0f));
			Rect contentsRect = new Rect(guiPos.x, guiPos.y, 256.0f, 64 * dollObject.getPartsNum());
			{
				while (mPartsInfoList.Count < dollObject.getPartsNum())
				{
					mPartsInfoList.Add(new PartsInfo() { Parent = { ParentWindow = this }, TexturePath = { ParentWindow = this } });
				}
				mScroll = GUI.BeginScrollView(viewRect, mScroll, contentsRect, false, true);

				for (int loop = 0, loopMax = dollObject.getPartsNum(); loop < loopMax; ++loop)
				{
					var ownerPos = guiPos;
					Parts parts = dollObject.getPart(loop);
					var rect = new Rect(guiPos, Vector2.one * 48.0f);
					if (GUI.Button(rect, parts.Texture == null ? mEmptyTexture : parts.Texture.getImage()))
					{
						DollEditor.instance.EditPart = loop;
					}
					guiPos.x += 48.0f + 2.0f;

					//各部品の名前
					string name = parts.name;
					var nameInput = mPartsInfoList[loop].Name;
					if (addInputBox_(0, 96, ref guiPos, ref nameInput, ref name))
					{
						parts.name = name;
						dollObject.updatePartsDictionary();
					}

					//現在の親パーツ
					string parentName = parts.Parent != null ? parts.Parent.name : "";
					var parentInput = mPartsInfoList[loop].Parent;
					if (addInputBox_(48, 80, ref guiPos, ref parentInput, ref parentName, "Parent"))
					{
						if (parentName == "")
						{
							if (parentInput.isFocus())
							{
								parts.Parent = null;
							}
						}
						else
						{
							//入力されているデータを探す
							int parentIndex = dollObject.searchPartIndex(parentName);
							if (parentIndex >= 0)
							{
								parts.Parent = dollObject.getPart(parentIndex);
							}
						}
					}

					//テクスチャのパス
					string texturePath = parts.Texture != null ? parts.Texture.Path : "";
					var texturePathInput = mPartsInfoList[loop].TexturePath;
					if (addInputBox_(48, 192, ref guiPos, ref texturePathInput, ref texturePath, "Tex") && texturePathInput.isFocus())
					{
						var texture = dollObject.searchTexture(texturePath);
						parts.Texture = texture;
					}

					//行の先頭位置に戻す
					guiPos = rect.position;
					guiPos.x = 192.0f;

					//素体設定
					bool isBaseDoll = parts.IsBaseDoll;
					var isBaseDollInput = mPartsInfoList[loop].IsBaseDoll;
					if (addInputBox_(64, 64, ref guiPos, ref isBaseDollInput, ref isBaseDoll, "素体"))
					{
						parts.IsBaseDoll = isBaseDoll;
					}

					//親の拡縮情報
					bool isApplyParentScale = parts.IsApplyParentScale;
					var isApplyParentScaleInput = mPartsInfoList[loop].IsApplyParentScale;
					if (addInputBox_(64, 64, ref guiPos, ref isApplyParentScaleInput, ref isApplyParentScale, "スケール追従"))
					{
						parts.IsApplyParentScale = isApplyParentScale;
					}

					guiPos = ownerPos;
					guiPos.y += 64.0f;
				}
				GUI.EndScrollView();
			}

			applyGUIRect_();
			GUI.DragWindow();
		}
	}
}
#endif // UNITY_EDITOR
