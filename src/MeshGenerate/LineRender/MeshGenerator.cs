/*
 * Builds a Unity line mesh from a polyline in which every line point becomes a pair of vertices at
 * the same position, optionally with an extra pair before the first point and after the last for
 * end caps. Generate picks the two-point or the multi-point path, and both run GenerateCommon,
 * which fills scratch arrays in a fixed order: positions and triangles, then per-vertex direction
 * vectors and cumulative lengths, then UVs, the secondary channels chosen by SecondaryU and
 * SecondaryV, and colors. The passes share the cursor fields _p, _n, _l and _v, each resetting the
 * ones it uses, and every per-vertex array is sized from _vertexPositions. CreateMesh hands the
 * arrays to the base class, writing the directions into normals and tangents and the secondary
 * channels into uv2, then clears them.
 */
using System;
using UnityEngine;
using WELVALIO.Extensions;
namespace MeshGenerate.LineRender
{
	[Serializable]
	public class MeshGenerator: MeshGeneratorBaseClass
	{
		public enum Modes
		{
			Broken, OneSegment, Continious
		}
		/// <summary>
		/// A Force value only chooses which path runs; that path still throws if the point count
		/// does not match it.
		/// </summary>
		public enum GenerationModes
		{
			AutoDetect, ForceOneSegment, ForceContinious
		}
		/// <summary>
		/// Selects what GetSecondaryArray feeds into each component of uv2; VectorLength has no
		/// generator of its own and reuses the lengths filled by the direction pass.
		/// </summary>
		public enum ExtraContent
		{
			OffsetMask, EndsMask, GraphValue, VectorLength, FillWithZeroes, FillWithOnes, FillWithMinusOnes
		}

		/// <summary>
		/// UV corners used by the two UV passes; x is U along the line and y is V across it.
		/// </summary>
		static readonly Vector2 ZeroZero = new Vector2(0f, 0f);
		static readonly Vector2 OneOne = new Vector2(1f, 1f);
		static readonly Vector2 MiddleDown = new Vector2(.5f, 0f);
		static readonly Vector2 MiddleUp = new Vector2(.5f, 1f);
		static readonly Vector2 ZeroOne = new Vector2(0f, 1f);
		static readonly Vector2 OneZero = new Vector2(1f, 0f);

		/// <summary>
		/// The setter rejects fewer than two points, and GetLinePoints substitutes a unit segment
		/// along Z when this is null.
		/// </summary>
		[SerializeField][HideInInspector]Vector3[] _linePoints;
		public bool GenerateStart;
		public bool GenerateEnd;
		public GenerationModes GenerationMode;
		public bool NormalizeOffsetVectors = true;
		public bool StretchUVs = true;
		public ExtraContent SecondaryU;
		public ExtraContent SecondaryV = ExtraContent.GraphValue;
		public AnimationCurve SpecialValueGraph;
		public Gradient CombinedGradient;
		public AnimationCurve ColorRampR;
		public AnimationCurve ColorRampG;
		public AnimationCurve ColorRampB;
		public AnimationCurve ColorRampA;


