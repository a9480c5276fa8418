#if UNITY_EDITOR
using MelbeFen.Doll.Motion;
using MelbeFen.ToolBase;
using UnityEngine;

namespace MelbeFen.Doll.Tool
{
	class MainWindow : ToolWindow
	{
		InputBase<bool> mIsEdit = new MelbeFen.ToolBase.CheckBox("編集");
		InputBase<bool> mIsRepeat = new MelbeFen.ToolBase.CheckBox("繰り返す");
		InputBase<bool> mIsApplyTemplate = new MelbeFen.ToolBase.CheckBox("テンプレート設定");
		InputBase<bool> mIsZoom = new MelbeFen.ToolBase.CheckBox("拡大");

		// 線描画用
		Texture2D mLineTexture;
		Texture2D mRedLineTexture;

		class MotionInput
		{
			public MelbeFen.ToolBase.InputBase<string> Name = new MelbeFen.ToolBase.StringInputBox(16);
			public MelbeFen.ToolBase.InputBase<int> KeyFrame = new MelbeFen.ToolBase.IntInputBox(3, 0.1f);
			public MelbeFen.ToolBase.InputBase<int> Step = new MelbeFen.ToolBase.IntInputBox(5, 0.1f);
			public MelbeFen.ToolBase.InputBase<int> Skip = new MelbeFen.ToolBase.IntInputBox(3, 0.1f);

			public MelbeFen.ToolBase.InputBase<float> Angle = new MelbeFen.ToolBase.FloatInputBox(5, 0.5f);
			public MelbeFen.ToolBase.InputBase<Vector2> Offset = new MelbeFen.ToolBase.Vector2InputBox(5, 0.1f);
			public MelbeFen.ToolBase.InputBase<int> Order = new MelbeFen.ToolBase.IntInputBox(5, 0.1f);
			public MelbeFen.ToolBase.InputBase<int> Index = new MelbeFen.ToolBase.IntInputBox(5, 0.025f);
			public MelbeFen.ToolBase.InputBase<int> TemplateIndex = new MelbeFen.ToolBase.IntInputBox(5, 0.025f);
			public MelbeFen.ToolBase.InputBase<bool> IsFripX = new MelbeFen.ToolBase.CheckBox("");
			public MelbeFen.ToolBase.InputBase<bool> IsFripY = new MelbeFen.ToolBase.CheckBox("");
			public MelbeFen.ToolBase.CheckBox IsSameScale = new MelbeFen.ToolBase.CheckBox("");
			public MelbeFen.ToolBase.InputBase<Vector2> ScaleLT = new MelbeFen.ToolBase.Vector2InputBox(5, 0.01f);
			public MelbeFen.ToolBase.InputBase<Vector2> ScaleRT = new MelbeFen.ToolBase.Vector2InputBox(5, 0.01f);
			public MelbeFen.ToolBase.InputBase<Vector2> ScaleLB = new MelbeFen.ToolBase.Vector2InputBox(5, 0.01f);
			public MelbeFen.ToolBase.InputBase<Vector2> ScaleRB = new MelbeFen.ToolBase.Vector2InputBox(5, 0.01f);
			public MelbeFen.ToolBase.InputBase<bool> IsRagDoll = new MelbeFen.ToolBase.CheckBox("");
			public MelbeFen.ToolBase.InputBase<float> RagDollGravDir = new MelbeFen.ToolBase.FloatInputBox(5, 0.5f);
			public MelbeFen.ToolBase.InputBase<string> EventList = new MelbeFen.ToolBase.StringInputBox(64);
			public MelbeFen.ToolBase.InputBase<string> BindPartName = new MelbeFen.ToolBase.StringInputBox(64);

			public MotionInput(MelbeFen.ToolBase.ToolWindow parent)
			{
				Name.ParentWindow = parent;
				KeyFrame.ParentWindow = parent;
				Step.ParentWindow = parent;
				Skip.ParentWindow = parent;
				Angle.ParentWindow = parent;
				Offset.ParentWindow = parent;
				Order.ParentWindow = parent;
				Index.ParentWindow = parent;
				TemplateIndex.ParentWindow = parent;
				IsFripX.ParentWindow = parent;
				IsFripY.ParentWindow = parent;
				IsSameScale.ParentWindow = parent;
				ScaleLT.ParentWindow = parent;
				ScaleRT.ParentWindow = parent;
				ScaleLB.ParentWindow = parent;
				ScaleRB.ParentWindow = parent;
				IsRagDoll.ParentWindow = parent;
				RagDollGravDir.ParentWindow = parent;
				EventList.ParentWindow = parent;
				BindPartName.ParentWindow = parent;
			}
		}

