/*
 * Turns a PVE fog map into a texture for shaders. UpdateCells draws each cell as a 4×4 pixel block
 * in a palette colour, with one extra cell of padding on every side. It then uploads the pixels
 * and publishes the texture as a global shader texture behind a global keyword. CreateNewTexture
 * runs whenever the padded size changes: it recomputes the row offsets that FillBlock relies on,
 * reallocates the pixel buffer and sets the boundaries vector. Exit, also run from OnDestroy,
 * turns the keyword off and clears the globals.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BelriNex.Unity.Game.Ui.Pve
{
	/// <summary>
	/// PVE fog of war mask shader utils.
	/// </summary>
	public class PveFogWarMask : MonoBehaviour
	{
		/// <summary>
		/// Replaced by CreateNewTexture, which destroys the previous instance first; both of its
		/// sides are rounded up to powers of two.
		/// </summary>
		private Texture2D _cellsFog;
		/// <summary>
		/// Padded map size in cells (map size plus two) that the texture and offsets were built
		/// for; UpdateCells rebuilds them when this no longer matches.
		/// </summary>
		private int _lastWidth, _lastHeight;
		/// <summary>
		/// Distances in the pixel buffer to rows one, two and three of a 4×4 block, where one pixel
		/// row is _lastWidth * 4 pixels.
		/// </summary>
		private int _offset1, _offset2, _offset3;
		private Color32[] _pixels;
		/// <summary>
		/// True while the keyword is enabled and the global fog texture points at _cellsFog.
		/// </summary>
		private bool _enabled;
		
		private static readonly ColorSet CloudColors;

		static PveFogWarMask()
		{
			var links = Share.PrefabLinks.PveLinks;
			
			// Palette slot 0 is white, slots 1 to 3 are the configured cloud colours, and slots 4
			// to 6 are halfway blends of pairs of them. In the 2D table, equal types give their
			// own colour, while types 1 and 2 give slot 4, their blend. Cell type values are used
			// directly as indices, so they must stay within 0..3.
			CloudColors = new ColorSet(
				new Color32[] 
				{ 
					new Color32(255, 255, 255, 255),
					links.PveCloudsNormalColor, 
					links.PveCloudsToExploreColor, 
					links.PveCloudsExploredColor, 
					Color32.Lerp(links.PveCloudsNormalColor, links.PveCloudsToExploreColor, .5f),
					Color32.Lerp(links.PveCloudsNormalColor, links.PveCloudsExploredColor, .5f),
					Color32.Lerp(links.PveCloudsToExploreColor, links.PveCloudsExploredColor, .5f),
				},
				new [] 
				{
					new[] {0, 1, 2, 3},
					new[] {1, 1, 4, 5},
					new[] {2, 4, 2, 6},
					new[] {3, 5, 6, 3},
				}, 
				new [] 
				{
					new [] 
					{
						new[] {0, 1, 2, 3}, 
						new[] {1, 1, 4, 5}, 
						new[] {2, 4, 2, 6}, 
						new[] {3, 5, 6, 3},
					},
					new [] 
					{
						new[] {1, 1, 4, 5}, 
						new[] {1, 1, 4, 5}, 
						new[] {4, 4, 2, 6}, 
						new[] {5, 5, 6, 3},
					},
					new [] 
					{
						new[] {2, 4, 2, 6}, 
						new[] {4, 4, 4, 5}, 
						new[] {2, 4, 2, 6}, 
						new[] {6, 5, 6, 6},
					},
					new [] 
					{
						new[] {3, 5, 6, 3}, 
						new[] {5, 5, 4, 5}, 
						new[] {6, 4, 6, 6}, 
						new[] {3, 5, 6, 3},
					},
				});
		}

		/// <summary>
		/// Writes one 4×4 block whose lower-left pixel is bottomLeft: the twelve edge pixels only
		/// when fillBorders is true, then the four centre pixels. The offsets must belong to the
		/// current texture, so CreateNewTexture has to have run first.
		/// </summary>
		private void FillBlock(Color32[] pixels, ColorSet colorSet, int bottomLeft, int colorId, bool fillBorders = true)
		{
			if (fillBorders)
			{
				pixels[bottomLeft] =
					pixels[bottomLeft + 1] =
					pixels[bottomLeft + 2] =
					pixels[bottomLeft + 3] =

					pixels[bottomLeft + _offset1] = 
					pixels[bottomLeft + _offset1 + 3] =

					pixels[bottomLeft + _offset2] =
					pixels[bottomLeft + _offset2 + 3] =

					pixels[bottomLeft + _offset3] =
					pixels[bottomLeft + _offset3 + 1] =
					pixels[bottomLeft + _offset3 + 2] =
					pixels[bottomLeft + _offset3 + 3] = colorSet[colorId];
			}

			pixels[bottomLeft + _offset1 + 1] =
			pixels[bottomLeft + _offset1 + 2] =
			pixels[bottomLeft + _offset2 + 1] =
			pixels[bottomLeft + _offset2 + 2] = colorSet[colorId];
		}

		private void FillBlock(int bottomLeft, int colorId, bool fillBorders = true)
		{
			FillBlock(_pixels, CloudColors, bottomLeft, colorId, fillBorders);
		}

        /// <summary>
        /// x and y are padded coordinates in which 1..size is the map, so the padding and anything
        /// beyond it read as Opened; x = 0, for example, touches no array element.
        /// </summary>
        private static PveFogWar.FogCellType GetCellType(PveFogWar.FogCellType[] map, int x, int y, int sizeX, int sizeY)
		{
            return x <= 0 || y <= 0 || x > sizeX || y > sizeY ? PveFogWar.FogCellType.Opened : map[(y - 1) * sizeX + (x - 1)];
		}

		/// <summary>
		/// Colours the edge of the block at id from the eight neighbours of cell (x, y). Each
		/// corner blends three neighbours through the 3D table, and each pair of edge pixels takes
		/// the colour of the neighbour on that side. The 2×2 centre is not written.
		/// </summary>
		private void FillBlockBorders(PveFogWar.FogCellType[] map, int id, int x, int y, int sizeX, int sizeY)
		{
            var bl = GetCellType(map, x - 1, y, sizeX, sizeY);
            var tl = GetCellType(map, x - 1, y + 1, sizeX, sizeY);
            var tc = GetCellType(map, x, y + 1, sizeX, sizeY);
            var tr = GetCellType(map, x + 1, y + 1, sizeX, sizeY);
            var br = GetCellType(map, x + 1, y, sizeX, sizeY);
            var bb = GetCellType(map, x + 1, y - 1, sizeX, sizeY);
            var bc = GetCellType(map, x, y - 1, sizeX, sizeY);
            var lb = GetCellType(map, x - 1, y - 1, sizeX, sizeY);
			
			_pixels[id] =						CloudColors[lb, bl, bc];
			_pixels[id + 3] =					CloudColors[bb, bc, br];
			_pixels[id + _offset3] =			CloudColors[tl, tc, bl];
			_pixels[id + _offset3 + 3] =		CloudColors[tr, br, tc];
			
			_pixels[id + 1] =
			_pixels[id + 2] =					CloudColors[bc];
			_pixels[id + _offset1] =
			_pixels[id + _offset2] =			CloudColors[bl];
			_pixels[id + _offset1 + 3] =
			_pixels[id + _offset2 + 3] =		CloudColors[br];
			_pixels[id + _offset3 + 1] =
			_pixels[id + _offset3 + 2] =		CloudColors[tc];
		}

        /// <summary>
        /// map holds sizeX * sizeY states row by row, starting from the bottom row. A zero state
        /// gives palette slot 0 and any other state slot 1, and every call redraws the whole
        /// buffer.
        /// </summary>
        public void UpdateCells(PveFogWar.FogState[] map, int sizeX, int sizeY)
		{
            int w = sizeX;
            int h = sizeY;
			// One extra cell on each side, drawn in slot 0 by the loop below.
			int cw = w + 2;
			int ch = h + 2;
			if (_lastWidth != cw || _lastHeight != ch)
			{
				_enabled = false;
				CreateNewTexture(cw, ch);
			}

			int id = 0;
			for (int y = 0; y < ch; ++y)
			{
				for (int x = 0; x < cw; ++x)
				{
					if (x <= 0 || y <= 0 || x > w || y > h)
						FillBlock(id, 0);
					else
						FillBlock(id, map[(y - 1) * sizeX + (x - 1)] == 0 ? 0 : 1);

					id += 4;
				}
				// The x loop moved id on by one pixel row (cw * 4); three more rows put it at the
				// next row of blocks.
				id += _offset3;
			}
            // Only the used lower-left region is written; the rest of the power-of-two texture is
            // not touched here.
            _cellsFog.SetPixels32(0, 0, _lastWidth * 4, _lastHeight * 4, _pixels);
            _cellsFog.Apply(false, false);
			
			// A size change cleared _enabled, so the new texture is bound to the global name
			// again.
			if (!_enabled)
			{
				_enabled = true;

				Shader.EnableKeyword("WELVALIO_PVE_MAP_IS_MASKED");
				Shader.SetGlobalTexture("_gPVEmap_fogTexture", _cellsFog);
			}
		}

		public void OnDestroy()
		{
			Exit();
		}

		/// <summary>
		/// Does nothing unless UpdateCells has enabled the mask, so repeated calls after the first
		/// do nothing.
		/// </summary>
		public void Exit()
		{
			if (_enabled)
			{
				_enabled = false;
				Shader.DisableKeyword("WELVALIO_PVE_MAP_IS_MASKED");
				Shader.SetGlobalTexture("_gPVEmap_texture", null);
				Shader.SetGlobalTexture("_gPVEmap_fogTexture", null);
			}
		}

		/// <summary>
		/// Smallest power of two not below num, e.g. 40 gives 64; inputs of 1 or less give 1.
		/// </summary>
		private static int NextPowerOf2(int num)
		{
			int powerNum = 1;
			while (num > powerNum)
				powerNum *= 2;
			return powerNum;
		}

		/// <summary>
		/// w and h are padded cell counts. For a 10×6 map, w = 12 and h = 8, so rows are 48 pixels,
		/// the texture is 64×32 and the buffer holds 12 * 8 * 16 = 1536 pixels.
		/// </summary>
		private void CreateNewTexture(int w, int h)
		{
			if (_cellsFog != null)
				Destroy(_cellsFog);

			_lastWidth = w;
			_lastHeight = h;
			_offset1 = w * 4;
			_offset2 = _offset1 * 2;
			_offset3 = _offset1 * 3;
			var tw = NextPowerOf2(w * 4);
			var th = NextPowerOf2(h * 4);
			
			_cellsFog = new Texture2D(tw, th, TextureFormat.RGBA32, false)
			{
				filterMode = FilterMode.Bilinear,
				anisoLevel = 1,
				wrapMode = TextureWrapMode.Clamp
			};
			_pixels = new Color32[w * h * 16];

			// The corners are the padding cell at model (-1, -1) and the last cell the whole
			// power-of-two texture covers, which is 64 / 4 - 1 = 15 across in the example.
			var topRight = ViewPve.Model2View(tw / 4 - 1, th / 4 - 1);
			var bottomLeft = ViewPve.Model2View(-1f, -1f);
			Shader.SetGlobalVector("_gPVEmap_boundaries", new Vector4(bottomLeft.x, bottomLeft.z, topRight.x, topRight.z));
		}

		/// <summary>
		/// Palette with lookup tables that turn one, two or three cell types into a colour; the int
		/// indexer reads a palette slot directly.
		/// </summary>
		private class ColorSet
		{
			private Color32[] _colors;
			private readonly int[][] _indices2D;
			private readonly int[][][] _indices3D;

			public ColorSet(Color32[] colors, int[][] indices2D, int[][][] indices3D)
			{
				_colors = colors;
				_indices2D = indices2D;
				_indices3D = indices3D;
			}

			public void ResetColors(Color32[] newColors)
			{
				_colors = newColors;
			}

			public Color32 this[int id]
			{
				get { return _colors[id]; }
			}

			public Color32 this[PveFogWar.FogCellType cellType]
			{
				get { return _colors[(int)cellType]; }
			}

			public Color32 this[PveFogWar.FogCellType cellType1, PveFogWar.FogCellType cellType2]
			{
				get { return _colors[_indices2D[(int)cellType1][(int)cellType2]]; }
			}

			public Color32 this[PveFogWar.FogCellType cellType1, PveFogWar.FogCellType cellType2, PveFogWar.FogCellType cellType3]
			{
				get { return _colors[_indices3D[(int)cellType1][(int)cellType2][(int)cellType3]]; }
			}
		}

	}
}