		/// <summary>
		/// Sum of segment lengths; dividing a _lengthPos entry by it gives a 0..1 position for
		/// stretched UVs and ramps.
		/// </summary>
		[SerializeField][HideInInspector]float _totalLength;
		/// <summary>
		/// Cumulative distance from the first point to each line point, one entry per point, filled
		/// only when IsLengthPosRequired is true.
		/// </summary>
		[SerializeField][HideInInspector]float[] _lengthPos;
		/// <summary>
		/// Scratch arrays rebuilt on each generation and nulled before and after it; all but
		/// _lengthPos and _triangleIndices hold one entry per vertex.
		/// </summary>
		[SerializeField][HideInInspector]Vector3[] _vertexPositions;
		[SerializeField][HideInInspector]int[] _triangleIndices;
		/// <summary>
		/// _previousDir becomes mesh normals; _nextDir becomes tangents, with w set to zero by the
		/// Vector3 to Vector4 conversion, and stays null on the two-point path.
		/// </summary>
		[SerializeField][HideInInspector]Vector3[] _previousDir;
		[SerializeField][HideInInspector]Vector4[] _nextDir;
		/// <summary>
		/// Full segment length on end pairs, the shorter adjacent segment at inner points, and zero
		/// on cap vertices.
		/// </summary>
		[SerializeField][HideInInspector]float[] _vectorLength;
		/// <summary>
		/// Write cursors: _p for _previousDir, _n for _nextDir, _v for per-vertex arrays, and _l
		/// for triangle indices in VertexPositions_Generate but for _lengthPos everywhere else.
		/// </summary>
		[SerializeField][HideInInspector]int _p;
		[SerializeField][HideInInspector]int _n;
		[SerializeField][HideInInspector]int _l;
		[SerializeField][HideInInspector]int _v;
		[SerializeField][HideInInspector]Vector2[] _mainUVs;
		[SerializeField][HideInInspector]float[] _offsetsMask;
		[SerializeField][HideInInspector]float[] _endsMask;
		[SerializeField][HideInInspector]float[] _specialValue;
		[SerializeField][HideInInspector]Color[] _colors;
		[SerializeField][HideInInspector]float[] _zeroes;
		[SerializeField][HideInInspector]float[] _ones;
		[SerializeField][HideInInspector]float[] _minusOnes;

		public ColorsMode GenerateColorsMode = ColorsMode.SingleRamp;
		public Color ConstantColor = Color.white;

		/// <summary>
		/// Goes through the LinePoints setter, so fewer than two points throws ArgumentException
		/// and a null array throws when its Length is read.
		/// </summary>
		public MeshGenerator(Vector3[] lineVertices)
		{
			this.DefaultMeshName = MeshGenerator.NewMeshName;
			this.LinePoints = lineVertices;
		}

		/// <summary>
		/// Lazily stores a default segment from the origin to (0,0,1), so this getter does not
		/// return null.
		/// </summary>
		public Vector3[] GetLinePoints()
		{
			var b = this;
			return _linePoints ?? (b._linePoints = new[]{ new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) });
		}
		/// <summary>
		/// Keeps the caller's array itself, so later edits to it change the next generated mesh;
		/// returns this for chaining.
		/// </summary>
		public MeshGenerator SetLinePoints(Vector3[] newValue)
		{
			if (newValue.Length < 2)
				throw new ArgumentException("At least 2 vertices are required", "newValue");
			_linePoints = newValue;
			return this;
		}
		/// <summary>
		/// VectorLength is absent because _vectorLength is filled whether or not this is true.
		/// </summary>
		protected bool IsLengthPosRequired { get { return SecondaryU == ExtraContent.GraphValue || SecondaryV == ExtraContent.GraphValue || StretchUVs || IsColorsRamp; } }
		protected bool IsColorsRamp { get { return GenerateColorsMode == ColorsMode.SingleRamp || GenerateColorsMode == ColorsMode.SeparateRamps; } }
		public static string NewMeshName { get { return "line_mesh"; } }
		public Vector3[] LinePoints { get { return this.GetLinePoints(); } set { this.SetLinePoints(value); } }
		public Modes Mode
		{
			get
			{
				int len = _linePoints.Length;
				if (len > 2)
					return Modes.Continious;
				else if (len == 2)
					return Modes.OneSegment;
				else
					return Modes.Broken;
			}
		}

		/// <summary>
		/// Example: three points with ForceOneSegment reach GenerateSegment, which throws because
		/// Mode is Continious.
		/// </summary>
		public Mesh Generate()
		{
			var detectedMode = Mode;
			bool isAuto = GenerationMode.IsAuto();
			if (GenerationMode == GenerationModes.ForceContinious || (detectedMode == Modes.Continious && isAuto))
				return GenerateContinious();
			else if (GenerationMode == GenerationModes.ForceOneSegment || (detectedMode == Modes.OneSegment && isAuto))
				return GenerateSegment();
			else
				throw new ArgumentException("Mesh generation requires at least 2 vertices specified");
		}

