/*
 * Tool window that shows the loaded tile sprites as a grid of image buttons. Clicking one makes it
 * the editor's current tile, the load button adds image files picked in a file dialog, and the
 * delete button removes the highlighted sprite.
 */
using UnityEngine;
using MelbeFen.ToolBase;

namespace MelbeFen.Map.Tool
{
  public class SpriteListWindow : ToolWindow
  {
    /// <summary>
    /// Index of the highlighted sprite in TileMgr's list, -1 until a button is clicked, which also
    /// keeps delete inactive.
    /// </summary>
    private int mButtonIdx = -1;

    public override string getName()
    {
      return "画像一覧";
    }

    private void Start()
    {
      initialize();
    }

    public virtual void Update()
    {
    }

    public void applyCurrentTile(TileMgr.TileSpriteInfo info)
    {
      MapEditor.instance.CurrentTilePath = info.Path;
      MapEditor.instance.CurrentTileCenter = info.Texture.Center;
    }

    private void readSpriteFiles()
    {
      var paths = Framework.OpenLoadFileDialog.Invoke("ImageData (*.spr;*.png)|*.spr;*.png");
      foreach (var path in paths)
      {
        var info = new TileMgr.TileSpriteInfo(path, 1, new Vector2(0, 0));
        MapMgr.instance.TileMgr.addSprite(info);
      }
    }

    // ウインドウの内容を作る
    public override void calcWindow()
    {
      int idx = 0;
      int maxy = 0;

      // 読込
      if (GUI.Button(new Rect(10.0f, 20.0f, 48.0f, 20.0f), "読込"))
      {
        readSpriteFiles();
      }

      // 削除
      if (GUI.Button(new Rect(mWindowRect.width - 48.0f - 10.0f, 20.0f, 48.0f, 20.0f), "削除") && mButtonIdx >= 0)
      {
        var info = MapMgr.instance.TileMgr.getTileSpriteInfo()[mButtonIdx];
        MapMgr.instance.TileMgr.deleteSprite(info);
        // Keeps the index inside the shortened list, e.g. deleting the last of five entries moves
        // it from 4 to 3.
        mButtonIdx = Mathf.Clamp(mButtonIdx, 0, MapMgr.instance.TileMgr.getTileSpriteInfo().Count - 1);
      }

      // 画像一覧
      foreach (var info in MapMgr.instance.TileMgr.getTileSpriteInfo())
      {
        // Eight 32-pixel buttons per row: index 9 falls in column 1, row 1, giving a button at
        // (42, 72).
        var p = new Vector2(idx % 8 * 32, idx / 8 * 32);
        var rect = new Rect(10.0f + p.x, 40.0f + p.y, 32.0f, 32.0f);
        maxy = (int)rect.yMax;
        if (idx == mButtonIdx)
        {
          GUI.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        }
        else
        {
          GUI.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        if (GUI.Button(rect, info.Texture.getImage(0.0f)))
        {
          applyCurrentTile(info);
          mButtonIdx = idx;
        }
        ++idx;
      }

      mWindowRect.width = 280.0f;
      // The height fits the last row plus a margin, with a minimum of 64 when the list is empty.
      mWindowRect.height = Mathf.Max(16 * 4, maxy + 24);

      GUI.DragWindow();
    }
  }
}
