/*
 * Keeps a list of map objects, each wrapped in a MapObjectItem, and update, called once per frame,
 * turns keyboard and mouse input into selecting, creating, deleting, cutting, copying, pasting,
 * moving, scaling, rotating and parenting them. It then queues outlines and handles for drawing.
 * Subclasses supply item creation, front-to-back ordering, comparison of wrapped values and the
 * null test through the virtual hooks, and the items call back into this selector for Items,
 * compare and isNull. Items is the shared list that addItem, deletion and paste change,
 * mSelectedItem holds entries of Items, and mCopyInfo keeps the clipboard between a copy and any
 * number of pastes.
 */
using System;
using System.Collections.Generic;
using MelbeFen.Controller;
using UnityEngine;
using MelbeFen.Graphics.Primitive;

namespace MelbeFen.Map.Tool
{
  /// <summary>
  /// The base hooks return null, -1 or false, so a subclass overrides doCreateItem, getSortedItems
  /// and compare before addItem or update can work on real objects.
  /// </summary>
  public class MapObjMultiSelector<Type>
  {
    // 全オブジェクトのリスト
    public List<MapObjectItem<Type>> Items = new List<MapObjectItem<Type>>();

    // 選択中のオブジェクト
    private List<MapObjectItem<Type>> mSelectedItem = new List<MapObjectItem<Type>>();

    // コピー中のオブジェクト
    private List<MapObjectCopyInfo<Type>> mCopyInfo = new List<MapObjectCopyInfo<Type>>();

    // 次選択するインデックス
    private int mSelectIndex = 0;

    // 複数選択モード中か
    private bool mIsMultiSelectMode = false;

    // 親選択モード中か
    private bool mIsParentSelectMode = false;

    // どの操作中か判別用
    private enum CtrlMode
    {
      cNone,
      cMove,
      cScale,
      cRotate
    };

    /// <summary>
    /// Chosen on a left click and read every frame while dragging; a click on a tool window resets
    /// it to cNone.
    /// </summary>
    private CtrlMode mCtrlMode = CtrlMode.cNone;

    // MapObjectItem生成
    public virtual MapObjectItem<Type> doCreateItem()
    {
      return null;
    }

    // 整列済みリストを取得
    public virtual List<MapObjectItem<Type>> getSortedItems()
    {
      // Expected in front-to-back order, since getFrontItem_ iterates this result and treats its
      // first hit as the topmost item.
      return null;
    }

    // 比較関数
    public virtual int compare(Type a, Type b)
    {
      // Zero means both values are the same object; with this default nothing ever matches, so
      // searchItem finds nothing and no parents get linked.
      return -1;
    }

    public virtual bool isNull(MapObjectItem<Type> value)
    {
      return false;
    }

    /// <summary>
    /// A non-null value is wrapped as it is; otherwise the wrapper builds its own through doCreate.
    /// A null from either factory leaves Items unchanged.
    /// </summary>
    public void addItem(Type inner_item)
    {
      var item = doCreateItem();
      if (item != null)
      {
        if (inner_item != null)
        {
          item.setItem(inner_item);
          Items.Add(item);
        }
        else
        {
          var create_object = item.doCreate();
          if (create_object != null)
          {
            item.setItem(create_object);
            Items.Add(item);
          }
        }
      }
    }

    public List<MapObjectItem<Type>> getSelectedItem()
    {
      return mSelectedItem;
    }

    public void initializeItems(IReadOnlyList<Type> item_list)
    {
      Items.Clear();
      foreach (var item in item_list)
      {
        addItem(item);
      }

      // Second pass, once every wrapper exists: each item whose wrapped value names a parent is
      // linked to the wrapper holding an equal value, and the Parent setter writes the link back
      // into the wrapped value. With several matches the last one wins.
      foreach (var self_item in Items)
      {
        if (self_item.getItemParent() != null)
        {
          foreach (var search_item in Items)
          {
            if (compare(self_item.getItemParent(), search_item.getItem()) == 0)
            {
              self_item.Parent = search_item;
            }
          }
        }
      }
      // The counts differ when some inputs produced no wrapper, e.g. because doCreateItem returned
      // null.
      if (item_list.Count != Items.Count)
      {
        UnityEngine.Debug.Log("WTF");
      }
    }

