using System.Collections.Generic;
using MelbeFen.Controller;
using UnityEngine;

namespace MelbeFen.Map.Tool
{
  /// <summary>
  /// The map editor's selector of tiles: its items are TileMgr's tiles, front first as they are drawn.
  /// </summary>
  public class TileObjMultiSelector : MapObjMultiSelector<Tile>
  {
    // TileMgr's list as it was at the last sync, to see whose index moved since
    private List<Tile> mKnownTiles = new List<Tile>();

    public override MapObjectItem<Tile> doCreateItem()
    {
      return new TileObjectItem(this);
    }

    public override List<MapObjectItem<Tile>> getSortedItems()
    {
      var sorted = new List<MapObjectItem<Tile>>();
      foreach (var tile in MapMgr.instance.TileMgr.getTileListSortByDrawOrder())
      {
        var item = searchItem(tile);
        if (item != null)
        {
          sorted.Add(item);
        }
      }
      return sorted;
    }

    public override int compare(Tile a, Tile b)
    {
      return ReferenceEquals(a, b) ? 0 : -1;
    }

    public override bool isNull(MapObjectItem<Tile> value)
    {
      return value == null || value.getItem() == null;
    }

    /// <summary>
    /// Follows what changed TileMgr's list outside the selector (a load, a deleted sheet): the items are made again
    /// and the selected tiles that are still there stay selected. Then a tile whose parent is gone loses it, and a
    /// tile whose parent's index moved (tiles before it were deleted) takes the new index, which the save writes.
    /// </summary>
    public void syncItems()
    {
      var tiles = MapMgr.instance.TileMgr.getTileList();

      if (!isSame_(tiles))
      {
        var selected = new List<Tile>();
        foreach (var item in getSelectedItem())
        {
          selected.Add(item.getItem());
        }
        getSelectedItem().Clear();
        initializeItems(tiles);
        foreach (var tile in selected)
        {
          setSelectedItem(tile);
        }
      }

      foreach (var tile in tiles)
      {
        var parent = tile.Parent;
        if (ReferenceEquals(parent, null))
        {
          continue;
        }
        var index = indexOf_(tiles, parent);
        if (index < 0)
        {
          searchItem(tile).Parent = null;
        }
        else if (0 <= indexOf_(mKnownTiles, parent) && index != indexOf_(mKnownTiles, parent))
        {
          tile.Parent = parent;
        }
      }
      mKnownTiles = new List<Tile>(tiles);
    }

    private bool isSame_(IReadOnlyList<Tile> tiles)
    {
      if (tiles.Count != Items.Count)
      {
        return false;
      }
      for (int i = 0; i < tiles.Count; ++i)
      {
        if (!ReferenceEquals(tiles[i], Items[i].getItem()))
        {
          return false;
        }
      }
      return true;
    }

    private static int indexOf_(IReadOnlyList<Tile> tiles, Tile tile)
    {
      for (int i = 0; i < tiles.Count; ++i)
      {
        if (ReferenceEquals(tiles[i], tile))
        {
          return i;
        }
      }
      return -1;
    }
  }

  /// <summary>
  /// One tile seen by the selector. A click on empty space paints a tile of the current sheet at the cursor; the
  /// handles turn it (one degree a unit of horizontal drag) and scale it (its bottom-right corner follows the
  /// cursor); its parent is Tile.Parent, which a child keeps following at the offset it has when it is moved.
  /// </summary>
  public class TileObjectItem : MapObjectItem<Tile>
  {
    private Tile mTile = null;

    public TileObjectItem(MapObjMultiSelector<Tile> selector) : base(selector)
    {
    }

    public override void setItem(Tile value)
    {
      mTile = value;
    }

    public override Tile getItem()
    {
      return mTile;
    }

    // A tile on a layer hidden in the layer window can't be picked.
    public override bool isEditable()
    {
      return mTile && (TileLayerWindow.instance == null || TileLayerWindow.instance.isVisible(mTile.Layer));
    }

    public override Tile getItemRoot()
    {
      return mTile ? mTile.Root : null;
    }

    public override void setItemParent(Tile parent)
    {
      if (!mTile)
      {
        return;
      }
      // A parent that is this tile or one of its children would close a loop, so the parent it had stays.
      if (isInChain_(parent, mTile))
      {
        Parent = Selector.searchItem(mTile.Parent);
        return;
      }
      if (mTile.Parent != parent)
      {
        mTile.Parent = parent;
      }
    }

    public override void resetItemParent()
    {
      if (mTile)
      {
        mTile.Parent = null;
      }
    }

    public override Tile getItemParent()
    {
      return mTile ? mTile.Parent : null;
    }

    public override Tile doCreate()
    {
      // Only a sheet of the image list paints, so that the tile is saved with its index.
      var tile_mgr = MapMgr.instance.TileMgr;
      foreach (var info in tile_mgr.getTileSpriteInfo())
      {
        if (info.Path == MapEditor.instance.CurrentTilePath)
        {
          var tile = Tile.Create().AddComponent<Tile>();
          tile.loadImage(info.Path, info.Num, MapEditor.instance.CurrentTileCenter);
          tile_mgr.entryTile(tile, Mouse.Position);
          return tile;
        }
      }
      return null;
    }

