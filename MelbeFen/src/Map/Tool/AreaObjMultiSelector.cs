using System.Collections.Generic;
using MelbeFen.Controller;
using MelbeFen.File;
using UnityEngine;

namespace MelbeFen.Map.Tool
{
  /// <summary>
  /// The map editor's selector of areas: its items are MapAreaObjMgr's areas, the last one placed in front.
  /// </summary>
  public class AreaObjMultiSelector : MapObjMultiSelector<MapAreaObjBase>
  {
    public override MapObjectItem<MapAreaObjBase> doCreateItem()
    {
      return new AreaObjectItem(this);
    }

    public override List<MapObjectItem<MapAreaObjBase>> getSortedItems()
    {
      var sorted = new List<MapObjectItem<MapAreaObjBase>>(Items);
      sorted.Reverse();
      return sorted;
    }

    public override int compare(MapAreaObjBase a, MapAreaObjBase b)
    {
      return ReferenceEquals(a, b) ? 0 : -1;
    }

    public override bool isNull(MapObjectItem<MapAreaObjBase> value)
    {
      return value == null || value.getItem() == null;
    }

    /// <summary>
    /// Follows what changed MapAreaObjMgr's list outside the selector (a load, a map change): the items are made
    /// again and the selected areas that are still there stay selected. Every area is drawn while the editor is open.
    /// </summary>
    public void syncItems()
    {
      var areas = MapMgr.instance.AreaObjMgr.AreaList;

      bool is_same = (areas.Count == Items.Count);
      for (int i = 0; is_same && i < areas.Count; ++i)
      {
        is_same = ReferenceEquals(areas[i], Items[i].getItem());
      }
      if (!is_same)
      {
        var selected = new List<MapAreaObjBase>();
        foreach (var item in getSelectedItem())
        {
          selected.Add(item.getItem());
        }
        getSelectedItem().Clear();
        initializeItems(areas);
        foreach (var area in selected)
        {
          setSelectedItem(area);
        }
      }

      foreach (var area in areas)
      {
        area.IsDebugDraw = true;
      }
    }
  }

  /// <summary>
  /// One area seen by the selector: a circle of radius Size.x around its position. A click on empty space places an
  /// area of the editor's current kind at the cursor; the scale handle (the bottom-right corner of the square around
  /// the circle) sets the radius; areas don't turn and take no parent.
  /// </summary>
  public class AreaObjectItem : MapObjectItem<MapAreaObjBase>
  {
    // 新規作成時の半径
    private const float cDefaultRadius = 16.0f;

    private MapAreaObjBase mArea = null;

    public AreaObjectItem(MapObjMultiSelector<MapAreaObjBase> selector) : base(selector)
    {
    }

    public override void setItem(MapAreaObjBase value)
    {
      mArea = value;
    }

    public override MapAreaObjBase getItem()
    {
      return mArea;
    }

    public override bool isEditable()
    {
      return mArea;
    }

    // Each area is a group of its own.
    public override MapAreaObjBase getItemRoot()
    {
      return mArea;
    }

    public override void setItemParent(MapAreaObjBase parent)
    {
      Parent = null;
    }

    public override MapAreaObjBase doCreate()
    {
      System.Type type = null;
      switch (MapEditor.instance.CurrentAreaMode)
      {
        case MapEditor.AreaKind.cStartPos: type = typeof(StartPosLocatorArea); break;
        case MapEditor.AreaKind.cDollCreate: type = typeof(DollCreateArea); break;
        case MapEditor.AreaKind.cChangeBgm: type = typeof(BgmChangeArea); break;
        case MapEditor.AreaKind.cChangeMap: type = typeof(MapChangeArea); break;
      }
      var area = create_(type);
      area.Position = new Vector3(Mouse.Position.x, Mouse.Position.y);
      area.Size = new Vector2(cDefaultRadius, cDefaultRadius);
      MapMgr.instance.AreaObjMgr.regist(area);
      return area;
    }

    // The copy is an area of its own that no list holds, kept out of sight until it is pasted.
    public override void doCopy(ref MapObjectCopyInfo<MapAreaObjBase> dst_copy_info, Vector3 cog_pos)
    {
      var copy = create_(mArea.GetType());
      copyFields_(mArea, copy);
      copy.gameObject.SetActive(false);
      copy.gameObject.hideFlags = HideFlags.HideInHierarchy;
      dst_copy_info.MapObjectItem.setItem(copy);
      dst_copy_info.Offset = new Vector3(mArea.Position.x - cog_pos.x, mArea.Position.y - cog_pos.y);
    }

    // Pasted around the cursor.
    public override void doPaste(MapObjectCopyInfo<MapAreaObjBase> src_copy_info)
    {
      var src = src_copy_info.MapObjectItem.getItem();
      var area = create_(src.GetType());
      copyFields_(src, area);
      area.Position = Mouse.Position + src_copy_info.Offset;
      MapMgr.instance.AreaObjMgr.regist(area);
      setItem(area);
    }

    public override void doMove(Vector3 move)
    {
      mArea.Position += new Vector3(move.x, move.y);
    }

    public override void doScale(Vector3 move)
    {
      // The corner moves out along the diagonal by (x - y) / 2 of the drag.
      var radius = Mathf.Max(1.0f, mArea.Size.x + (move.x - move.y) * 0.5f);
      mArea.Size = new Vector2(radius, radius);
    }

    // Areas don't turn: a drag on the pivot handle (which covers a small area) moves it.
    public override void doRotate(Vector3 move)
    {
      doMove(move);
    }

    public override void doDelete()
    {
      MapMgr.instance.AreaObjMgr.remove(mArea);
      GameObject.Destroy(mArea.gameObject);
    }

    public override bool isInside(Vector3 pos)
    {
      return mArea && (new Vector2(pos.x, pos.y) - new Vector2(mArea.Position.x, mArea.Position.y)).magnitude <= mArea.Size.x;
    }

    public override Vector3 getPivot()
    {
      return mArea ? new Vector3(mArea.Position.x, mArea.Position.y) : Vector3.zero;
    }

    public override Vector3 getTL()
    {
      return corner_(-1.0f, 1.0f);
    }

    public override Vector3 getTR()
    {
      return corner_(1.0f, 1.0f);
    }

    public override Vector3 getBL()
    {
      return corner_(-1.0f, -1.0f);
    }

    public override Vector3 getBR()
    {
      return corner_(1.0f, -1.0f);
    }

    public override GameObject getGameObject()
    {
      return mArea ? mArea.gameObject : null;
    }

    private Vector3 corner_(float x, float y)
    {
      var radius = mArea ? mArea.Size.x : 0.0f;
      return getPivot() + new Vector3(x * radius, y * radius);
    }

    private static MapAreaObjBase create_(System.Type type)
    {
      var area = (MapAreaObjBase)new GameObject(type.Name).AddComponent(type);
      area.IsDebugDraw = true;
      return area;
    }

    // Through the area's own save and load, so that every field of its kind goes along.
    private static void copyFields_(MapAreaObjBase src, MapAreaObjBase dst)
    {
      var node = new RawData.Node("Area");
      src.saveData(ref node);
      dst.loadData(node);
    }
  }
}