    /// <summary>
    /// Linear scan that returns the first wrapper whose value compares equal, or null.
    /// </summary>
    public MapObjectItem<Type> searchItem(Type inner_item)
    {
      foreach (var item in Items)
      {
        if (compare(item.getItem(), inner_item) == 0)
        {
          return item;
        }
      }

      return null;
    }

    /// <summary>
    /// Adds to the current selection without clearing it; unknown values, already selected ones and
    /// non-editable ones are ignored.
    /// </summary>
    public void setSelectedItem(Type inner_item)
    {
      var item = searchItem(inner_item);
      if (item != null)
      {
        if (mSelectedItem.IndexOf(item) < 0)
        {
          setSelectedItem_(item);
          return;
        }
      }
    }

    private void setSelectedItem_(MapObjectItem<Type> item)
    {
      // 編集不可能な場合は選択させない
      if (item.isEditable() == false) return;

      if (mSelectedItem.IndexOf(item) < 0)
      {
        mSelectedItem.Add(item);
      }
    }

    private void deleteItem_(MapObjectItem<Type> item)
    {
      // 編集不可能な場合は破壊させない
      if (item.isEditable() == false) return;

      // The item leaves the scene, the selection and Items, and the loop below detaches its
      // children, so no remaining Parent points at it.
      item.doDelete();
      mSelectedItem.Remove(item);
      Items.Remove(item);

      // 親子関係を無効化する
      foreach (var self_item in Items)
      {
        if (self_item.Parent == item)
        {
          self_item.Parent = null;
        }
      }
    }

    /// <summary>
    /// Non-editable items are skipped for deletion, but the final Clear still deselects them.
    /// </summary>
    private void deleteSelectedItem_()
    {
      foreach (var item in mSelectedItem)
      {
        // 編集不可能な場合は破壊させない
        if (item.isEditable() == false) continue;

        item.doDelete();
        Items.Remove(item);

        // 親子関係を無効化する
        foreach (var self_item in Items)
        {
          if (self_item.Parent == item)
          {
            self_item.Parent = null;
          }
        }
      }
      mSelectedItem.Clear();
    }

    // posを含むものを前から検索
    private List<MapObjectItem<Type>> getFrontItem_(Vector3 pos)
    {
      var front_list = new List<MapObjectItem<Type>>();
      foreach (var item in getSortedItems())
      {
        if (item.isInside(pos))
        {
          front_list.Add(item);
        }
      }
      return front_list;
    }

    // list中の重心を求める
    private Vector3 calcCenterOfGravity_(List<MapObjectItem<Type>> list)
    {
      // Mean of the pivots, e.g. pivots (0,0,0) and (4,2,0) give (2,1,0); an empty list yields
      // zero instead of dividing by zero.
      var center = Vector3.zero;
      if (list.Count == 0)
      {
        return center;
      }
      foreach (var item in list)
      {
        center += item.getPivot();
      }
      center /= list.Count;

      return center;
    }

    #region control
    private bool isSelected_()
    {
      return mSelectedItem.Count > 0;
    }