		/// <summary>
		/// The order matters: VertexPositions_Generate sizes every later array, and the direction
		/// pass fills _lengthPos and _totalLength, which stretched UVs, GraphValue and ramp colors
		/// read. The two actions supply the path-specific direction and offset-mask passes.
		/// </summary>
		private Mesh GenerateCommon(Action generateConnectedPosAction, Action generateOffsetMaskAction)
		{
			// Nulling first keeps _nextDir null on the two-point path, which makes
			// SetMeshProperties skip tangents.
			ClearArraysData();
			VertexPositions_Generate();
			generateConnectedPosAction.Invoke();
			if (StretchUVs)
				UVs_LineStretched_Generate();
			else
				UVs_EndsStretched_Generate();
			// Only channels named by SecondaryU or SecondaryV are built, and those are the only
			// ones SetMeshProperties requests.
			if (SecondaryU == ExtraContent.OffsetMask || SecondaryV == ExtraContent.OffsetMask)
				generateOffsetMaskAction.Invoke();
			if (SecondaryU == ExtraContent.EndsMask || SecondaryV == ExtraContent.EndsMask)
				EndsMask_Generate();
			if (SecondaryU == ExtraContent.GraphValue || SecondaryV == ExtraContent.GraphValue)
				SpecialValue_Generate();
			if (SecondaryU == ExtraContent.FillWithZeroes || SecondaryV == ExtraContent.FillWithZeroes)
				Zeroes_Generate();
			if (SecondaryU == ExtraContent.FillWithOnes || SecondaryV == ExtraContent.FillWithOnes)
				Ones_Generate();
			if (SecondaryU == ExtraContent.FillWithMinusOnes || SecondaryV == ExtraContent.FillWithMinusOnes)
				MinusOnes_Generate();
			switch (GenerateColorsMode)
			{
			case ColorsMode.SingleRamp:
				Colors_SingleRamp_Generate();
				break;
			case ColorsMode.SeparateRamps:
				Colors_SeparateGraphs_Generate();
				break;
			case ColorsMode.ConstantColor:
				Colors_Constant_Generate();
				break;
			default:
				Colors_White_Generate();
				break;
			}
			return CreateMesh();
		}
		public Mesh GenerateSegment()
		{
			if (Mode != Modes.OneSegment)
				throw new ArgumentException("GenerateSegment method works only for exactly 2 vertices");
			return GenerateCommon(ConnectedVectors_SingleSeg_Generate, OffsetsMask_SingleSeg_Generate);
		}
		public Mesh GenerateContinious()
		{
			if (Mode != Modes.Continious)
				throw new ArgumentException("GenerateContinious method works only for 3 or more vertices");
			return GenerateCommon(ConnectedVectors_MultiSeg_Generate, OffsetsMask_MultiSeg_Generate);
		}

