/*
 * Base wrapper through which the selector handles any map value the same way. Subclasses override
 * its hooks for geometry, editing, copying and parent links, while the base keeps Parent in step
 * with the wrapped value and finds linked groups through the owning selector. Each default here is
 * a no-op or returns zero, null or false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Map.Tool
{
  public class MapObjectItem<Type>
  {
    private MapObjectItem<Type> mParent = null;

    /// <summary>
    /// The selector is kept so Parent and getLinkedItem can use its isNull, compare and Items.
    /// </summary>
    public MapObjectItem(MapObjMultiSelector<Type> selector)
    {
      Selector = selector;
    }

    protected MapObjMultiSelector<Type> Selector { get; private set; }

    public virtual void setItem(Type value)
    {
    }

    public virtual Type getItem()
    {
      return default(Type);
    }

    // 選択対象になるかどうか
    public virtual bool isEditable()
    {
      return false;
    }

    // 親子関係
    public MapObjectItem<Type> Parent
    {
      get { return mParent; }
      // Setting Parent also writes the link into the wrapped value: resetItemParent when the
      // selector's isNull accepts the new value, otherwise setItemParent with that wrapper's
      // value.
      set
      {
        mParent = value;

        if (Selector.isNull(value))
        {
          resetItemParent();
        }
        else
        {
          setItemParent(value.getItem());
        }
      }
    }

    // 最上位親を求める
    public virtual Type getItemRoot()
    {
      return default(Type);
    }

    // 親子関係の設定
    public virtual void setItemParent(Type parent)
    {
    }

    // 親子関係の解除
    public virtual void resetItemParent()
    {
    }

    // 親子関係の取得
    public virtual Type getItemParent()
    {
      return default(Type);
    }

    // まとまった子(関係あるもの)を求める
    public virtual List<MapObjectItem<Type>> getLinkedItem()
    {
      // Gathers every item in the selector whose root compares equal to this item's root, normally
      // including this item itself; items with a null root are never added.
      var root_list = new List<MapObjectItem<Type>>();

      var my_root = getItemRoot();
      foreach (var item in Selector.Items)
      {
        if (item.getItemRoot() == null) continue;
        if (Selector.compare(item.getItemRoot(), my_root) == 0)
        {
          if (root_list.IndexOf(item) < 0)
          {
            root_list.Add(item);
          }
        }
      }

      return root_list;
    }

    // 新規作成
    public virtual Type doCreate()
    {
      return default(Type);
    }

    // コピーを取得
    public virtual void doCopy(ref MapObjectCopyInfo<Type> dst_copy_info, Vector3 cog_pos)
    {
    }

    // コピーのペースト
    public virtual void doPaste(MapObjectCopyInfo<Type> src_copy_info)
    {
    }

    // 移動
    public virtual void doMove(Vector3 move)
    {
    }

    // 拡縮
    public virtual void doScale(Vector3 move)
    {
    }

    // 回転開始
    public virtual void doStartRotate()
    {
    }

    // 回転
    public virtual void doRotate(Vector3 move)
    {
    }

    // 削除
    public virtual void doDelete()
    {
    }

    // 内包するか判定
    public virtual bool isInside(Vector3 pos)
    {
      return false;
    }

    public virtual Vector3 getPivot()
    {
      return Vector3.zero;
    }

    public virtual float getAngle()
    {
      return 0.0f;
    }

    public virtual Vector3 getTL()
    {
      return Vector3.zero;
    }

    public virtual Vector3 getTR()
    {
      return Vector3.zero;
    }

    public virtual Vector3 getBL()
    {
      return Vector3.zero;
    }

    public virtual Vector3 getBR()
    {
      return Vector3.zero;
    }

    public virtual GameObject getGameObject()
    {
      return null;
    }
  }

  public class MapObjectCopyInfo<Type>
  {
    public MapObjectItem<Type> MapObjectItem = null;
    public Vector3 Offset = Vector3.zero;
    /// <summary>
    /// -1 means the copied item had no parent inside the copied group.
    /// </summary>
    public int ParentIndex = -1;
  }
}
