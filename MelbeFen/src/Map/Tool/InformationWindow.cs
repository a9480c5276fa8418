/*
 * Shows and edits the properties of whatever is selected in the map editor, in a draggable window.
 * Each calcWindow pass picks one of three panels (floors, tiles or areas) from the editor's
 * current edit mode. Each panel places its controls through addGUIRect_, between clearGUIRect_ and
 * applyGUIRect_. Floor and tile-center boxes return true when the user has edited them; the value
 * is then written to the selection, and otherwise the box is reloaded from it. Tile and area
 * fields go through syncer objects that wrap the current selection in adapters, which read and
 * write params by string keys such as "Position". Start must run first, because it builds the wind
 * slots and binds every input box to this window.
 */
using MelbeFen;
using MelbeFen.Controller;
using MelbeFen.ToolBase;
using MelbeFen.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Map.Tool
{
    /// <summary>
    /// A tool window whose contents are rebuilt from the map editor's selection on every calcWindow
    /// pass, so it keeps no copy of the selected objects between passes.
    /// </summary>
    public class InformationWindow : ToolWindow
    {
        /// <summary>
        /// Returns a fixed label as this window's name.
        /// </summary>
        override public string getName()
        {
            return "詳細情報";
        }

        /// <summary>
        /// One-time setup: calls the base initialize, sets the width to 400, builds the four wind
        /// slots and binds each input box to this window.
        /// </summary>
        void Start()
        {
            initialize();

            //ウィンドウサイズ
            mWindowRect.width = 400;

            // mWind starts as four null slots, and editTile_ dereferences every slot once wind is
            // enabled, so this loop must run before the tile panel draws. Slot index 0 to 3 is
            // also the suffix of the wind param keys.
            for (int i = 0;i < 4;++i)
            {
                mWind[i] = new WindInput(this);
            }

            // 入力箱の所属ウィンドウ（フォーカス判定とドラッグ位置の計算に使う）
            mFloorRootPosition.ParentWindow = this;
            mFloorTipPosition.ParentWindow = this;
            mPosition.ParentWindow = this;
            mRotate.ParentWindow = this;
            mScale.ParentWindow = this;
            mOrder.ParentWindow = this;
            mScroll.ParentWindow = this;
            mCenter.ParentWindow = this;
            mColor.ParentWindow = this;
            mAreaPosition.ParentWindow = this;
            mAreaScale.ParentWindow = this;
            mStartPosId.ParentWindow = this;
            mDollCreateName.ParentWindow = this;
            mDollCreateOffset.ParentWindow = this;
            mFileName.ParentWindow = this;
            mChannel.ParentWindow = this;
            mVolume.ParentWindow = this;
            mTargetMap.ParentWindow = this;
            mTargetArea.ParentWindow = this;
        }

        void Update()
        {
        }

        /// <summary>
        /// Order per pass: clear the rect list, draw one panel by edit mode, apply the rects, then
        /// call DragWindow. An edit mode outside the three cases draws nothing but still applies
        /// the empty list. DragWindow with no rect makes the whole window a drag area, and calling
        /// it after the controls lets them take clicks first.
        /// </summary>
        override public void calcWindow()
        {
            clearGUIRect_();
            switch (MapEditor.instance.CurrentEditMode)
            {
                case MapEditor.EditMode.cFloor:
                    editFloor_();
                    break;

                case MapEditor.EditMode.cTile:
                    editTile_();
                    break;

                case MapEditor.EditMode.cArea:
                    editArea_();
                    break;
            }

            applyGUIRect_();

            // ウィンドウをドラッグ可能にする
            GUI.DragWindow();
        }

        /// <summary>
        /// Two-way binding for the selected floors: root point, tip point, the pass-through flag
        /// and a merge button. An edited box pushes its value to every selected floor. Otherwise
        /// the box is reloaded only when exactly one floor is selected and no left-button drag is
        /// under way, so a multi-selection keeps what the box last held.
        /// </summary>
        private void editFloor_()
        {
            // 選択中のオブジェクト
            List<Floor> floors = MapEditor.instance.SelectedFloorObject;

            // Floor rows start 10 px from the left and 20 px down.
            Vector2 rootPos = new Vector2(10, 20);

            // 座標入力（始点）
            Vector2 pos = rootPos;

            // 座標項目
            pos.x = rootPos.x;
            // The label column is 96 px wide, so the input box starts at x = 106.
            Rect rect = addGUIRect_(
                    pos,
                    new Vector2(96, 20));
            GUI.Label(rect, "座標（始点）");

            pos.x += rect.width;

            // A zero-height, 96-wide rect that nothing is drawn into; it only adds width to the
            // rects collected for this pass.
            addGUIRect_(pos, new Vector2(96, 0));
            // 座標入力
            if (mFloorRootPosition.update(addGUIRect_(pos, new Vector2(48, 20))))
            {
                // 床コンポーネントに反映
                foreach (Floor floor in floors)
                {
                    // Every selected floor gets the same value, so all their roots land on one
                    // point. z becomes 0 because the Vector3 is built from two components.
                    Vector2 value = mFloorRootPosition.getValue();
                    floor.transform.position = new Vector3(value.x, value.y);
                }
            }
            else
            {
                // Reloading from a floor only makes sense for a single selection, and skipping it
                // during a left drag keeps a drag on the box from being reset each pass.
                if (floors.Count > 0)
                {
                    if (floors.Count == 1)
                    {
                        if (!Mouse.IsDrag(Mouse.Button.Left))
                        {
                            // 床コンポーネントから反映
                            Floor floor = floors[0];
                            mFloorRootPosition.setValue(floor.transform.position);
                        }
                    }
                }
            }

            // 座標入力（終点）
            pos.y += rect.height;
            pos.x = rootPos.x;

            // 座標項目
            rect = addGUIRect_(
                    pos,
                    new Vector2(96, 20));
            GUI.Label(rect, "座標（終点）");

            pos.x += rect.width;

            addGUIRect_(pos, new Vector2(96, 0));
            // 座標入力
            if (mFloorTipPosition.update(addGUIRect_(pos, new Vector2(48, 20))))
            {
                // 床コンポーネントに反映
                foreach (Floor floor in floors)
                {
                    // setVector takes an offset from each floor's own root, so value minus root
                    // puts every selected floor's tip on the same point. For example, root (2,1)
                    // and an input of (5,3) pass the vector (3,2).
                    Vector2 value = mFloorTipPosition.getValue();
                    floor.setVector(
                            value -
                            new Vector2(
                                    floor.getPosition().x,
                                    floor.getPosition().y));
                }
            }
            else
            {
                if (floors.Count > 0)
                {
                    if (floors.Count == 1)
                    {
                        if (!Mouse.IsDrag(Mouse.Button.Left))
                        {
                            // 床コンポーネントから反映
                            Floor floor = floors[0];
                            // The tip shown is root plus scaled vector; for example, root (2,1)
                            // with scaled vector (3,2) shows (5,3).
                            mFloorTipPosition.setValue(
                                    floor.getPosition() +
                                    floor.getScaledVector());
                        }
                    }
                }
            }

            // The next row is 4 px lower than the usual step, leaving a gap before the toggle.
            pos.y += rect.height + 4;
            pos.x = rootPos.x;

            // 下抜け床
            rect = addGUIRect_(
                    pos,
                    new Vector2(64, 20));
            // The box is checked only when every selected floor passes through. With no floors
            // selected it starts false, so an empty selection shows unchecked.
            bool isThrough = floors.Count > 0;
            foreach (Floor floor in floors)
            {
                if (!floor.IsThrough)
                {
                    isThrough = false;
                }
            }

            // Writing only when the toggle changed keeps a mixed selection from being forced to
            // one value each pass. Clicking the box for a mixed selection, which shows unchecked,
            // sets all of them to true.
            bool wasThrough = isThrough;
            isThrough = GUI.Toggle(
                    rect,
                    isThrough,
                    "下抜け床");
            if (wasThrough != isThrough)
            {
                foreach (Floor floor in floors)
                {
                    floor.IsThrough = isThrough;
                }
            }
            // The button sits 32 px after the 64 px toggle.
            pos.x += rect.width + 32;

            // 点の結合
            rect = addGUIRect_(
                    pos,
                    new Vector2(64, 20));
            if (GUI.Button(rect, "点の結合"))
            {
                mixSelectedFloorPos_();
            }
            pos.y += rect.height;
        }
        /// <summary>
        /// Moves selected floor end points onto their average. The editor's selection lists (floor,
        /// point) pairs. A floor listed more than once goes into dstFloor and is left out of both
        /// the average and the move, so only floors with a single listed end take part.
        /// </summary>
        private void mixSelectedFloorPos_()
        {
            Vector3 mixPos = Vector3.zero;
            int count = 0;
            List<Floor> srcFloor = new List<Floor>();
            List<Floor> dstFloor = new List<Floor>();
            foreach (MapEditor.FloorInfo info in MapEditor.instance.SelectedFloor)
            {
                // The first sighting of a floor goes to srcFloor and any later one to dstFloor, so
                // dstFloor holds exactly the repeated floors.
                if (srcFloor.IndexOf(info.mFloor) < 0)
                {
                    srcFloor.Add(info.mFloor);
                }
                else
                {
                    dstFloor.Add(info.mFloor);
                }
            }
            // Sums the selected end positions: the root is getPosition, and the tip is root plus
            // scaled vector. Point values other than Root and Tip add nothing and are not counted.
            foreach (MapEditor.FloorInfo info in MapEditor.instance.SelectedFloor)
            {
                if (dstFloor.IndexOf(info.mFloor) < 0)
                {
                    switch (info.mPoint)
                    {
                        case MapEditor.FloorInfo.Point.Root:
                            mixPos += info.mFloor.getPosition();
                            ++count;
                            break;

                        case MapEditor.FloorInfo.Point.Tip:
                            {
                                Floor floor = info.mFloor;
                                mixPos +=
                                        floor.getPosition() +
                                        floor.getScaledVector();
                                ++count;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            // Averaging: roots at (0,0) and (4,2) give (2,1). When count is 0, no Root or Tip
            // entry remains outside dstFloor, so the loop below moves nothing and the zero vector
            // is never used.
            if (0 < count)
            {
                mixPos /= count;
            }

            // Second pass over the same filtered entries: each selected end is moved by its own
            // delta to the average.
            foreach (MapEditor.FloorInfo info in MapEditor.instance.SelectedFloor)
            {
                if (dstFloor.IndexOf(info.mFloor) < 0)
                {
                    // The delta is reset per entry; an entry with another Point value leaves it at
                    // zero and changes nothing.
                    Vector3 applyDelta = Vector3.zero;
                    switch (info.mPoint)
                    {
                        // Moving the root also moves where the tip would land, so the vector is
                        // reduced by the same delta. For example, root (0,0) with scaled vector
                        // (4,0) and average (1,1) gives delta (1,1); the root moves to (1,1) and
                        // the vector passed is (3,-1).
                        case MapEditor.FloorInfo.Point.Root:
                        {
                            // 付値の計算
                            applyDelta =
                                    mixPos - info.mFloor.getPosition();

                            // 事前にオブジェクト座標を変更しておく
                            info.mFloor.transform.position += applyDelta;
                            // 元に戻すと、オブジェクト座標+game座標で、
                            // 座標値が変更前と一致するように補正をかける
                            info.mFloor.setVector(
                                    info.mFloor.getScaledVector() - applyDelta);
                        }
                            break;

                        // For a tip only the vector changes and the root stays put. For example,
                        // root (0,0) with scaled vector (4,0) and average (3,1) gives delta
                        // (-1,1), so the vector passed is (3,1).
                        case MapEditor.FloorInfo.Point.Tip:
                            {
                                Floor floor = info.mFloor;

                                // 付値の計算
                                Vector3 tipPos =
                                        floor.getPosition() +
                                        floor.getScaledVector();
                                applyDelta =
                                        mixPos - tipPos;

                                floor.setVector(
                                        floor.getScaledVector() + applyDelta);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Tile panel: a property column at x = 220, the wind grid below it, and the thumbnail and
        /// center box on the left at x = 10. Each field goes through mTileGUIItemSyncer, whose
        /// adapter hands the given key to Tile.getParam and setParam, so the key strings must be
        /// names the tile accepts.
        /// </summary>
        private void editTile_()
        {
            // The property column starts at x = 220, to the right of the 200-wide thumbnail drawn
            // at x = 10.
            Vector2 rootPos = new Vector2(220, 30);
            Vector2 pos = rootPos;

            // 座標、回転、拡大
            {
                // 座標項目
                Rect rect;
                // A zero-height, 150-wide rect that only adds width to the collected rects for the
                // property column.
                addGUIRect_(pos, new Vector2(150, 0));
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mPosition, rect, "位置", "Position");
                pos.y += rect.height;

                // 回転項目
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mRotate, rect, "回転", "DrawAngle");
                pos.y += rect.height;

                // 拡大項目
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mScale, rect, "拡大", "DrawScale");
                pos.y += rect.height;

                // 描画順項目
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mOrder, rect, "描画順", "Layer");
                pos.y += rect.height;

                // スクロール項目
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mScroll, rect, "スクロール", "ScrollAmount");
                pos.y += rect.height;

                // 乗算項目
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(48, 20));
                mTileGUIItemSyncer.itemInput_(mColor, rect, "乗算色", "Color");
                pos.y += rect.height;
                // An extra 5 px gap separates the properties from the wind block.
                pos.y += 5; //隙間
            }

            // 風
            {
                // Wind block: a header row with two checkboxes, then up to four parameter slots.
                Rect rect;

                // チェックボックス
                bool isUsed = false;
                pos.x = rootPos.x;
                rect = addGUIRect_(pos, new Vector2(24, 20));
                pos.x += rect.width;
                GUI.Label(rect, "風");
                rect = addGUIRect_(pos, new Vector2(96, 20));
                pos.x += rect.width;
                // itemCheckbox_ returns a bool; the slots are shown if the local or the global
                // call returns true.
                if (mTileGUIItemSyncer.itemCheckbox_(
                        rect,
                        "ローカル風",
                        "IsApplyLocalWind"))
                {
                    isUsed = true;
                }
                rect = addGUIRect_(pos, new Vector2(96, 20));
                pos.x += rect.width;
                if (mTileGUIItemSyncer.itemCheckbox_(
                        rect,
                        "グローバル風",
                        "IsApplyGlobalWind"))
                {
                    isUsed = true;
                }
                pos.y += rect.height;

                // 設定欄を表示
                if (isUsed)
                {
                    // The slots form a 2x2 grid. y0 is the top row, and y1 tracks the lowest point
                    // reached by the top row so the bottom row can start below it.
                    float y0 = pos.y;
                    float y1 = pos.y;
                    for (int wi = 0;
                            wi < 4;
                            ++wi)
                    {
                        // Slot placement: 0 at left-top, 1 at right-top (180 px over), 2 at
                        // left-bottom and 3 at right-bottom, both at y1. Because wi stays below 4,
                        // wi % 4 equals wi.
                        Vector2 pt = rootPos;
                        float y = y0;
                        if ((wi % 4) == 1)
                        {
                            pt.x += 180;
                        }
                        else if ((wi % 4) == 2)
                        {
                            y = y1;
                        }
                        else if ((wi % 4) == 3)
                        {
                            y = y1;
                            pt.x += 180;
                        }
                        pos.x = pt.x;
                        pos.y = y;
                        // Reserves the full 180 px slot width for this slot.
                        rect = addGUIRect_(pos, new Vector2(180, 20));

                        // 移動
                        rect = addGUIRect_(pos, new Vector2(85, 20));
                        pos.x += rect.width;
                        GUI.Label(rect, "移動");

                        // 回転
                        rect = addGUIRect_(pos, new Vector2(48, 20));
                        pos.x += rect.width;
                        pos.y += rect.height;
                        GUI.Label(rect, "回転");

                        // 移動_強さ
                        pos.x = pt.x;
                        rect = addGUIRect_(pos, new Vector2(32, 20));
                        pos.x += rect.width;
                        // Keys carry the slot index, e.g. "OffsetRate_2" for slot 2.
                        mTileGUIItemSyncer.itemInput_(
                                mWind[wi].OffsetRate,
                                rect,
                                "強さ",
                                "OffsetRate_" + wi);
                        pos.y += rect.height;

                        // The four detail rows appear only while the strength is above zero,
                        // indented 12 px. A zero or negative strength hides them and the column
                        // ends after one row.
                        if (0.0f < mWind[wi].OffsetRate.getValue())
                        {
                            float px = pt.x + 12;
                            // 移動_減衰
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                    mWind[wi].OffsetFriction,
                                    rect,
                                    "減衰",
                                    "OffsetFriction_" + wi);
                            pos.y += rect.height;

                            // 移動_復元
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                    mWind[wi].OffsetRestore,
                                    rect,
                                    "復元",
                                    "OffsetRestore_" + wi);
                            pos.y += rect.height;

                            // 移動_変動
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                    mWind[wi].OffsetRandom,
                                    rect,
                                    "散乱",
                                    "OffsetRandom_" + wi);
                            pos.y += rect.height;

                            // 移動_速度
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                    mWind[wi].OffsetAnimSpeed,
                                    rect,
                                    "速度",
                                    "OffsetAnimSpeed_" + wi);
                            pos.y += rect.height;
                        }

                        // Only top-row slots raise y1, so the bottom row begins below the taller
                        // top slot. For example, if slot 0 opens its rotate details (down to
                        // y0+120) and slot 1 shows only strengths (y0+40), slots 2 and 3 start at
                        // y0+120.
                        if (wi <= 1)
                        {
                            y1 = Mathf.Max(y1, pos.y);
                        }
                        // 回転_強さ
                        pt.x += 85;
                        pos.x = pt.x;
                        pos.y = y + 20;
                        rect = addGUIRect_(pos, new Vector2(32, 20));

                        pos.x += rect.width;
                        mTileGUIItemSyncer.itemInput_(
                                mWind[wi].RotateRate,
                                rect,
                                "強さ",
                                "RotateRate_" + wi);
                        pos.y += rect.height;
                        // Same rule as for move: the detail rows appear only for a positive rotate
                        // strength.
                        if (0.0f < mWind[wi].RotateRate.getValue())
                        {
                            float px = pt.x + 12;

                            // 回転_減衰
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                mWind[wi].RotateFriction,
                                rect,
                                "減衰",
                                "RotateFriction_" + wi);
                            pos.y += rect.height;

                            // 回転_復元
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                mWind[wi].RotateRestore,
                                rect,
                                "復元",
                                "RotateRestore_" + wi);
                            pos.y += rect.height;

                            // 回転_変動
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                mWind[wi].RotateRandom,
                                rect,
                                "散乱",
                                "RotateRandom_" + wi);
                            pos.y += rect.height;

                            // 回転_速度
                            pos.x = px;
                            rect = addGUIRect_(pos, new Vector2(32, 20));
                            pos.x += rect.width;
                            mTileGUIItemSyncer.itemInput_(
                                mWind[wi].RotateAnimSpeed,
                                rect,
                                "速度",
                                "RotateAnimSpeed_" + wi);
                            pos.y += rect.height;
                        }

                        // A second update, because the rotate column may end lower than the move
                        // column.
                        if (wi <= 1)
                        {
                            y1 = Mathf.Max(y1, pos.y);
                        }
                    }
                }
            }

            // サムネイル
            Rect _thumbRect = addGUIRect_(
                    new Vector2(10, 30),
                    new Vector2(200, 150));
            // The two tests together mean exactly one tile is selected; its texture's image 0 is
            // shown as the thumbnail.
            if ((MapEditor.instance.getSelectedTile().Count > 0) &&
                    (MapEditor.instance.getSelectedTile().Count == 1))
            {
                Tile tile = MapEditor.instance.getSelectedTile()[0];
                GUI.Box(_thumbRect, tile.Texture.getImage(0));
            }
            else
            {
                // Zero or several tiles selected: an empty box keeps the frame in place.
                GUI.Box(_thumbRect, "");
            }

            // 中心座標
            {
                // The center row sits at y = 190, below the thumbnail that spans y 30 to 180.
                pos = new Vector2(10, 190);
                Vector2 _rootPos = pos;

                addGUIRect_(pos, new Vector2(150, 0));
                pos.x = _rootPos.x;

                Rect rect = addGUIRect_(
                        pos,
                        new Vector2(32, 20));
                GUI.Label(rect, "中心");
                pos.x += rect.width;

                // An edit applies only with exactly one tile selected. The tile's sprite index
                // picks the shared sprite info, whose texture center is set and recorded in the
                // editor's current-tile path and center. Every tile in the tile list with the same
                // sprite index is then updated, so the center belongs to a sprite, not a single
                // tile. With several tiles selected the edit is dropped.
                if (mCenter.update(addGUIRect_(pos, new Vector2(48, 20))))
                {
                    // 新しい座標を保存
                    if (MapEditor.instance.getSelectedTile().Count == 1)
                    {
                        // シート更新
                        Tile tileComp = MapEditor.instance.getSelectedTile()[0];
                        TileMgr.TileSpriteInfo info =
                                MapMgr.instance.TileMgr.getTileSpriteInfo()[tileComp.getSpriteIndex()];
                        info.Texture.Center = mCenter.getValue();

                        MapEditor.instance.CurrentTilePath = info.Path;
                        MapEditor.instance.CurrentTileCenter = info.Texture.Center;

                        // オブジェクト更新
                        foreach (Tile tile in
                                MapMgr.instance.TileMgr.getTileList())
                        {
                            if (tileComp.getSpriteIndex() ==
                                    tile.getSpriteIndex())
                            {
                                tile.Center = mCenter.getValue();
                            }
                        }
                    }
                }
                else
                {
                    // Unlike the floor boxes there is no drag check here. A selection other than
                    // one tile resets the box to zero on each pass.
                    if (MapEditor.instance.getSelectedTile().Count == 1)
                    {
                        Tile tile = MapEditor.instance.getSelectedTile()[0];
                        mCenter.setValue(tile.Center);
                    }
                    else
                    {
                        mCenter.setValue(Vector2.zero);
                    }
                }
                pos.y += rect.height;
            }
        }

        /// <summary>
        /// Area panel: a kind selector on the left, position and size fields shared by every kind,
        /// then fields for the chosen kind. All fields go through mAreaGUIItemSyncer, whose adapter
        /// passes the key strings to the selected areas' getParam and setParam.
        /// </summary>
        private void editArea_()
        {
            // Reserves a 150x100 rect for the selector area, which GUILayout places itself.
            addGUIRect_(
                    new Vector2(10, 30),
                    new Vector2(150, 100));

            mScrollPos = GUILayout.BeginScrollView(
                    mScrollPos,
                    GUILayout.Width(140));
            // SelectionGrid returns the index of the chosen label, which is cast straight to
            // AreaKind, so the four labels must stay in the enum's numeric order. An xCount of 1
            // stacks them in a single column.
            MapEditor.instance.CurrentAreaMode = 
                    (MapEditor.AreaKind)GUILayout.SelectionGrid(
                            (int)MapEditor.instance.CurrentAreaMode,
                            new string[]
                            {
                                "スタート位置",
                                "キャラ配置",
                                "BGM変更",
                                "マップ切り替え"
                            },
                            1);
            GUILayout.EndScrollView();

            // The fields start at x = 160, right of the 140-wide selector.
            Vector2 pos = new Vector2(160, 20);
            float rootPos = pos.x;

            // A 160x20 rect reserved for the field column.
            addGUIRect_(
                    pos,
                    new Vector2(160, 20));
            // 座標項目
            mAreaGUIItemSyncer.itemInput_(
                    mAreaPosition,
                    addGUIRect_(pos, new Vector2(48, 20)),
                    "位置",
                    "Position");
            // Rows are 24 px apart: a 20 px field plus a 4 px gap.
            pos.y += 24;
            pos.x = rootPos;

            // サイズ項目
            mAreaGUIItemSyncer.itemInput_(
                    mAreaScale,
                    addGUIRect_(pos, new Vector2(48, 20)),
                    "サイズ",
                    "Size");
            pos.y += 24;
            pos.x = rootPos;

            // Kind-specific fields. A kind with no case here shows only position and size.
            switch (MapMgr.instance.Editor.CurrentAreaMode)
            {
                case MapEditor.AreaKind.cChangeBgm:
                    {
                        mAreaGUIItemSyncer.itemInput_(
                                mFileName,
                                addGUIRect_(pos, new Vector2(48, 20)),
                                "BGMファイル",
                                "FileName");
                        pos.y += 24;
                        mAreaGUIItemSyncer.itemInput_(
                                mChannel,
                                addGUIRect_(pos, new Vector2(48, 20)),
                                "チャンネル",
                                "Channel");
                        pos.y += 24;
                        mAreaGUIItemSyncer.itemInput_(
                                mVolume,
                                addGUIRect_(pos, new Vector2(48, 20)),
                                "音量",
                                "Volume");
                    }
                    break;

                case MapEditor.AreaKind.cChangeMap:
                    {
                        // 移動先のマップ文字列
                        mAreaGUIItemSyncer.itemInput_(
                                mTargetMap,
                                addGUIRect_(pos, new Vector2(48, 20)),
                                "移動先マップ",
                                "TargetMap");
                        pos.y += 24;

                        mAreaGUIItemSyncer.itemInput_(
                                mTargetArea,
                                addGUIRect_(pos, new Vector2(48, 20)),
                                "移動先エリア",
                                "TargetArea");
                    }
                    break;

                case MapEditor.AreaKind.cStartPos:
                    // スタート地点番号
                    mAreaGUIItemSyncer.itemInput_(
                            mStartPosId,
                            addGUIRect_(pos, new Vector2(48, 20)),
                            "Id",
                            "StartPosId");
                    pos.y += 24;

                    // The checkbox's return value is not used here.
                    mAreaGUIItemSyncer.itemCheckbox_(
                            addGUIRect_(pos, new Vector2(48, 20)),
                            "Frip",
                            "Frip");
                    break;

                case MapEditor.AreaKind.cDollCreate:
                    {
                        // ドール名称
                        mAreaGUIItemSyncer.itemInput_(
                            mDollCreateName,
                            addGUIRect_(pos, new Vector2(48, 20)),
                            "キャラ名",
                            "DollName");
                        pos.y += 24;

                        // オフセット座標
                        mAreaGUIItemSyncer.itemInput_(
                            mDollCreateOffset,
                            addGUIRect_(pos, new Vector2(48, 20)),
                            "オフセット",
                            "Offset");
                        pos.y += 24;

                        // 自動生成フラグ
                        mAreaGUIItemSyncer.itemCheckbox_(
                            addGUIRect_(pos, new Vector2(128, 20)),
                            "最初に生成",
                            "IsPrepareCreate");
                    }
                    break;
            }
        }

        //
        // 床設定
        //

        // 座標入力（始点）
        private Vector2InputBox mFloorRootPosition = new Vector2InputBox(8, 0.1f);

        // 座標入力（終点）
        private Vector2InputBox mFloorTipPosition = new Vector2InputBox(8, 0.1f);

        //
        // タイル設定
        //

        // 座標入力
        private Vector2InputBox mPosition = new Vector2InputBox(5, 0.1f);

        // 回転入力
        private FloatInputBox mRotate = new FloatInputBox(5, 0.1f);

        // 拡大入力
        private Vector2InputBox mScale = new Vector2InputBox(5, 0.1f);

        // 描画順入力
        private IntInputBox mOrder = new IntInputBox(5, 0.1f);

        // スクロール入力
        private Vector2InputBox mScroll = new Vector2InputBox(5, 0.1f);

        // 中心座標入力
        private Vector2InputBox mCenter = new Vector2InputBox(8, 0.1f);

        // 乗算色入力
        private ColorInputBox mColor = new ColorInputBox(5, 0.1f);

        // 風
        private class WindInput
        {
            // 移動_強さ
            public FloatInputBox OffsetRate = new FloatInputBox(5, 0.1f);

            // 移動_復元
            public FloatInputBox OffsetRestore = new FloatInputBox(5, 0.1f);

            // 移動_減衰
            public FloatInputBox OffsetFriction = new FloatInputBox(5, 0.1f);

            // 移動_変動
            public FloatInputBox OffsetRandom = new FloatInputBox(5, 0.1f);

            // 移動_速度
            public FloatInputBox OffsetAnimSpeed = new FloatInputBox(5, 0.1f);

            // 回転_強さ
            public FloatInputBox RotateRate = new FloatInputBox(5, 0.1f);

            // 回転_復元
            public FloatInputBox RotateRestore = new FloatInputBox(5, 0.1f);

            // 回転_減衰
            public FloatInputBox RotateFriction = new FloatInputBox(5, 0.1f);

            // 回転_変動
            public FloatInputBox RotateRandom = new FloatInputBox(5, 0.1f);

            // 回転_速度
            public FloatInputBox RotateAnimSpeed = new FloatInputBox(5, 0.1f);

            /// <summary>
            /// Binds all ten boxes to the owning window, as Start does for the window's own boxes.
            /// A box added to this class needs its own line here.
            /// </summary>
            public WindInput(ToolWindow parent)
            {
                OffsetRate.ParentWindow = parent;
                OffsetRestore.ParentWindow = parent;
                OffsetFriction.ParentWindow = parent;
                OffsetRandom.ParentWindow = parent;
                OffsetAnimSpeed.ParentWindow = parent;
                RotateRate.ParentWindow = parent;
                RotateRestore.ParentWindow = parent;
                RotateFriction.ParentWindow = parent;
                RotateRandom.ParentWindow = parent;
                RotateAnimSpeed.ParentWindow = parent;
            }
        };
        /// <summary>
        /// Four wind slots indexed 0 to 3, all null until Start fills them.
        /// </summary>
        private WindInput[] mWind = new WindInput[4];

        // タイルとのGUI入出力の仲介役
        private class TileGUIItem : GUIItemBase
        {
            /// <summary>
            /// The tile this adapter reads and writes; set once by the constructor.
            /// </summary>
            private Tile mItem;

            public TileGUIItem(Tile item)
            {
                mItem = item;
            }

            /// <summary>
            /// Passes the key unchanged to the tile's getParam.
            /// </summary>
            override protected Param getParam_(string key)
            {
                return mItem.getParam(key);
            }

            /// <summary>
            /// Passes the key and value unchanged to the tile's setParam.
            /// </summary>
            override protected void setParam_(string key, Param param)
            {
                mItem.setParam(key, param);
            }
        }
        /// <summary>
        /// Supplies the selection for tile fields. Each call builds a new list of adapters from the
        /// editor's current tile selection, so the syncer keeps no selection of its own and an
        /// empty selection gives an empty list.
        /// </summary>
        private class TileGUIItemSyncer : GUIItemSyncer
        {
            override protected List<GUIItemBase> getSelectedItem_()
            {
                var items = MapMgr.instance.Editor.getSelectedTile();
                List<GUIItemBase> ret = new List<GUIItemBase>();
                foreach (Tile item in items)
                {
                    ret.Add(new TileGUIItem(item));
                }
                return ret;
            }
        }
        /// <summary>
        /// A single syncer shared by every tile field and checkbox in editTile_.
        /// </summary>
        private TileGUIItemSyncer mTileGUIItemSyncer =
                new TileGUIItemSyncer();

        //
        // エリア設定
        //

        // エリア設定スクロール座標
        private Vector2 mScrollPos = Vector2.zero;

        // 座標入力
        private Vector2InputBox mAreaPosition = new Vector2InputBox(5, 0.1f);

        // サイズ入力
        private FloatInputBox mAreaScale = new FloatInputBox(5, 0.1f);

        // スタート地点番号
        private IntInputBox mStartPosId = new IntInputBox(5, 0.1f);

        // ドール名称
        private StringInputBox mDollCreateName = new StringInputBox(24);

        // オフセット座標
        private Vector2InputBox mDollCreateOffset = new Vector2InputBox(5, 0.1f);

        // ファイル名称
        private StringInputBox mFileName = new StringInputBox(64);

        // チャンネル
        private IntInputBox mChannel = new IntInputBox(5, 0.1f);

        // 音量
        private FloatInputBox mVolume = new FloatInputBox(5, 0.1f);

        // 移動先マップ
        private StringInputBox mTargetMap = new StringInputBox(64);

        // 移動先エリア
        private StringInputBox mTargetArea = new StringInputBox(64);

        // エリア用中継
        private class AreaGUIItem : GUIItemBase
        {
            /// <summary>
            /// The area this adapter reads and writes; set once by the constructor.
            /// </summary>
            private MapAreaObjBase mItem;

            public AreaGUIItem(MapAreaObjBase item)
            {
                mItem = item;
            }

            /// <summary>
            /// Passes the key unchanged to the area's getParam.
            /// </summary>
            override protected Param getParam_(string key)
            {
                return mItem.getParam(key);
            }

            /// <summary>
            /// Passes the key and value unchanged to the area's setParam.
            /// </summary>
            override protected void setParam_(string key, Param param)
            {
                mItem.setParam(key, param);
            }
        }
        /// <summary>
        /// Like the tile syncer, but it wraps each area in the editor's current area selection,
        /// rebuilt on every call.
        /// </summary>
        private class AreaGUIItemSyncer : GUIItemSyncer
        {
            override protected List<GUIItemBase> getSelectedItem_()
            {
                var items = MapMgr.instance.Editor.getSelectedArea();
                List<GUIItemBase> ret = new List<GUIItemBase>();
                foreach (MapAreaObjBase item in items)
                {
                    ret.Add(new AreaGUIItem(item));
                }
                return ret;
            }
        }
        /// <summary>
        /// A single syncer shared by every area field and checkbox in editArea_.
        /// </summary>
        private AreaGUIItemSyncer mAreaGUIItemSyncer =
                new AreaGUIItemSyncer();
    }
}