		/// <summary>
		/// Sizes the direction arrays from _vertexPositions, so VertexPositions_Generate must run
		/// first; the first _lengthPos entry is the first point's zero distance.
		/// </summary>
		private void ConnectedDir_SingleSeg_Init(bool generateLengthPosArray)
		{
			var len = _vertexPositions.Length;
			_previousDir = new Vector3[len];
			_vectorLength = new float[len];
			_p = 0;
			_v = 0;
			var linePoints = this.GetLinePoints();
			if (generateLengthPosArray)
			{
				_lengthPos = new float[linePoints.Length];
				_l = 0;
				_totalLength = 0f;
				_lengthPos[_l++] = 0f;
			}
		}
		private void ConnectedDir_MultiSeg_Init(bool generateLengthPosArray)
		{
			ConnectedDir_SingleSeg_Init(generateLengthPosArray);
			_nextDir = new Vector4[_vertexPositions.Length];
			_n = 0;
		}
		/// <summary>
		/// Without a start cap, _previousDir points away from the second point and _nextDir toward
		/// it; with a cap both the cap pair and the first-point pair get the swapped pair of
		/// directions, and OffsetsMask_MultiSeg_Generate flips its signs for the same vertices.
		/// </summary>
		private void ConnectedDir_Start_Add()
		{
			Vector3 dir;
			dir = _linePoints[1] - _linePoints[0];
			var len = dir.magnitude;
			if (NormalizeOffsetVectors)
				dir.Normalize();
			Vector3 opposedDir = -dir;
			if (GenerateStart)
			{
				dir = opposedDir;
				opposedDir = -dir;
				_previousDir[_p++] = opposedDir;
				_previousDir[_p++] = opposedDir;
				_nextDir[_n++] = dir;
				_nextDir[_n++] = dir;
				_vectorLength[_v++] = 0f;
				_vectorLength[_v++] = 0f;
			}
			_previousDir[_p++] = opposedDir;
			_previousDir[_p++] = opposedDir;
			_nextDir[_n++] = dir;
			_nextDir[_n++] = dir;
			_vectorLength[_v++] = len;
			_vectorLength[_v++] = len;
		}
		/// <summary>
		/// Example: points (0,0,0), (2,0,0), (2,3,0) at i = 1 give ov0 (-2,0,0), ov1 (0,3,0) and a
		/// stored length of 2.
		/// </summary>
		private void ConnectedDir_InCycle_Add(int i)
		{
			Vector3
				v0 = _linePoints[i - 1],
				v1 = _linePoints[i + 1],
				v2 = _linePoints[i];

			var ov0 = v0 - v2;
			var ov1 = v1 - v2;

			// Taken before normalization so the raw distances are kept.
			var mov = Mathf.Min(ov0.magnitude, ov1.magnitude);
			if (NormalizeOffsetVectors)
			{
				ov0.Normalize();
				ov1.Normalize();
			}
			_previousDir[_p++] = ov0;
			_previousDir[_p++] = ov0;
			_nextDir[_n++] = ov1;
			_nextDir[_n++] = ov1;
			_vectorLength[_v++] = mov;
			_vectorLength[_v++] = mov;
		}
		/// <summary>
		/// Adds the segment ending at point i, so _lengthPos[i] is the distance along the line from
		/// the first point.
		/// </summary>
		private void ConnectedDir_InCycle_WithRamp_Add(int i)
		{
			ConnectedDir_InCycle_Add(i);
			_totalLength += (_linePoints[i] - _linePoints[i - 1]).magnitude;
			_lengthPos[_l++] = _totalLength;
		}
		/// <summary>
		/// Mirror of the start: _previousDir points back to the point before the last, _nextDir
		/// away from it. The last segment closes the running total, so segment lengths 2 and 3 give
		/// _lengthPos 0, 2, 5 and _totalLength 5.
		/// </summary>
		private void ConnectedDir_End_Add(bool generateLengthPosArray)
		{
			var len = _linePoints.Length;
			Vector3 dir;
			dir = _linePoints[len - 2] - _linePoints[len - 1];
			var lenVect = dir.magnitude;
			if (NormalizeOffsetVectors)
				dir.Normalize();
			Vector3 opposedDir = -dir;
			_previousDir[_p++] = dir;
			_previousDir[_p++] = dir;
			_nextDir[_n++] = opposedDir;
			_nextDir[_n++] = opposedDir;
			_vectorLength[_v++] = lenVect;
			_vectorLength[_v++] = lenVect;
			if (generateLengthPosArray)
			{
				_totalLength += lenVect;
				_lengthPos[_l++] = _totalLength;
			}
			if (GenerateEnd)
			{
				// The left index is evaluated before the right one, so _p++ names the first cap
				// slot and _previousDir[_p] the next; both get dir and the cursor stops on the
				// last slot.
				_previousDir[_p++] = _previousDir[_p] = dir;
				_nextDir[_n++] = _nextDir[_n] = opposedDir;
				_vectorLength[_v++] = _vectorLength[_v] = 0f;
			}
		}

		private void ClearArraysData()
		{
			_lengthPos = null;
			_vertexPositions = null;
			_triangleIndices = null;
			_previousDir = null;
			_nextDir = null;
			_vectorLength = null;
			_mainUVs = null;
			_offsetsMask = null;
			_endsMask = null;
			_specialValue = null;
			_colors = null;
			_zeroes = null;
			_ones = null;
			_minusOnes = null;
		}

