/*
 * Keeps the map's tiles and the sprite sheets they draw from, and moves both to and from storage.
 * deleteSprite matches tiles to a sprite by comparing tile.getSpriteIndex() with the sprite's
 * position in mTileSpriteInfo. Both tile loaders destroy every current tile first, and they call
 * loadPostProcess only after all tiles are in the list. Sprite lists are saved as comma-separated
 * text or as a RawData SpriteList node, with paths relative to the saved file's folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelbeFen.File;
using MelbeFen.Graphics;
using MelbeFen.Util;
using MelbeFen.Debug;
using Logger = MelbeFen.Debug.Logger;

namespace MelbeFen.Map
{
	public class TileMgr
	{
		/// <summary>
		/// One sprite sheet: its path, a hash of that path that getSpriteIndex matches on, the
		/// image count Num, and a MultiTexture built from the path, count and center.
		/// </summary>
		public class TileSpriteInfo
		{
			public string Path { get; private set; }
			public byte[] PathHash { get; private set; }
			public int Num { get; private set; }
			public MultiTexture Texture { get; private set; }

			public TileSpriteInfo(string path, int num, Vector2 center)
			{
				this.Path = path;
				this.PathHash = Crypt.getHash(path);
				this.Num = num;
				this.Texture = new MultiTexture(path, num, center);
			}
		}


		private List<Tile> mTileList = new List<Tile>();
		private List<TileSpriteInfo> mTileSpriteInfo = new List<TileSpriteInfo>();

		public IReadOnlyList<Tile> getTileList()
		{
			return mTileList;
		}



		/// <summary>
		/// Sorts a copy, so mTileList's order and tile indices stay as they are. Higher DrawOrder
		/// sorts first, and lower Position.z breaks ties: DrawOrder 2 against 1 gives -100000, so
		/// the first tile comes earlier, and equal DrawOrder with z 0.5 against 1.0 gives
		/// (int)(-5000), so the 0.5 tile comes earlier. A z gap under 0.0001 truncates to 0.
		/// </summary>
		public IReadOnlyList<Tile> getTileListSortByDrawOrder()
		{
			List<Tile> result = new List<Tile>(mTileList);
			result.Reverse();
			result.Sort((a, b) =>
			{
				return -100000 * (a.DrawOrder - b.DrawOrder) + (int)(10000f * (a.Position.z - b.Position.z));
			});
			return result;
		}



		/// <summary>
		/// Returns -1 when the tile isn't listed.
		/// </summary>
		public int getTileIndex(Tile target_tile)
		{
			int itr = 0;
			foreach (Tile tile in this.getTileList())
			{
				if (target_tile == tile)
				{
					return itr;
				}
				++itr;
			}
			return -1;
		}



		public void initialize()
		{
		}

		public void update()
		{
			foreach (Tile tile in mTileList)
			{
				tile.resetDone();
			}
		}



		/// <summary>
		/// Only x and y come from pos, and the tile keeps its own z, the sort key for ties in
		/// getTileListSortByDrawOrder.
		/// </summary>
		public void entryTile(Tile new_tile, Vector3 pos)
		{
			new_tile.Position = new Vector3(pos.x, pos.y, new_tile.Position.z);
			mTileList.Add(new_tile);
		}

		/// <summary>
		/// Later tiles move down one index.
		/// </summary>
		public void deleteTile(Tile delete_tile)
		{
			mTileList.Remove(delete_tile);
			UnityEngine.Object.Destroy(delete_tile.gameObject);
		}

		/// <summary>
		/// The list is cleared after the loop, because removing tiles inside the foreach would
		/// break the enumeration.
		/// </summary>
		public void allDeleteTile()
		{
			foreach (var tile in mTileList)
			{
				UnityEngine.Object.Destroy(tile.gameObject);
			}
			mTileList.Clear();
		}

		public IReadOnlyList<TileSpriteInfo> getTileSpriteInfo()
		{
			return mTileSpriteInfo;
		}

		public int getSpriteIndex(byte[] path_hash)
		{
			int itr = 0;
			foreach (TileSpriteInfo info in mTileSpriteInfo)
			{
				if (Crypt.isEquals(info.PathHash, path_hash))
				{
					return itr;
				}
				++itr;
			}
			return -1;
		}

		/// <summary>
		/// A path already listed is replaced at the same position, after its ImageCache entry is
		/// cleared. The new entry reuses the stored Num and Center, not those of info. A new path
		/// is appended as a fresh TileSpriteInfo and not as info itself.
		/// </summary>
		public void addSprite(TileSpriteInfo info)
		{
			for(int i = 0; i < mTileSpriteInfo.Count; i++)
			{
				var list_info = mTileSpriteInfo[i];
				if(list_info.Path == info.Path)
				{
					ImageCache.clear(list_info.Path);
					mTileSpriteInfo[i] = new TileSpriteInfo(list_info.Path, list_info.Num, list_info.Texture.Center);
					return;
				}
			}
			mTileSpriteInfo.Add(new TileSpriteInfo(info.Path, info.Num, info.Texture.Center));
		}

		public void deleteSprite(TileSpriteInfo info)
		{
			// The index is -1 when the sprite isn't listed, and the loop below then still deletes
			// any tile whose getSpriteIndex() is -1.
			int index = this.getSpriteIndex(info.PathHash);

			// Tiles are gathered first because deleteTile removes them from mTileList, which can't
			// change while the foreach walks it.
			List<Tile> delete_tile_list = new List<Tile>();
			foreach (var tile in mTileList)
			{
				if (tile.getSpriteIndex() == index)
				{
					delete_tile_list.Add(tile);
				}
			}
			foreach (var tile in delete_tile_list)
			{
				this.deleteTile(tile);
			}

			if (0 <= index)
			{
				mTileSpriteInfo.RemoveAt(index);
			}
		}

		public void clearSpriteCache()
		{
			foreach(var info in mTileSpriteInfo)
			{
				ImageCache.clear(info.Path);
				Logger.AddLog("MapMgr", info.Path + "のキャッシュを削除しました。");
			}
		}

		/// <summary>
		/// Tiles are read one after another until the stream ends, so the data must hold only
		/// tiles.
		/// </summary>
		public void loadTileData(BinaryData data)
		{
			allDeleteTile();
			while (!data.IsEOF)
			{
				Tile tile = Tile.Create().AddComponent<Tile>();
				tile.loadData(data);
				mTileList.Add(tile);
			}
			foreach (Tile tile in getTileList())
			{
				tile.loadPostProcess();
			}
		}

		public void saveTileData(ref BinaryData data)
		{
			foreach (Tile tile in getTileList())
			{
				tile.saveData(ref data);
			}
		}

		/// <summary>
		/// Overwrites the file. Each path loses the file's folder prefix: with path
		/// "data/Map/tiles.txt", the sprite "data/Map/img/a.png" becomes "img/a.png". Exceptions
		/// are only logged.
		/// </summary>
		public void saveSpriteList(string path)
		{
			// save
			System.IO.FileInfo file_io = new System.IO.FileInfo(path);
			try
			{
				using (var writer = new System.IO.StreamWriter(file_io.Create(), System.Text.Encoding.UTF8))
				{
					foreach (var info in mTileSpriteInfo)
					{
						string line = "";
						// Line format is num,centerX,centerY,relativePath. Numbers are written in the
						// invariant culture, so a comma decimal separator can't add fields.
						line += info.Num.ToString() + ",";
						line += info.Texture.Center.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
						line += info.Texture.Center.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
						string filename = info.Path;
						filename = filename.Replace("\\", "/");
						string path_pre = System.IO.Path.GetDirectoryName(path).Replace("\\", "/") + "/";
						filename = filename.Replace(path_pre, "");
						filename = filename.Replace("//", "/");
						line += filename;

						writer.WriteLine(line);
					}
				}
			}
			catch (Exception e)
			{
				Logger.AddLog("TileMgr", e);
				UnityEngine.Debug.Log(e);
			}
		}

		/// <summary>
		/// Does nothing if the file is missing. Each fourth field is joined to the file's folder,
		/// so "img/a.png" loads as "data/Map/img/a.png". A bad line leaves only the sprites read
		/// before it.
		/// </summary>
		public void loadSpriteList(string path)
		{
			if(System.IO.File.Exists(path))
			{
				// load
				System.IO.FileInfo file_io = new System.IO.FileInfo(path);
				try
				{
					this.mTileSpriteInfo.Clear();
					using (var reader = new System.IO.StreamReader(file_io.OpenRead(), System.Text.Encoding.UTF8))
					{
						while (!reader.EndOfStream)
						{
							string line = reader.ReadLine();
							string[] arg = line.Split(',');
							int num = int.Parse(arg[0]);
							Vector2 center = new Vector2(float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(arg[2], System.Globalization.CultureInfo.InvariantCulture));
							string filename = System.IO.Path.GetDirectoryName(path).Replace("\\", "/") + "/" + arg[3];
							
							this.mTileSpriteInfo.Add(new TileSpriteInfo(filename, num, center));
						}
					}
				}
				catch (Exception e)
				{
					Logger.AddLog("TileMgr", e);
					UnityEngine.Debug.Log(e);
				}
			}
		}

		/// <summary>
		/// Each child of a TileList node becomes one tile, and other top-level nodes are skipped.
		/// </summary>
		public void loadTileData(RawData data)
		{
			allDeleteTile();
			foreach (var node in data.getNode())
			{
				switch (node.Name)
				{
					case "TileList":
						foreach (var child_node in node.getChild())
						{
							Tile tile = Tile.Create().AddComponent<Tile>();
							tile.loadData(child_node);
							mTileList.Add(tile);
						}
						break;

					default:
						break;
				}
			}

			foreach (Tile tile in getTileList())
			{
				tile.loadPostProcess();
			}
		}

		public void saveTileData(ref RawData data)
		{
			RawData.Node tile_list_node = new RawData.Node("TileList");
			foreach (Tile tile in getTileList())
			{
				tile.saveData(ref tile_list_node);
			}
			data.addNode(tile_list_node);
		}

		public void saveSpriteList(ref RawData data, string base_path)
		{
			RawData.Node sprite_list_node = new RawData.Node("SpriteList");
			foreach (var info in mTileSpriteInfo)
			{
				// The sheet's path relative to the saved file's folder, whatever folder either was given from:
				// "../Entrance/bg.png" for a map saved in data/Map/Other of a sheet in data/Map/Entrance.
				string filename = Uri.UnescapeDataString(new Uri(System.IO.Path.GetFullPath(base_path))
					.MakeRelativeUri(new Uri(System.IO.Path.GetFullPath(info.Path))).ToString());

				RawData.Node sprite_node = sprite_list_node.addChild("Sprite");
				sprite_node.addChild<string>("Path", filename);
				sprite_node.addChild<int>("ImageNum", info.Num);
				sprite_node.addChild<UnityEngine.Vector2>("Center", info.Texture.Center);
			}
			data.addNode(sprite_list_node);
		}

		/// <summary>
		/// A Sprite's children may come in any order, and a missing ImageNum or Center stays 0 or
		/// Vector2.zero.
		/// </summary>
		public void loadSpriteList(RawData data, string base_path)
		{
			this.mTileSpriteInfo.Clear();
			// The path is rebuilt from base_path's directory, which saveSpriteList wrote it relative
			// to.
			string path_pre = System.IO.Path.GetDirectoryName(base_path).Replace("\\", "/") + "/";
			foreach (RawData.Node list_node in data.getNode())
			{
				switch (list_node.Name)
				{
					case ("SpriteList"):
						foreach (RawData.Node node in list_node.getChild())
						{
							switch (node.Name)
							{
								case ("Sprite"):
									string path_tex = "";
									int num = 0;
									Vector2 center = Vector2.zero;
									foreach (RawData.Node node_child in node.getChild())
									{
										switch (node_child.Name)
										{
											case ("Path"):
												path_tex = path_pre + node_child.getValue<string>();
												break;
											case ("ImageNum"):
												num = node_child.getValue<int>();
												break;
											case ("Center"):
												center = node_child.getValue<Vector2>();
												break;
											default:
												break;
										}
									}
									this.mTileSpriteInfo.Add(new TileSpriteInfo(path_tex, num, center));
									break;

								default:
									break;
							}
						}
						break;

					default:
						break;
				}
			}
		}
	}
}