    private bool isCtrl_()
    {
      return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    private bool isShift_()
    {
      return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }

    /// <summary>
    /// Angle of the single selected item at the moment a rotate-handle click began.
    /// </summary>
    public float RotateStartAngle { get; private set; }

    private void copyItem_(bool is_delete)
    {
      // A new copy replaces the clipboard, so the GameObjects built for the previous copy are
      // destroyed first.
      foreach (var copy_info in mCopyInfo)
      {
        GameObject.Destroy(copy_info.MapObjectItem.getGameObject());
      }
      mCopyInfo.Clear();

      var cog_pos = calcCenterOfGravity_(getSelectedItem());

      // The whole linked group of each selected item is copied, without duplicates, so copying one
      // child also copies its root and siblings.
      var linked_items = new List<MapObjectItem<Type>>();
      foreach (var selected_item in getSelectedItem())
      {
        foreach (var link_item in selected_item.getLinkedItem())
        {
          if (linked_items.IndexOf(link_item) < 0)
          {
            linked_items.Add(link_item);
          }
        }
      }

      foreach (var link_item in linked_items)
      {
        var new_copy_info = new MapObjectCopyInfo<Type>();
        new_copy_info.MapObjectItem = doCreateItem();
        link_item.doCopy(ref new_copy_info, cog_pos);
        // Points at the original parent only long enough for the loop below to find its position
        // in linked_items.
        new_copy_info.MapObjectItem.Parent = link_item.Parent;
        mCopyInfo.Add(new_copy_info);
      }

      // ParentIndex is found in linked_items, whose order matches mCopyInfo, so pasteItem_ can
      // rebuild links by index. A parent outside the group gives -1.
      foreach (var copy_info in mCopyInfo)
      {
        var parent_item = copy_info.MapObjectItem.Parent;
        if (parent_item != null)
        {
          copy_info.ParentIndex = linked_items.IndexOf(parent_item);
        }
      }

      // For a cut, the originals are deleted after the copies exist; non-editable ones remain
      // because deleteItem_ skips them.
      if (is_delete)
      {
        foreach (var link_item in linked_items)
        {
          deleteItem_(link_item);
        }
      }
    }

    private void pasteItem_()
    {
      // Each paste builds fresh wrappers from the same clipboard, and the new items join the
      // current selection rather than replacing it.
      var new_items = new List<MapObjectItem<Type>>();
      foreach (var copy_info in mCopyInfo)
      {
        var new_item = doCreateItem();
        new_item.doPaste(copy_info);

        Items.Add(new_item);
        setSelectedItem_(new_item);

        new_items.Add(new_item);
      }

      // A separate pass because a child may come before its parent: ParentIndex 2 on the first
      // entry links new_items[0] to new_items[2], which exists only after the loop above.
      var item_index = 0;
      foreach (var copy_info in mCopyInfo)
      {
        var parent_index = copy_info.ParentIndex;
        if (parent_index >= 0)
        {
          new_items[item_index].Parent = new_items[parent_index];
        }
        ++item_index;
      }
    }

    public virtual void update()
    {
      // 座標を動かした場合は選択するインデックスを初期化
      if ((Mouse.Position - Mouse.GetPreClickPos(Mouse.Button.Left)).sqrMagnitude > 10.0f)
      {
        // A squared distance above 10 means the cursor has moved more than about 3.2 units from
        // the last left click, so cycling restarts at the topmost item.
        mSelectIndex = 0;
      }

      // Shortcuts and clicks are handled only while no tool window has focus.
      if (MapEditor.instance.isFocusWindow() == false)
      {
        // ctrl + x : カット
        // ctrl + c : コピー
        // ctrl + v : ペースト
        if (isCtrl_())
        {
          if (Input.GetKeyDown(KeyCode.X))
          {
            copyItem_(true);
          }
          if (Input.GetKeyDown(KeyCode.C))
          {
            copyItem_(false);
          }
          if (Input.GetKeyDown(KeyCode.V))
          {
            pasteItem_();
          }
        }

        // p : 親の設定
        mIsParentSelectMode = Input.GetKey(KeyCode.P);

        // delete : 削除
        if (Input.GetKeyDown(KeyCode.Delete))
        {
          deleteSelectedItem_();
        }

        // 右クリック : 削除
        if (Mouse.IsPushMouse(Mouse.Button.Right))
        {
          // Only the topmost item under the cursor is deleted; if it is not editable, deleteItem_
          // leaves it in place.
          var front_list = getFrontItem_(Mouse.Position);

          if (front_list.Count > 0)
          {
            deleteItem_(front_list[0]);
          }
        }

        // 左クリック : 選択or新規作成
        if (Mouse.IsPushMouse(Mouse.Button.Left))
        {
          // A click defaults to moving; the handle checks below can switch it to rotate or scale.
          mCtrlMode = CtrlMode.cMove;

          var do_control = false;
          var is_handle_ctrl_mode = false;

          // Handles exist only for a single selection: within 20×Zoom of the pivot starts
          // rotating, within 5×Zoom of the bottom-right corner starts scaling, and scaling wins
          // where both overlap because it is tested second.
          if (isSelected_() && mSelectedItem.Count == 1)
          {
            var selected_item = mSelectedItem[0];

            var pivot = selected_item.getPivot();
            var v = Mouse.Position - pivot;

            if (v.magnitude < 20.0f * CameraSetting.Zoom)
            {
              mCtrlMode = CtrlMode.cRotate;
              do_control = true;
              is_handle_ctrl_mode = true;
              RotateStartAngle = selected_item.getAngle();
            }

            var br = selected_item.getBR();
            v = Mouse.Position - br;

            if (v.magnitude < 5.0f * CameraSetting.Zoom)
            {
              mCtrlMode = CtrlMode.cScale;
              do_control = true;
              is_handle_ctrl_mode = true;
            }
          }

          // クリックした位置を含むものを前から検索し、「一番上にあるもの」「2番目にあるもの」…というように選んでいく
          var select_index = 0;
          // Every hit is counted, editable or not, and only the hit at position mSelectIndex can
          // be picked; clicking three stacked items repeatedly picks the first, second, third,
          // then the first again.
          var front_list = getFrontItem_(Mouse.Position);
          foreach (var item in front_list)
          {
            if (mSelectIndex == select_index && item.isEditable())
            {
              // 制御モード中は制御したいので選択は操作しない
              if (is_handle_ctrl_mode == false)
              {
                if (mIsParentSelectMode)
                {
                  foreach (var selected_item in mSelectedItem)
                  {
                    selected_item.Parent = item;
                  }
                }
                else
                {
                  // Shiftを押していない時は別の位置をクリックしたら選択	
                  if (isShift_() == false && mSelectedItem.IndexOf(item) < 0)
                  {
                    mSelectedItem.Clear();
                  }

                  setSelectedItem_(item);
                }
              }
              do_control = true;
            }
            ++select_index;
          }
          if (select_index > 0)
          {
            mSelectIndex = (mSelectIndex + 1) % select_index;
          }

          // 選択アイテムが無い場合、Shiftを押していない時は新規アイテムを作成
          if (mSelectedItem.Count == 0 && isShift_() == false)
          {
            // When the click leaves nothing selected, a new object is created; passing
            // default(Type) sends addItem down its doCreate branch when that default is null. The
            // new object is not selected.
            addItem(default(Type));
          }

          // 操作しない、かつ何も選択してない時
          if (do_control == false)
          {
            // In parent mode, a click on empty space clears the parent of every selected item.
            if (mIsParentSelectMode)
            {
              foreach (var selected_item in mSelectedItem)
              {
                selected_item.Parent = null;
              }
            }
            else if (isShift_())
            {
              // Shift前提で始める複数選択モード
              mIsMultiSelectMode = true;
            }
            else
            {
              // 他を選択開始したら選択リセット
              mSelectedItem.Clear();
            }
          }
        }
      }

      // ドラッグ選択
      if (mIsMultiSelectMode)
      {
        // ドラッグ中
        if (Mouse.IsDrag(Mouse.Button.Left, 1.0f))
        {
          // 範囲表示
          if (Mouse.GetDragStartPos(Mouse.Button.Left).IsValid)
          {
            var start_pos = Mouse.GetDragStartPos(Mouse.Button.Left).Value;
            var move = Mouse.GetDragVector(Mouse.Button.Left);
            PrimitiveDrawer.AddRect(new Rect(start_pos, move), Color.white);
          }
        }

        // ドラッグ終わり
        if (Mouse.IsEndDrag(Mouse.Button.Left))
        {
          var x = Mouse.GetDragVector(Mouse.Button.Left).x;
          var y = Mouse.GetDragVector(Mouse.Button.Left).y;

          if (Mouse.GetDragStartPos(Mouse.Button.Left).IsValid)
          {
            // The y component is negated so the box spans from the drag start to its end, and
            // Contains with allowInverse accepts negative sizes; e.g. start (100,100) and drag
            // (50,-30) give a box covering x 100–150 and y 70–100.
            var rect = new Rect(Mouse.GetDragStartPos(Mouse.Button.Left).Value + new Vector3(0.0f, y), new Vector2(x, -y));
            foreach (var item in Items)
            {
              // Only items with all four corners inside the box are added, and earlier selections
              // are kept.
              if (rect.Contains(item.getTL(), true) && rect.Contains(item.getTR(), true) && rect.Contains(item.getBL(), true) && rect.Contains(item.getBR(), true))
              {
                setSelectedItem_(item);
              }
            }

            mIsMultiSelectMode = false;
          }
        }
      }

      // A click on a tool window ends any control mode, so dragging there leaves map objects
      // alone.
      if (MapEditor.instance.isFocusWindow() && Mouse.IsPushMouse(Mouse.Button.Left))
      {
        mCtrlMode = CtrlMode.cNone;
      }

      // ドラッグ中の処理
      if (Mouse.IsDrag(Mouse.Button.Left, 1.0f))
      {
        // ドラッグによる操作中
        switch (mCtrlMode)
        {
          // Mouse.Move is applied on each frame of the drag, so the selection follows the cursor;
          // during a box selection nothing moves.
          case CtrlMode.cMove:
            if (mIsMultiSelectMode == false)
            {
              foreach (var selected_item in mSelectedItem)
              {
                selected_item.doMove(Mouse.Move);
              }
            }
            break;

          case CtrlMode.cScale:
            if (mSelectedItem.Count == 1)
            {
              var selected_item = mSelectedItem[0];
              selected_item.doScale(Mouse.Move);
            }
            break;

          case CtrlMode.cRotate:
            if (mSelectedItem.Count == 1)
            {
              var selected_item = mSelectedItem[0];
              selected_item.doRotate(Mouse.Move);
            }
            break;
        }
      }

      // 選択中のものを表示
      if (isSelected_())
      {
        foreach (var selected_item in mSelectedItem)
        {
          PrimitiveDrawer.AddRect(selected_item.getTL(), selected_item.getTR(), selected_item.getBL(), selected_item.getBR(), Color.white);
        }
        // The red sphere and green cube sit on the rotate and scale hit areas tested on click,
        // scaled by Zoom in the same way; a multi-selection shows a yellow cross at its centroid
        // instead.
        if (mSelectedItem.Count == 1)
        {
          var selected_item = mSelectedItem[0];

          PrimitiveDrawer.AddSphere(selected_item.getPivot(), 4.0f * CameraSetting.Zoom, Color.red);
          PrimitiveDrawer.AddCube(selected_item.getBR(), Vector3.one * 6.0f * CameraSetting.Zoom, Color.green);
        }
        else
        {
          var cog_pos = calcCenterOfGravity_(getSelectedItem());
          PrimitiveDrawer.AddCube(cog_pos, new Vector3(8.0f, 1.0f) * CameraSetting.Zoom, Color.yellow);
          PrimitiveDrawer.AddCube(cog_pos, new Vector3(1.0f, 8.0f) * CameraSetting.Zoom, Color.yellow);
        }
      }

      // 現在の座標のタイルを取得
      MapObjectItem<Type> cursor_item = null;
      {
        // Same search as a click, but mSelectIndex has already advanced, so the red outline marks
        // the item the next click would pick.
        int select_index = 0;
        var front_list = getFrontItem_(Mouse.Position);
        foreach (var item in front_list)
        {
          if (mSelectIndex == select_index && item.isEditable())
          {
            cursor_item = item;
          }
          ++select_index;
        }

        if (cursor_item != null)
        {
          PrimitiveDrawer.AddRect(cursor_item.getTL(), cursor_item.getTR(), cursor_item.getBL(), cursor_item.getBR(), Color.red);
        }

        if (mIsParentSelectMode)
        {
          // Each selected item gets a line to the prospective parent, or to the cursor when no
          // editable item is under it.
          var parent_pos = (cursor_item == null) ? Mouse.Position : cursor_item.getPivot();
          foreach (var selected_item in mSelectedItem)
          {
            PrimitiveDrawer.AddLine(selected_item.getPivot(), parent_pos, new Color(1.0f, 1.0f, 0.0f, 0.5f));
          }
        }

        // The groups of the hovered item and of the selection are shown together: a member with no
        // parent gets a red dot, and one with a parent gets a yellow dot and a line to it.
        var linked_items = new List<MapObjectItem<Type>>();
        if (cursor_item != null)
        {
          var link_list = cursor_item.getLinkedItem();
          if (link_list != null)
          {
            foreach (var link_item in link_list)
            {
              if (linked_items.IndexOf(link_item) < 0)
              {
                linked_items.Add(link_item);
              }
            }
          }
        }
        foreach (var selected_item in getSelectedItem())
        {
          var link_list = selected_item.getLinkedItem();
          if (link_list != null)
          {
            foreach (var link_item in link_list)
            {
              if (linked_items.IndexOf(link_item) < 0)
              {
                linked_items.Add(link_item);
              }
            }
          }
        }

        foreach (var link_item in linked_items)
        {
          var parent_item = link_item.Parent;
          if (parent_item == null)
          {
            PrimitiveDrawer.AddSphere(link_item.getPivot(), 3.0f, Color.red);
          }
          else
          {
            PrimitiveDrawer.AddSphere(link_item.getPivot(), 3.0f, Color.yellow);

            PrimitiveDrawer.AddLine(link_item.getPivot(), parent_item.getPivot(), Color.yellow);
          }
        }
      }
    }
    #endregion
  }
}