		/// <summary>
		/// Any selector not matched earlier, which leaves FillWithMinusOnes, gets _minusOnes.
		/// </summary>
		private float[] GetSecondaryArray(ExtraContent mode)
		{
			if (mode == ExtraContent.OffsetMask)
				return _offsetsMask;
			else if (mode == ExtraContent.EndsMask)
				return _endsMask;
			else if (mode == ExtraContent.GraphValue)
				return _specialValue;
			else if (mode == ExtraContent.VectorLength)
				return _vectorLength;
			else if (mode == ExtraContent.FillWithZeroes)
				return _zeroes;
			else if (mode == ExtraContent.FillWithOnes)
				return _ones;
			else
				return _minusOnes;
		}
		/// <summary>
		/// Passed as a callback to the base CreateMesh.
		/// </summary>
		private void SetMeshProperties(Mesh mesh)
		{
			mesh.normals = _previousDir;
			if (_nextDir != null)
				mesh.tangents = _nextDir;
			mesh.uv = _mainUVs;
			mesh.uv2 = ValuesToUVs(GetSecondaryArray(SecondaryU), GetSecondaryArray(SecondaryV));
		}
		/// <summary>
		/// Clearing afterwards stops the serialized scratch fields from keeping the last mesh's
		/// data.
		/// </summary>
		protected Mesh CreateMesh()
		{
			var ret = CreateMesh(_vertexPositions, _triangleIndices, _colors, SetMeshProperties);
			ClearArraysData();
			return ret;
		}