		MotionInput mMotionInput;

		public override string getName()
		{
			return "モーション情報";
		}

		void Start()
		{
			initialize();
			mMotionInput = new MotionInput(this);
			mLineTexture = new Texture2D(1, 1);
			mLineTexture.SetPixel(0, 0, Color.white);
			mLineTexture.Apply();
			mRedLineTexture = new Texture2D(1, 1);
			mRedLineTexture.SetPixel(0, 0, Color.red);
			mRedLineTexture.Apply();
		}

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

			var buttonSize = new Vector2(48.0f, 20.0f);
			var guiStartPos = new Vector2(10.0f, 20.0f);
			var guiPos = guiStartPos;
			{
				var rect = addGUIRect_(guiPos, buttonSize);
				if (GUI.Button(rect, "読込"))
				{
					DollEditor.instance.loadData();
				}
				guiPos.x += rect.width;

				rect = addGUIRect_(guiPos, buttonSize);
				if (GUI.Button(rect, "保存"))
				{
					DollEditor.instance.saveData();
				}
				guiPos.x += rect.width + 8.0f;
				rect = addGUIRect_(guiPos, buttonSize);
				if (GUI.Button(rect, "上書"))
				{
					DollEditor.instance.overWriteData();
				}
				guiPos.x += rect.width + 8.0f;

				guiPos.x += 8.0f;
				rect = addGUIRect_(guiPos, new Vector2(64.0f, 20.0f));
				if (GUI.Button(rect, "単保存"))
				{
					DollEditor.instance.saveCurrentMotionData();
				}
				guiPos.x += rect.width + 8.0f;

				bool setting = DollEditor.instance.IsEdit;
				if (mIsEdit.update(ref setting, addGUIRect_(guiPos, new Vector2(96.0f, 16.0f))))
				{
					DollEditor.instance.IsEdit = setting;
				}

				guiPos.y += 24.0f;
				guiPos.x = guiStartPos.x;

				setting = DollEditor.instance.IsApplyTemplate;
				var inRect = addGUIRect_(guiPos, new Vector2(256.0f, 16.0f));
				mIsApplyTemplate.update(ref setting, inRect);
				DollEditor.instance.IsApplyTemplate = setting;
				guiPos.x += inRect.width + 8.0f;

				inRect = addGUIRect_(guiPos, new Vector2(48.0f, 16.0f));
				setting = DollEditor.instance.IsZoom;
				mIsZoom.update(ref setting, inRect);
				DollEditor.instance.IsZoom = setting;
				guiPos.y += 24.0f;
			}

			if (DollEditor.instance.IsEdit && mMotionInput != null)
			{
				//現在編集中のモーションを出力
				MotionData motion = dollObject.getMotionData();
				if (0 < motion.getPartsNum() && DollEditor.instance.EditPart < motion.getPartsNum())
				{
					guiPos.x = guiStartPos.x;
					if (DollEditor.instance.BindDollObject)
					{
						var rect = addGUIRect_(guiPos, new Vector2(320.0f, 24.0f));
						GUI.Label(rect, "Name : [" + DollEditor.instance.EditDollObject.DollName + "]");
						guiPos.y += 16.0f;

						var name = DollEditor.instance.BindPartName;
						if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.BindPartName, ref name, "BindPart", true))
						{
							DollEditor.instance.BindPartName = name;
						}
					}
					//モーション名
					{
						var rect = addGUIRect_(guiPos, new Vector2(320.0f, 24.0f));
						GUI.Label(rect, "Motion: [" + motion.Name + "]");
						guiPos.y += 24.0f;
					}