    // The copy is a tile of its own that no list holds, kept out of sight until it is pasted.
    public override void doCopy(ref MapObjectCopyInfo<Tile> dst_copy_info, Vector3 cog_pos)
    {
      var copy = Tile.Create().AddComponent<Tile>();
      copy.paramCopy(mTile);
      copy.Color = mTile.Color;
      copy.gameObject.SetActive(false);
      copy.gameObject.hideFlags = HideFlags.HideInHierarchy;
      dst_copy_info.MapObjectItem.setItem(copy);
      dst_copy_info.Offset = new Vector3(mTile.Position.x - cog_pos.x, mTile.Position.y - cog_pos.y);
    }

    // Pasted around the cursor; the selector gives it its parent among the pasted tiles afterwards.
    public override void doPaste(MapObjectCopyInfo<Tile> src_copy_info)
    {
      var src = src_copy_info.MapObjectItem.getItem();
      // The sheet may have been deleted since the copy.
      if (src.getSpriteIndex() < 0)
      {
        return;
      }
      var tile = Tile.Create().AddComponent<Tile>();
      tile.paramCopy(src);
      tile.Color = src.Color;
      tile.Parent = null;
      MapMgr.instance.TileMgr.entryTile(tile, Mouse.Position + src_copy_info.Offset);
      setItem(tile);
    }

    public override void doMove(Vector3 move)
    {
      // A tile whose parent moves along follows it.
      if (isParentSelected_())
      {
        return;
      }
      mTile.Position += new Vector3(move.x, move.y);
      keepParentOffset_();
    }

    public override void doScale(Vector3 move)
    {
      // The move along the tile's own x and y axes, against the corner's distance from the pivot along them.
      var angle = mTile.Angle;
      var axis_x = new Vector3(Math.lengthdir_x(1.0f, angle), Math.lengthdir_y(1.0f, angle));
      var axis_y = new Vector3(Math.lengthdir_x(1.0f, angle - 90.0f), Math.lengthdir_y(1.0f, angle - 90.0f));
      var corner = getBR() - getPivot();
      var scale = mTile.Scale;
      var length_x = Math.dotProduct(corner, axis_x);
      var length_y = Math.dotProduct(corner, axis_y);
      if (Mathf.Abs(length_x) > 0.001f)
      {
        scale.x *= (length_x + Math.dotProduct(move, axis_x)) / length_x;
      }
      if (Mathf.Abs(length_y) > 0.001f)
      {
        scale.y *= (length_y + Math.dotProduct(move, axis_y)) / length_y;
      }
      mTile.Scale = scale;
    }

    public override void doRotate(Vector3 move)
    {
      // A drag to the right turns it clockwise.
      mTile.Angle -= move.x;
      keepParentOffset_();
    }

    public override void doDelete()
    {
      MapMgr.instance.TileMgr.deleteTile(mTile);
    }

    public override bool isInside(Vector3 pos)
    {
      return hasImage_() && mTile.isContain(pos);
    }

    // Where the tile is drawn: its position moved by its scroll, as its corners are.
    public override Vector3 getPivot()
    {
      if (!mTile)
      {
        return Vector3.zero;
      }
      var camera = CameraSetting.GetPosition();
      return new Vector3(mTile.Position.x + camera.x * (1.0f - mTile.ScrollAmount.x), mTile.Position.y + camera.y * (1.0f - mTile.ScrollAmount.y));
    }

    public override float getAngle()
    {
      return mTile.Angle;
    }

    public override Vector3 getTL()
    {
      return hasImage_() ? (Vector3)mTile.getTL() : getPivot();
    }

    public override Vector3 getTR()
    {
      return hasImage_() ? (Vector3)mTile.getTR() : getPivot();
    }

    public override Vector3 getBL()
    {
      return hasImage_() ? (Vector3)mTile.getBL() : getPivot();
    }

    public override Vector3 getBR()
    {
      return hasImage_() ? (Vector3)mTile.getBR() : getPivot();
    }

    public override GameObject getGameObject()
    {
      return mTile ? mTile.gameObject : null;
    }

    private bool hasImage_()
    {
      return mTile && mTile.Texture != null && mTile.Texture.IsValid;
    }

    // Whether target is tile or one of its parents (a chain longer than the list is a loop).
    private bool isInChain_(Tile tile, Tile target)
    {
      for (int i = 0; tile && i <= Selector.Items.Count; ++i, tile = tile.Parent)
      {
        if (tile == target)
        {
          return true;
        }
      }
      return false;
    }

    private bool isParentSelected_()
    {
      foreach (var item in Selector.getSelectedItem())
      {
        if (item.getItem() && isInChain_(mTile.Parent, item.getItem()))
        {
          return true;
        }
      }
      return false;
    }

    // A child keeps following its parent at the offset it has now.
    private void keepParentOffset_()
    {
      if (mTile.Parent)
      {
        mTile.Parent = mTile.Parent;
      }
    }
  }
}