		/// <summary>
		/// The start cap and first pair take the value at 0, pair i takes _lengthPos[i] /
		/// _totalLength, and the end cap repeats the last value. Example: _lengthPos 0, 2, 5 sample
		/// at 0, 0.4 and 1. Callers depend on IsLengthPosRequired having filled _lengthPos.
		/// </summary>
		private T[] RampArray<T>(Func<float, T> getValueOnRampAction)
		{
			var arr = new T[_vertexPositions.Length];
			_v = 0;
			// _lengthPos[0] is zero and already used, so reading starts at the second point.
			_l = 1;
			var curr = getValueOnRampAction.Invoke(0f);
			if (GenerateStart)
			{
				arr[_v++] = curr;
				arr[_v++] = curr;
			}
			arr[_v++] = curr;
			arr[_v++] = curr;
			int j = LinePoints.Length;
			for (int i = 1; i < j; i++)
			{
				curr = getValueOnRampAction(this._lengthPos[_l++] / _totalLength);
				arr[_v++] = curr;
				arr[_v++] = curr;
			}
			if (GenerateEnd)
			{
				arr[_v++] = curr;
				arr[_v] = curr;
			}
			return arr;
		}
		/// <summary>
		/// Duplicates the point into a new pair and joins it to the previous pair with two
		/// triangles. Example: at _v 4 the triangles are 2,1,0 and 3,2,1.
		/// </summary>
		private void VertexPositions_AddSegment(Vector3 point)
		{
			_vertexPositions[_v++] = point;
			_vertexPositions[_v++] = point;
			_triangleIndices[_l++] = _v - 2;
			_triangleIndices[_l++] = _v - 3;
			_triangleIndices[_l++] = _v - 4;
			_triangleIndices[_l++] = _v - 1;
			_triangleIndices[_l++] = _v - 2;
			_triangleIndices[_l++] = _v - 3;
		}
		/// <summary>
		/// Example: three points with both caps give 10 vertices and 24 indices, four quads of six
		/// each.
		/// </summary>
		protected void VertexPositions_Generate()
		{
			var lines = LinePoints;
			var lineslen = lines.Length;
			var len = lineslen * 2;
			if (GenerateStart)
				len += 2;
			if (GenerateEnd)
				len += 2;
			_vertexPositions = new Vector3[len];
			var trilen = (lineslen - 1) * 6;
			if (GenerateEnd)
				trilen += 6;
			if (GenerateStart)
				trilen += 6;
			_triangleIndices = new int[trilen];
			_v = 0;
			_l = 0;
			_vertexPositions[_v++] = lines[0];
			_vertexPositions[_v++] = lines[0];
			// With a start cap the loop begins at the first point again, so the cap quad joins two
			// pairs at the same position.
			for (int i = GenerateStart ? 0 : 1; i < lineslen; i++)
				VertexPositions_AddSegment(lines[i]);
			if (GenerateEnd)
				VertexPositions_AddSegment(lines[lineslen - 1]);
		}
		protected void ConnectedVectors_MultiSeg_Generate()
		{
			var genLenPos = IsLengthPosRequired;
			ConnectedDir_MultiSeg_Init(genLenPos);
			ConnectedDir_Start_Add();
			var count = _linePoints.Length - 1;
			if (genLenPos)
				for (int i = 1; i < count; i++)
					ConnectedDir_InCycle_WithRamp_Add(i);
			else
				for (int i = 1; i < count; i++)
					ConnectedDir_InCycle_Add(i);
			ConnectedDir_End_Add(genLenPos);
		}
		/// <summary>
		/// Two points need no inner pass: the first pair takes the direction toward the second
		/// point, the second pair its opposite, and caps copy the adjacent pair with zero length.
		/// </summary>
		protected void ConnectedVectors_SingleSeg_Generate()
		{
			var generateLenPosArray = IsLengthPosRequired;
			ConnectedDir_SingleSeg_Init(generateLenPosArray);
			Vector3 dir = _linePoints[1] - _linePoints[0];
			var len = dir.magnitude;
			if (NormalizeOffsetVectors)
				dir.Normalize();
			if (GenerateStart)
			{
				_previousDir[_p++] = dir;
				_previousDir[_p++] = dir;
				_vectorLength[_v++] = 0f;
				_vectorLength[_v++] = 0f;
			}
			_previousDir[_p++] = dir;
			_previousDir[_p++] = dir;
			dir = -dir;
			_previousDir[_p++] = dir;
			_previousDir[_p++] = dir;
			for (int i = 0; i < 4; i++)
				_vectorLength[_v++] = len;

			if (generateLenPosArray)
			{
				_totalLength = len;
				// Together with the zero written by the init, the two entries are 0 and the
				// segment length.
				_lengthPos[1] = len;
			}

			if (GenerateEnd)
			{
				// Same two-slot assignment as in ConnectedDir_End_Add.
				_previousDir[_p++] = _previousDir[_p] = dir;
				_vectorLength[_v++] = _vectorLength[_v] = 0f;
			}
		}
		/// <summary>
		/// Body pairs all sample U 0.5, the start cap U 1 and the end cap U 0, so the texture's
		/// outer halves land on the caps; V is 0 then 1 within each pair.
		/// </summary>
		protected void UVs_EndsStretched_Generate()
		{
			_mainUVs = new Vector2[_vertexPositions.Length];
			_v = 0;
			if (GenerateStart)
			{
				_mainUVs[_v++] = OneZero;
				_mainUVs[_v++] = OneOne;
			}
			int j = LinePoints.Length;
			for (int i = 0; i < j; i++)
			{
				_mainUVs[_v++] = MiddleDown;
				_mainUVs[_v++] = MiddleUp;
			}
			if (GenerateEnd)
			{
				_mainUVs[_v++] = ZeroZero;
				_mainUVs[_v] = ZeroOne;
			}
		}
		/// <summary>
		/// U is each point's share of the total length, 0 on the start cap and 1 on the end cap,
		/// with V 1 then 0 per pair. Example: _lengthPos 0, 2, 5 give U 0, 0.4, 1.
		/// </summary>
		protected void UVs_LineStretched_Generate()
		{
			_mainUVs = new Vector2[_vertexPositions.Length];
			_v = 0;
			_l = 0;
			if (GenerateStart)
			{
				_mainUVs[_v++] = ZeroOne;
				_mainUVs[_v++] = ZeroZero;
			}
			var j = LinePoints.Length;
			for (int i = 0; i < j; i++)
			{
				var z = _lengthPos[_l++] / _totalLength;
				_mainUVs[_v++] = new Vector2(z, 1f);
				_mainUVs[_v++] = new Vector2(z, 0f);
			}
			if (GenerateEnd)
			{
				_mainUVs[_v++] = OneOne;
				_mainUVs[_v++] = OneZero;
			}
		}
		/// <summary>
		/// Cap vertices get 1 and line-point vertices 0.
		/// </summary>
		protected void EndsMask_Generate()
		{
			_endsMask = new float[_vertexPositions.Length];
			_v = 0;
			if (GenerateStart)
			{
				_endsMask[_v++] = 1f;
				_endsMask[_v++] = 1f;
			}
			var len = LinePoints.Length;
			for (int i = 0; i < len; i++)
			{
				_endsMask[_v++] = 0f;
				_endsMask[_v++] = 0f;
			}
			if (GenerateEnd)
			{
				_endsMask[_v++] = 1f;
				_endsMask[_v] = 1f;
			}
		}
		/// <summary>
		/// With a start cap the cap pair and first pair are -1, 1, otherwise the first pair is 1,
		/// -1, in step with the direction swap in ConnectedDir_Start_Add.
		/// </summary>
		protected void OffsetsMask_MultiSeg_Generate()
		{
			_offsetsMask = new float[_vertexPositions.Length];
			_v = 0;
			if (GenerateStart)
			{
				_offsetsMask[_v++] = -1f;
				_offsetsMask[_v++] = 1f;
				_offsetsMask[_v++] = -1f;
				_offsetsMask[_v++] = 1f;
			}
			else
			{
				_offsetsMask[_v++] = 1f;
				_offsetsMask[_v++] = -1f;
			}
			int j = LinePoints.Length;
			for (int i = 1; i < j; i++)
			{
				_offsetsMask[_v++] = 1f;
				_offsetsMask[_v++] = -1f;
			}
			if (GenerateEnd)
			{
				_offsetsMask[_v++] = 1f;
				_offsetsMask[_v] = -1f;
			}
		}
		/// <summary>
		/// The first pair is -1, 1 and the second 1, -1, and each cap copies the pair next to it.
		/// </summary>
		protected void OffsetsMask_SingleSeg_Generate()
		{
			_offsetsMask = new float[_vertexPositions.Length];
			_v = 0;
			if (GenerateStart)
			{
				_offsetsMask[_v++] = -1f;
				_offsetsMask[_v++] = 1f;
			}
			_offsetsMask[_v++] = -1f;
			_offsetsMask[_v++] = 1f;
			_offsetsMask[_v++] = 1f;
			_offsetsMask[_v++] = -1f;
			if (GenerateEnd)
			{
				_offsetsMask[_v++] = 1f;
				_offsetsMask[_v] = -1f;
			}
		}
		protected void SpecialValue_Generate()
		{
			this._specialValue = this.RampArray(this.SpecialValueGraph.Evaluate);
		}