					//アニメーションの設定
					{
						//繰り返し設定
						bool isRepeat = DollEditor.instance.IsRepeat;
						mIsRepeat.update(ref isRepeat, addGUIRect_(guiPos, new Vector2(96.0f, 16.0f)));
						DollEditor.instance.IsRepeat = isRepeat;
						guiPos.x += 96.0f;

						int keyFrame = DollEditor.instance.EditKeyFrame;
						if (mMotionInput.KeyFrame.update(ref keyFrame, addGUIRect_(guiPos, new Vector2(32.0f, 20.0f))) && 0 <= keyFrame && keyFrame < motion.getKeyLength())
						{
							// The doll plays its motion on from that key.
							dollObject.changeMotion(dollObject.MotionIndex, keyFrame, 0.0f, true);
						}
						guiPos.x += 36.0f;

						int step = motion.getStep(DollEditor.instance.EditKeyFrame);
						if (mMotionInput.Step.update(ref step, addGUIRect_(guiPos, new Vector2(32.0f, 20.0f))))
						{
							motion.setStep(step, DollEditor.instance.EditKeyFrame);
						}
						guiPos.x += 36.0f;

						int skip = motion.getSkip(DollEditor.instance.EditKeyFrame);
						if (mMotionInput.Skip.update(ref skip, addGUIRect_(guiPos, new Vector2(32.0f, 20.0f))))
						{
							motion.setSkip(skip, DollEditor.instance.EditKeyFrame);
						}
						guiPos.x += 48.0f;

						if (GUI.Button(addGUIRect_(guiPos, new Vector2(48.0f, 20.0f)), "追加"))
						{
							DollEditor.instance.EditDollObject.addKeyFrame();
						}
						guiPos.y += 24.0f;
						float barHeight = 12.0f;
						guiPos.x = guiStartPos.x;
						GUI.Box(addGUIRect_(guiPos, new Vector2(256.0f, barHeight)), "");
						MotionData editMotionData = DollEditor.instance.EditDollObject.getMotionData();
						if (1 < editMotionData.getKeyLength())
						{
							float lastStep = editMotionData.getStep(editMotionData.getKeyLength() - 1);
							for (int loop = 0, loopMax = editMotionData.getKeyLength(); loop < loopMax; ++loop)
							{
								float curRate = editMotionData.getStep(loop) / lastStep;
								GUI.DrawTexture(addGUIRect_(guiPos + new Vector2(256.0f * curRate, 0.0f), new Vector2(1.0f, barHeight)), mLineTexture);
							}
							float curStep = DollEditor.instance.EditDollObject.MotionStep;
							float playRate = curStep / lastStep;
							GUI.DrawTexture(addGUIRect_(guiPos + new Vector2(256.0f * playRate, 0.0f), new Vector2(1.0f, barHeight)), mRedLineTexture);
						}

						guiPos.y += 20.0f;
					}
					if (0 < dollObject.getPartsNum())
					{
						//編集中のパーツの設定
						guiPos.x = guiStartPos.x;
						Parts parts = dollObject.getPart(DollEditor.instance.EditPart);
						if (parts != null)
						{
							//ラベル
							{
								var rect = addGUIRect_(guiPos, new Vector2(128.0f, 20.0f));
								GUI.Label(rect, "Part: [" + parts.name + "]");
								guiPos.y += 24.0f;
								guiPos.x = guiStartPos.x;
							}

							//角度の設定
							{
								float value = motion.getAngle(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.Angle, ref value, "Angle", true))
								{
									motion.setAngle(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//オフセットの設定
							{
								var value = motion.getOffset(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.Offset, ref value, "Offset", true))
								{
									motion.setOffset(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//描画順の設定
							{
								var value = motion.getOrder(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.Order, ref value, "Order", true))
								{
									motion.setOrder(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//テクスチャインデックスの設定
							{
								var value = motion.getIndex(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.Index, ref value, "Index", true))
								{
									if (value < 0)
									{
										value = 0;
									}
									motion.setIndex(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//テンプレートデータの設定
							if(GUI.Button(addGUIRect_(guiPos + new Vector2(130.0f, 0.0f), new Vector2(128.0f, 20.0f)), "テンプレート適用"))
							{
								DollEditor.instance.EditDollObject.applyTemplateDataToChildParts(DollEditor.instance.EditMotion, DollEditor.instance.EditKeyFrame, mMotionInput.TemplateIndex.getValue(), DollEditor.instance.EditPart);
							}
							{
								var value = motion.getTemplateIndex(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.TemplateIndex, ref value, "Template", true))
								{
									if (value < 0)
									{
										value = 0;
									}
									motion.setTemplateIndex(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//反転情報
							{
								var frip = motion.getFrip(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								bool settingX = frip.x < 0.0f;
								bool settingY = frip.y < 0.0f;
								bool isFrip = false;
								if (addInputBox_(64, 48, ref guiPos, ref mMotionInput.IsFripX, ref settingX, "IsFripX", true))
								{
									isFrip = true;
								}
								if (addInputBox_(64, 48, ref guiPos, ref mMotionInput.IsFripY, ref settingY, "IsFripY", true))
								{
									isFrip = true;
								}
								if (isFrip)
								{
									var newFrip = new Vector2(settingX ? -1 : 1, settingY ? -1 : 1);
									motion.setFrip(newFrip, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}

							//ラベル
							{
								var rect = addGUIRect_(guiPos, new Vector2(64.0f, 20.0f));
								GUI.Label(rect, "Scale");
								guiPos.x += 64.0f;
								mMotionInput.IsSameScale.update(addGUIRect_(guiPos, new Vector2(48.0f, 20.0f)));
								guiPos.y += 20.0f;
							}


							//スケール情報
							{
								Vector2 tmpGUIPos = guiPos;
								var value = motion.getScaleLT(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (mMotionInput.ScaleLT.update(ref value, addGUIRect_(guiPos, new Vector2(36.0f, 20.0f))))
								{
									if (mMotionInput.IsSameScale.getValue())
									{
										motion.setScaleLT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleLB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
									else
									{
										motion.setScaleLT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
								}

								guiPos.x += 96.0f;
								value = motion.getScaleRT(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (mMotionInput.ScaleRT.update(ref value, addGUIRect_(guiPos, new Vector2(36.0f, 20.0f))))
								{
									if (mMotionInput.IsSameScale.getValue())
									{
										motion.setScaleLT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleLB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
									else
									{
										motion.setScaleRT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
								}
								guiPos.x = tmpGUIPos.x;
								guiPos.y += 32.0f;

								value = motion.getScaleLB(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (mMotionInput.ScaleLB.update(ref value, addGUIRect_(guiPos, new Vector2(36.0f, 20.0f))))
								{
									if (mMotionInput.IsSameScale.getValue())
									{
										motion.setScaleLT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleLB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
									else
									{
										motion.setScaleLB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
								}
								guiPos.x += 96.0f;
								value = motion.getScaleRB(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (mMotionInput.ScaleRB.update(ref value, addGUIRect_(guiPos, new Vector2(36.0f, 20.0f))))
								{
									if (mMotionInput.IsSameScale.getValue())
									{
										motion.setScaleLT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRT(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleLB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
										motion.setScaleRB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
									else
									{
										motion.setScaleRB(value, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
									}
								}
								guiPos.y += 24.0f;
								guiPos.x = guiStartPos.x;
							}

							//ラグドール情報
							{
								bool isRagDoll = motion.isRagDoll(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 48, ref guiPos, ref mMotionInput.IsRagDoll, ref isRagDoll, "RagDoll", true))
								{
									motion.setIsRagDoll(isRagDoll, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
								float dir = motion.getRagDollGravDir(DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								if (addInputBox_(64, 64, ref guiPos, ref mMotionInput.RagDollGravDir, ref dir, "RagDollDir", true))
								{
									motion.setRagDollGravDir(dir, DollEditor.instance.EditPart, DollEditor.instance.EditKeyFrame);
								}
							}
						}
					}

					{
						string eventList = "";
						foreach (EventData elem in motion.EventList)
						{
							eventList += elem.Step.ToString() + ":" + elem.Label + ",";
						}
						if (addInputBox_(64, 64 * 5, ref guiPos, ref mMotionInput.EventList, ref eventList, "Event", true))
						{
							string[] eventDataList = eventList.Split(',');
							motion.ClearEvent();
							foreach (string eventData in eventDataList)
							{
								string[] curData = eventData.Split(':');
								if (curData.Length == 2)
								{
									int curStep = -1;
									if (int.TryParse(curData[0], out curStep))
									{
										string curLabel = curData[1];
										if (curLabel == "") continue;
										motion.AddEvent(curStep, curLabel);
									}
								}
							}
						}
					}
				}
			}

			applyGUIRect_();
			GUI.DragWindow();
		}
	}
}
#endif // UNITY_EDITOR
