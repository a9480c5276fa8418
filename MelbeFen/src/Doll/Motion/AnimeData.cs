/*
 * Plain data holders: pose values for one part, a key's step and skip timing, and a labelled event
 * tied to a step.
 */
using UnityEngine;
using MelbeFen.Doll;
using System;

namespace MelbeFen.Doll.Motion
{
	class PartData
	{
		public float Angle = 0.0f;
		public int Order = 0;
		public Vector2 Offset = new Vector2(0.0f, 0.0f);
		public int Index = 0;
		public int TemplateIndex = 0;

		//ラグドール設定
		public bool IsRagDoll = false;
		public float RagDollGravDir = -90.0f;

		public Vector2 ScaleLT;
		public Vector2 ScaleRT;
		public Vector2 ScaleLB;
		public Vector2 ScaleRB;
		/// <summary>
		/// A negative component means that axis is flipped; the motion editor writes -1 or 1 per
		/// axis.
		/// </summary>
		public Vector2 Frip;
	}

	class BaseData
	{
		public int Step = 0;
		public int Skip = 1;
	}

	/// <summary>
	/// イベントを行う
	/// </summary>
	public class EventData
	{
		public string Label = "";
		public int Step = -1;
	}
}