		/// <summary>
		/// Each channel comes from its own curve at the same position.
		/// </summary>
		private Color GetColorFromSeparateGraphs(float pos)
		{
			return new Color(
				ColorRampR.Evaluate(pos),
				ColorRampG.Evaluate(pos),
				ColorRampB.Evaluate(pos),
				ColorRampA.Evaluate(pos));
		}
		protected void Colors_SingleRamp_Generate()
		{
			this._colors = this.RampArray(this.CombinedGradient.Evaluate);
		}
		protected void Colors_SeparateGraphs_Generate()
		{
			this._colors = this.RampArray(GetColorFromSeparateGraphs);
		}
		protected void Colors_White_Generate()
		{
			this._colors = MeshGeneratorBaseClass.ColorsArrayWhite(_vertexPositions.Length);
		}
		protected void Colors_Constant_Generate()
		{
			this._colors = ConstantColor.ArrayOfCopies(_vertexPositions.Length);
		}

		/// <summary>
		/// Constant channels sized to the vertex count for the Fill selectors.
		/// </summary>
		protected void Zeroes_Generate()
		{
			this._zeroes = 0f.ArrayOfCopies(_vertexPositions.Length);
		}
		protected void Ones_Generate()
		{
			this._ones = 1f.ArrayOfCopies(_vertexPositions.Length);
		}
		protected void MinusOnes_Generate()
		{
			this._minusOnes = (-1f).ArrayOfCopies(_vertexPositions.Length);
		}


		/// <summary>
		/// None has no case in GenerateCommon's switch, so it yields white vertex colors through
		/// the default branch.
		/// </summary>
		public enum ColorsMode
		{
			None,
			SingleRamp,
			SeparateRamps,
			ConstantColor
		}
	}
}
