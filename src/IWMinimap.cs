/*
 * Builds a scrolling, rotating minimap of the loaded level by rendering its map cells from above
 * into JPEG tiles, or reusing cached tiles, and then showing those tiles around the player. On its
 * first Update it reads every cell key from IWManager, finds the key bounds and starts the
 * _CreateMinimap coroutine. That coroutine handles one tile of _cntpertex by _cntpertex cells at a
 * time and creates one UI object per tile. Once _done is set, Update moves the tiles against the
 * player's position and yaw, and loads or frees each tile's texture as it enters or leaves the
 * panel's view. AddMinimapElement and ChangeParents work on tiles that already exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// One minimap tile object. BasePos is its position under MinimapParent before the player offset is
/// added, and TexX/TexY are the tile coordinates that AddMinimapElement matches against.
/// </summary>
public class IWMinimapCellData
{
	public Transform MinimapCell;
	public Vector3 BasePos;
	public UITexture UITex;
	public IWMinimapTextureData TextureData;
	public int TexX;
	public int TexY;
}

/// <summary>
/// Holds a tile's image file name. tex stays null while the tile is out of view, and Update fills
/// it once the tile becomes visible.
/// </summary>
public class IWMinimapTextureData
{
	public Texture2D tex;
	public bool cache;
	public string path;

	public IWMinimapTextureData(Texture2D t, bool c, string p)
	{
		tex = t;
		cache = c;
		path = p;
	}
}

public class IWMinimap : MonoBehaviour
{
	/// <summary>
	/// Size is the pixel width of one cell inside a tile and MapTexSize is the tile width, so with
	/// the defaults each tile side holds 512 / 64 = 8 cells (_cntpertex).
	/// </summary>
	public int Size = 64;
	public int MapTexSize = 512;

	public Camera _cam;
	public GameObject MinimapCellPrefab;
	public Light SunLight;
	public UIPanel MinimapPanel;
	public Transform MinimapParent;
	public GameObject MinimapArrow;

	protected bool _done;
	protected IWManager _iw;
	protected BetterList<string> _keys;
	protected int _cntpertex;
	protected string[] _cacheFiles;
	protected bool _fog;
	protected Color _sunColor;
	protected Color _ambientColor;
	/// <summary>
	/// Buffer of the background colour, built once per _CreateMinimap run and reused to clear every
	/// rendered tile.
	/// </summary>
	private Color32[] _backColor;

	protected bool _start = true;

	/// <summary>
	/// _txs gets one entry per tile key "texx_texy" during _CreateMinimap and is cleared once the
	/// tile objects exist. The bounds start inverted, so the first key sets both the min and the
	/// max.
	/// </summary>
	protected Dictionary<string, IWMinimapTextureData> _txs = new Dictionary<string, IWMinimapTextureData>();
	protected int _minx = int.MaxValue;
	protected int _maxx = int.MinValue;
	protected int _miny = int.MaxValue;
	protected int _maxy = int.MinValue;
	protected BetterList<IWMinimapCellData> _minimapCells = new BetterList<IWMinimapCellData>();
	/// <summary>
	/// Sum of every SetMapShift offset; Update subtracts it from the player position before
	/// converting to map pixels.
	/// </summary>
	protected Vector3 _shift = Vector3.zero;
	private BetterList<string> _proclst = new BetterList<string>();
	private static IWMinimap _instance;
	private Texture2D _texture;

	public static IWMinimap Instance
	{
		get { return _instance; }
	}

	public int MinX
	{
		get { return _minx; }
	}

	public int MinY
	{
		get { return _miny; }
	}

	public int MaxX
	{
		get { return _maxx; }
	}

	public int MaxY
	{
		get { return _maxy; }
	}

	public bool IsReady()
	{
		return _done;
	}

	public int Progress
	{
		get
		{
			if (_iw != null && _keys != null)
			{
				// Percentage of cells already handled: with 200 cells and 50 keys left, 100 - 50 *
				// 100 / 200 = 75.
				return 100 - (_keys.Count * 100 / _iw.Cells.Count);
			}
			return 0;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		// The cache file list is read only here, so tiles written later in this session are not in
		// it.
		_cntpertex = MapTexSize / Size;
		try
		{
			_cacheFiles = UnifiedIO.Directory.EnumerateFiles(string.Empty, null, SearchOption.TopDirectoryOnly);
		}
		catch (Exception ex)
		{
			Debug.Log("IWMinimap Start: " + ex.Message);
		}
	}

	public void SetMapShift(Vector3 shift)
	{
		_shift += shift;
	}

	public Vector3 GetMapShift()
	{
		return _shift;
	}

	public void Show(bool show)
	{
		this.enabled = show;
		MinimapPanel.cachedGameObject.SetActive(show);
		MinimapArrow.SetActive(show);
	}

	public void ShowArrow(bool show)
	{
		MinimapArrow.SetActive(show);
	}

	public bool IsVisible()
	{
		return MinimapPanel.cachedGameObject.activeSelf;
	}

	void Update()
	{
		// Setup runs once, on the first Update, and IWManager.Instance must already hold its cells
		// by then. Keys have the form "x_y" in cell coordinates.
		if (_start)
		{
			_start = false;
			_iw = IWManager.Instance;
			_keys = new BetterList<string>();

			foreach (string s in _iw.Cells.Keys)
			{
				_keys.Add(s);

				int p = s.IndexOf("_");
				int x = int.Parse(s.Substring(0, p));
				int y = int.Parse(s.Substring(p + 1));

				if (x < _minx)
					_minx = x;
				if (x > _maxx)
					_maxx = x;

				if (y < _miny)
					_miny = y;
				if (y > _maxy)
					_maxy = y;
			}

			Debug.Log("Map size: " + (_maxx - _minx) + " x " + (_maxy - _miny) + ", min=(" + _minx + ", " + _miny + "), max=(" + _maxx + ", " + _maxy + ")");

			StartCoroutine(_CreateMinimap());
		}
		if (_done)
		{
			IWPlayer player = IWPlayer.Instance;
			if (player)
			{
				Vector3 pos = player.Transf.position - _shift;
				// World units become map pixels at Size pixels per IWCell.Size. World z drives map
				// x and world x drives negative map y; for example, a player at z = 2 *
				// IWCell.Size moves every tile by 2 * Size pixels along x.
				Vector3 shift = new Vector3(pos.z * Size / IWCell.Size, -pos.x * Size / IWCell.Size);

				foreach (IWMinimapCellData cd in _minimapCells)
				{
					cd.MinimapCell.localPosition = cd.BasePos + shift;
				}

				// The parent turns by the player's yaw minus 90 degrees, so the map rotates with
				// the player.
				MinimapParent.localEulerAngles = new Vector3(0, 0, player.Transf.localEulerAngles.y - 90);

				foreach (IWMinimapCellData cd in _minimapCells)
				{
					// Only tiles the panel can see keep a texture. A visible tile without one is
					// read from its JPEG file; a hidden tile has its texture destroyed and is
					// disabled. A failed read leaves tex null, so the load is tried again on a
					// later frame.
					if (MinimapPanel.IsVisible(cd.UITex))
					{
						if (cd.TextureData.tex == null)
						{
							Debug.Log("IWMinimap: loading " + cd.TextureData.path);
							try
							{
								byte[] bytes = UnifiedIO.File.ReadBytes(cd.TextureData.path);
								cd.TextureData.tex = new Texture2D(MapTexSize, MapTexSize, TextureFormat.RGB24, false);
								cd.TextureData.tex.LoadImage(bytes);
								cd.TextureData.tex.Apply();
								cd.UITex.mainTexture = cd.TextureData.tex;
								cd.UITex.enabled = true;
							}
							catch (Exception ex)
							{
								Debug.Log("IWMinimap loading: " + ex.Message);
							}
						}
					}
					else
					{
						if (cd.TextureData.tex != null)
						{
							cd.UITex.mainTexture = null;
							Destroy(cd.TextureData.tex);
							cd.TextureData.tex = null;
							cd.UITex.enabled = false;
						}
					}
				}
			}
		}
	}

	IEnumerator _CreateMinimap()
	{
		// Rendering uses no fog, white sunlight and mid-grey ambient light; the saved values are
		// put back after all tiles are made.
		_fog = RenderSettings.fog;
		RenderSettings.fog = false;

		_sunColor = SunLight.color;
		SunLight.color = Color.white;

		_ambientColor = RenderSettings.ambientLight;
		RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);

		// basename is the save file name without its folder or extension, lowercased. For example,
		// "Levels/City.lvl" gives "city", and tile 2_3 is then saved as
		// "city2_3-<LevelVersion>.jpg".
		string basename = _iw.SavePath.Substring(_iw.SavePath.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		basename = basename.Substring(0, basename.LastIndexOf(".")).ToLower();

		// Each pass takes the last remaining key, finds its tile and removes every remaining cell
		// of that tile. Each tile is therefore visited once, and the loop ends when no keys are
		// left.
		while (_keys.Count > 0)
		{
			string key = _keys[_keys.Count - 1];

			int p = key.IndexOf("_");
			int cellx = int.Parse(key.Substring(0, p));
			int celly = int.Parse(key.Substring(p + 1));

			// Tile x counts down from _maxx and tile y counts up from _miny. For example, with
			// _maxx = 20, cell x = 3 and 8 cells per tile, (20 - 3) / 8 = 2 is the tile and (20 -
			// 3) % 8 = 1 is the cell within it.
			int texx = (_maxx - cellx) / _cntpertex;
			int texy = (celly - _miny) / _cntpertex;
			string texkey = texx + "_" + texy;

			bool cached = false;
			string fname = basename + texkey;

			if (_cacheFiles != null)
			{
				// A cache file is named "<fname>-<version>.jpg". A file from another level version is
				// deleted and the texture is re-rendered. Only the first name match is checked.
				foreach (string f in _cacheFiles)
				{
					if (Path.GetFileName(f).ToLower().StartsWith(fname + "-"))
					{
						int p1 = f.LastIndexOf("-");
						string verstr = f.Substring(p1 + 1, f.LastIndexOf(".") - p1 - 1);

						if (IWManager.Instance.LevelVersion == int.Parse(verstr))
						{
							cached = true;
							break ;
						}
						try
						{
							cached = false;
							UnifiedIO.File.Delete(f);
						}
						catch (Exception ex)
						{
							Debug.Log("IWMinimap delete: " + ex.Message);
						}
						break;
					}
				}
			}

			if (!cached)
			{
				// One render texture is created and reused for every uncached tile, and it is
				// destroyed after the loop.
				if (_texture == null)
					_texture = new Texture2D(MapTexSize, MapTexSize, TextureFormat.RGB24, false);

				if (_backColor == null)
				{
					_backColor = new Color32[MapTexSize * MapTexSize];
					for (int i = 0; i < _backColor.Length; i++)
					{
						Color32 c = _backColor[i];
						c.a = 255;
						c.r = 113;
						c.g = 130;
						c.b = 93;
						_backColor[i] = c;
					}
				}
				// Clearing to the background colour first means cells absent from the level keep
				// that colour in the tile.
				_texture.SetPixels32(_backColor);

				// Matching keys are collected in _proclst and removed from _keys only after this
				// indexed walk has finished.
				for (int i = 0; i < _keys.Count; i++)
				{
					key = _keys[i];
					p = key.IndexOf("_");
					cellx = int.Parse(key.Substring(0, p));
					celly = int.Parse(key.Substring(p + 1));

					int tx = (_maxx - cellx) / _cntpertex;
					int ty = (celly - _miny) / _cntpertex;
					if (tx != texx || ty != texy)
						continue;

					_proclst.Add(key);

					int lcellx = (_maxx - cellx) % _cntpertex;
					int lcelly = (celly - _miny) % _cntpertex;

					IWCellData cd = _iw.Cells[key];
					// Each cell is loaded and the camera is placed 100 units above it. After the
					// frame is drawn, the cell's Size by Size image is copied into the tile and
					// the cell is released, so this costs at least one frame per cell.
					IWCell c = _iw.GetCell(cellx, celly, cd.altitude, -1, IWDirection.IWEast);

					_cam.transform.parent = c.Transf;
					_cam.transform.localPosition = new Vector3(0, 100, 0);

					// Waiting for the end of the frame lets the camera finish drawing the cell
					// before RenderMapCell reads it.
					yield return new WaitForEndOfFrame();

					RenderMapCell(_texture, lcellx, lcelly);

					_cam.transform.parent = null;
					_iw.ReleaseCell(c);
				}
				foreach (string k in _proclst)
				{
					_keys.Remove(k);
				}
				_proclst.Clear();

				// A failed write is only logged, and the entry added below still points at that
				// file name.
				byte[] data = _texture.EncodeToJPG(82);
				try
				{
					UnifiedIO.File.WriteBytes(basename + texkey + "-" + _iw.LevelVersion + ".jpg", data);
				}
				catch (Exception ex)
				{
					Debug.Log("IWMinimap: save " + ex.Message);
				}
			}
			else
			{
				// A cached tile needs no rendering, but its cells must still leave _keys for the
				// outer loop to advance.
				for (int i = 0; i < _keys.Count; i++)
				{
					key = _keys[i];
					p = key.IndexOf("_");
					cellx = int.Parse(key.Substring(0, p));
					celly = int.Parse(key.Substring(p + 1));

					int tx = (_maxx - cellx) / _cntpertex;
					int ty = (celly - _miny) / _cntpertex;
					if (tx != texx || ty != texy)
						continue;

					_proclst.Add(key);
				}
				foreach (string k in _proclst)
				{
					_keys.Remove(k);
				}
				_proclst.Clear();
			}
			_txs.Add(texkey, new IWMinimapTextureData(null, true, basename + texkey + "-" + _iw.LevelVersion + ".jpg"));
		}

		if (_texture != null)
			Destroy(_texture);

		_proclst.Release();

		foreach (string s in _txs.Keys)
		{
			IWMinimapTextureData t = _txs[s];

			int p = s.IndexOf("_");
			int x = int.Parse(s.Substring(0, p));
			int y = int.Parse(s.Substring(p + 1));

			// Tile positions are the tile index times MapTexSize, offset by the map bounds in
			// pixels plus half a cell (Size / 2).
			int mx = _maxx * Size + Size / 2;
			int my = _miny * Size - Size / 2;

			GameObject go = Instantiate(MinimapCellPrefab);
			UITexture uitex = go.GetComponent<UITexture>();
			go.transform.parent = MinimapParent;
			go.transform.localPosition = new Vector3(
				x * MapTexSize - mx,
				y * MapTexSize + my);
			go.transform.localScale = Vector3.one;

			IWMinimapCellData cd = new IWMinimapCellData();
			cd.MinimapCell = go.transform;
			cd.BasePos = go.transform.localPosition;
			cd.TextureData = t;
			cd.UITex = uitex;
			cd.TexX = x;
			cd.TexY = y;
			// The texture stays off until Update finds the tile visible.
			uitex.enabled = false;

			_minimapCells.Add(cd);
		}

		_backColor = null;
		_txs.Clear();

		RenderSettings.fog = _fog;
		SunLight.color = _sunColor;
		RenderSettings.ambientLight = _ambientColor;

		_cam.enabled = false;

		// _done gates the tile handling in Update. The minimap stays hidden until Show(true) is
		// called.
		_done = _keys.Count == 0;

		Show(false);
	}

	/// <summary>
	/// Copies the Size by Size lower-left block of the camera's target texture into the tile at
	/// cell (x, y). For example, cell (1, 2) lands at pixels (64, 128) with Size 64.
	/// </summary>
	void RenderMapCell(Texture2D tx, int x, int y)
	{
		Debug.Log("RenderMapCell: " + x + ", " + y);
		RenderTexture.active = _cam.targetTexture;
		tx.ReadPixels(new Rect(0, 0, Size, Size), x * Size, y * Size);
		RenderTexture.active = null;
	}

	void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Parents elem to the tile holding cell (cellx, celly) and places it inside that cell. Nothing
	/// happens if no tile matches, as is the case before _CreateMinimap has made the tiles.
	/// </summary>
	public void AddMinimapElement(int cellx, int celly, int offsetx, int offsety, GameObject elem)
	{
		int texx = (_maxx - cellx) / _cntpertex;
		int texy = (celly - _miny) / _cntpertex;
		int lcellx = (_maxx - cellx) % _cntpertex;
		int lcelly = (celly - _miny) % _cntpertex;
		// Offsets from -54 to 54 span one cell width, with x flipped. With Size 64, an offsetx of
		// 0 gives the cell centre (32), 54 gives 0 and -54 gives 64.
		int xx = Size * lcellx + (54 - offsetx) * Size / 108;
		int yy = Size * lcelly + (54 + offsety) * Size / 108;

		foreach (IWMinimapCellData cd in _minimapCells)
		{
			if (cd.TexX == texx && cd.TexY == texy)
			{
				elem.transform.parent = cd.MinimapCell;
				elem.transform.localScale = Vector3.one;
				elem.transform.localPosition = new Vector3(xx, yy, 0);
				break ;
			}
		}
	}

	public void ChangeParents(UIPanel panel, Transform parent)
	{
		// The old parent's rotation is reset here because Update only rotates the current
		// MinimapParent and will no longer touch the old one.
		MinimapParent.transform.rotation = Quaternion.identity;
		MinimapParent = parent;
		MinimapPanel = panel;
		foreach (IWMinimapCellData cd in _minimapCells)
		{
			cd.MinimapCell.parent = MinimapParent;
		}
	}
}
