/*
 * Wraps one global shader property: it holds the property name, caches the IDs that
 * Shader.PropertyToID gives for the name and for the name plus "_ST", and pushes values through
 * Shader.SetGlobal* calls. A value can be passed straight to a Set overload, or one getter
 * delegate can be stored through SetGetter or the New factories. SetAuto later reads that getter,
 * UnsetAuto writes a type default, and Lerp blends it against another instance's getter. The
 * getter mode decides which delegate is invoked and which Set overload receives the result.
 * Changing the name drops both cached IDs so they are recomputed on next use.
 */
using System;
using UnityEngine;

namespace Shaders.Params
{
	[Serializable]
	public class GlobalParam
	{
		/// <summary>
		/// Records which getter delegate is live; None means no getter, and then SetAuto, UnsetAuto
		/// and Lerp throw CantDoAuto.
		/// </summary>
		public enum GetterMode
		{
			None,
			Int,
			Float,
			Color,
			Vector4,
			Vector3,
			Vector2,
			Matrix,
			Texture,
			TextureWithTransform,
			ComputeBuffer
		}

		/// <summary>
		/// Thrown when an ID has to be computed but the name is empty, for example after the ID
		/// setter has cleared it.
		/// </summary>
		public class NoName : InvalidOperationException
		{
			public NoName():base("Texture's property name is not set.") {}
		}

		public class CantDoAuto : InvalidOperationException
		{
			public CantDoAuto():base("Getter mode is not specified (probably because getter itself is not provided).") {}
		}

		/// <summary>
		/// _id and _texTransformId are caches guarded by their flags; _nameSetter clears both flags
		/// so a new name never reuses a stale ID.
		/// </summary>
		private int _id;
		private bool _isIdStored;
		private int _texTransformId;
		private bool _isTexTransformIdStored;
		[SerializeField] private string _name = string.Empty;

		/// <summary>
		/// At most one getter is non-null at a time: every SetGetter variant clears all of them
		/// before storing its own delegate and setting this mode to match.
		/// </summary>
		[SerializeField] private GetterMode _getterMode = GetterMode.None;
		[SerializeField] private Func<int> _getterInt = null;
		[SerializeField] private Func<float> _getterFloat = null;
		[SerializeField] private Func<Color> _getterColor = null;
		[SerializeField] private Func<Vector4> _getterV4 = null;
		[SerializeField] private Func<Vector3> _getterV3 = null;
		[SerializeField] private Func<Vector2> _getterV2 = null;
		[SerializeField] private Func<Matrix4x4> _getterMatrix = null;
		[SerializeField] private Func<Texture> _getterTexture = null;
		[SerializeField] private Func<TextureWithTransform> _getterTexTrans = null;
		[SerializeField] private Func<ComputeBuffer> _getterBuffer = null;

		/// <summary>
		/// Values that UnsetAuto writes back: white colour, zero vector, identity matrix, and a
		/// null texture with transform (1,1,0,0), meaning tiling 1 and offset 0 in the _ST layout.
		/// </summary>
		[NonSerialized] private static readonly Color _defaultColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		[NonSerialized] private static readonly Vector4 _defaultVector = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		[NonSerialized] private static readonly Matrix4x4 _defaultMatrix = Matrix4x4.identity;
		[NonSerialized] private static readonly TextureWithTransform _defaultTexTrans = new TextureWithTransform
		{
			Texture = null,
			Transform = new Vector4(1.0f, 1.0f, 0.0f, 0.0f)
		};

		/// <summary>
		/// Only stores the name; IDs are computed lazily by the ID getters or eagerly by CalcID.
		/// </summary>
		public GlobalParam(string name)
		{
			_nameSetter(name);
		}

		/// <summary>
		/// Each factory returns the instance from SetGetter, so the getter mode follows the
		/// delegate type; vector getters go through separately named methods such as NewVector3.
		/// </summary>
		public static GlobalParam New(string name, Func<int> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam New(string name, Func<float> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam New(string name, Func<Color> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam NewVector4(string name, Func<Vector4> func) { return new GlobalParam(name).SetGetterVector4(func); }
		public static GlobalParam NewVector3(string name, Func<Vector3> func) { return new GlobalParam(name).SetGetterVector3(func); }
		public static GlobalParam NewVector2(string name, Func<Vector2> func) { return new GlobalParam(name).SetGetterVector2(func); }
		public static GlobalParam New(string name, Func<Matrix4x4> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam New(string name, Func<Texture> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam New(string name, Func<TextureWithTransform> func) { return new GlobalParam(name).SetGetter(func); }
		public static GlobalParam New(string name, Func<ComputeBuffer> func) { return new GlobalParam(name).SetGetter(func); }

		/// <summary>
		/// Returns the cached ID and computes it from the name on first use; throws NoName if the
		/// name is empty and nothing is cached.
		/// </summary>
		public int ID
		{
			get
			{
				if( _isIdStored )
				{
					return _id;
				}
				if( _name == string.Empty )
				{
					throw new NoName();
				}
				_id = Shader.PropertyToID( _name );
				_isIdStored = true;
				return _id;
			}
			// Setting an ID directly empties the name and drops the cached _ST ID, so
			// TexTransformID must also be set by hand, and CalcID and Set(ComputeBuffer) throw
			// afterwards.
			set
			{
				_nameSetter(string.Empty);
				_isIdStored = true;
				_id = value;
			}
		}

		/// <summary>
		/// Eagerly computes the main ID and, only in TextureWithTransform mode, the _ST ID; in
		/// other modes the _ST cache is marked stale so TexTransformID recomputes it on demand.
		/// Throws NoName on an empty name, including after the ID setter was used.
		/// </summary>
		public int CalcID()
		{
			if( _name == string.Empty )
			{
				throw new NoName();
			}
			_isIdStored = true;
			_id = Shader.PropertyToID( _name );
			if (_getterMode == GetterMode.TextureWithTransform)
			{
				_isTexTransformIdStored = true;
				_texTransformId = Shader.PropertyToID(_name + "_ST");
			}
			else
			{
				_isTexTransformIdStored = false;
			}
			return _id;
		}

		private void _nameSetter(string value)
		{
			_isIdStored = false;
			_isTexTransformIdStored = false;
			_name = value;
		}

		public string Name
		{
			get { return _name; }
			set { _nameSetter(value); }
		}

		/// <summary>
		/// ID of the companion "&lt;name&gt;_ST" vector that Unity shaders read as tiling in xy and
		/// offset in zw; for example, the name _MainTex gives _MainTex_ST.
		/// </summary>
		public int TexTransformID
		{
			get
			{
				if( _isTexTransformIdStored )
				{
					return _texTransformId;
				}
				if( _name == string.Empty )
				{
					throw new NoName();
				}
				_texTransformId = Shader.PropertyToID( _name + "_ST" );
				_isTexTransformIdStored = true;
				return _texTransformId;
			}
			// A manual value stays in effect until the name changes; it leaves the main ID
			// untouched.
			set
			{
				_texTransformId = value;
				_isTexTransformIdStored = true;
			}
		}

		public GetterMode GetterUsed { get { return _getterMode; } }

		public void Set(int value) { Shader.SetGlobalInt(ID, value); }
		public void Set(float value) { Shader.SetGlobalFloat( ID, value ); }
		public void Set(Color value) { Shader.SetGlobalColor( ID, value ); }
		public void SetVector4(Vector4 value) { Shader.SetGlobalVector( ID, value ); }
		/// <summary>
		/// Widens to a Vector4 with last as w; SetVector2 puts last in both z and w, so (0.3, 0.7)
		/// with last 1 becomes (0.3, 0.7, 1, 1).
		/// </summary>
		public void SetVector3(Vector3 value, float last = 0.0f) { SetVector4(new Vector4(value.x, value.y, value.z, last)); }
		public void SetVector2(Vector2 value, float last = 0.0f) { SetVector4(new Vector4(value.x, value.y, last, last)); }
		public void Set(Matrix4x4 value) { Shader.SetGlobalMatrix( ID, value ); }
		public void Set(Texture tex) { Shader.SetGlobalTexture( ID, tex ); }
		/// <summary>
		/// Writes the texture under ID and its transform under TexTransformID, so both IDs must be
		/// resolvable from the name or set by hand.
		/// </summary>
		public void Set(TextureWithTransform texData)
		{
			Shader.SetGlobalTexture(ID, texData.Texture);
			Shader.SetGlobalVector(TexTransformID, texData.Transform);
		}
		public void Set(Texture tex, Vector4 transform)
		{
			Shader.SetGlobalTexture( ID, tex );
			Shader.SetGlobalVector( TexTransformID, transform );
		}
		/// <summary>
		/// Uses the name string rather than the cached ID, so a name is required even when ID was
		/// assigned directly.
		/// </summary>
		public void Set(ComputeBuffer buffer)
		{
			if( _name == string.Empty)
			{
				throw new InvalidOperationException("Can't set compute buffer because property name is not provided.");
			}
			Shader.SetGlobalBuffer(_name, buffer);
		}

		private void _clearGetters()
		{
			_getterMode = GetterMode.None;
			_getterInt = null;
			_getterFloat = null;
			_getterColor = null;
			_getterV4 = null;
			_getterV3 = null;
			_getterV2 = null;
			_getterMatrix = null;
			_getterTexture = null;
			_getterTexTrans = null;
			_getterBuffer = null;
		}

		public GlobalParam SetGetter(Func<int> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Int;
			_getterInt = func;
			return this;
		}
		public GlobalParam SetGetter(Func<float> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Float;
			_getterFloat = func;
			return this;
		}
		public GlobalParam SetGetter(Func<Color> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Color;
			_getterColor = func;
			return this;
		}
		public GlobalParam SetGetterVector4(Func<Vector4> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector4;
			_getterV4 = func;
			return this;
		}
		public GlobalParam SetGetterVector3(Func<Vector3> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector3;
			_getterV3 = func;
			return this;
		}
		public GlobalParam SetGetterVector2(Func<Vector2> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector2;
			_getterV2 = func;
			return this;
		}
		public GlobalParam SetGetter(Func<Matrix4x4> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Matrix;
			_getterMatrix = func;
			return this;
		}
		public GlobalParam SetGetter(Func<Texture> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Texture;
			_getterTexture = func;
			return this;
		}
		public GlobalParam SetGetter(Func<TextureWithTransform> func)
		{
			_clearGetters();
			_getterMode = GetterMode.TextureWithTransform;
			_getterTexTrans = func;
			return this;
		}
		public GlobalParam SetGetter(Func<ComputeBuffer> func)
		{
			_clearGetters();
			_getterMode = GetterMode.ComputeBuffer;
			_getterBuffer = func;
			return this;
		}

		/// <summary>
		/// Invokes the live getter and pushes its result through the matching Set overload; Vector3
		/// and Vector2 results get 0 in the missing components. A null delegate stored through
		/// SetGetter throws NullReferenceException here.
		/// </summary>
		public void SetAuto()
		{
			switch( _getterMode )
			{
				case GetterMode.Int:
					Set( _getterInt() );
					break;
				case GetterMode.Float:
					Set( _getterFloat() );
					break;
				case GetterMode.Color:
					Set( _getterColor() );
					break;
				case GetterMode.Vector4:
					SetVector4( _getterV4() );
					break;
				case GetterMode.Vector3:
					SetVector3( _getterV3() );
					break;
				case GetterMode.Vector2:
					SetVector2( _getterV2() );
					break;
				case GetterMode.Matrix:
					Set( _getterMatrix() );
					break;
				case GetterMode.Texture:
					Set( _getterTexture() );
					break;
				case GetterMode.TextureWithTransform:
					Set(_getterTexTrans());
					break;
				case GetterMode.ComputeBuffer:
					Set(_getterBuffer());
					break;
				default:
					throw new CantDoAuto();
			}
		}

		/// <summary>
		/// Writes a type default instead of the getter's value; all three vector modes write the
		/// zero Vector4, so all four components are reset.
		/// </summary>
		public void UnsetAuto()
		{
			switch (_getterMode)
			{
				case GetterMode.Int:
					Set(0);
					break;
				case GetterMode.Float:
					Set(0.0f);
					break;
				case GetterMode.Color:
					Set(_defaultColor);
					break;
				case GetterMode.Vector4:
				case GetterMode.Vector3:
				case GetterMode.Vector2:
					SetVector4(_defaultVector);
					break;
				case GetterMode.Matrix:
					Set(_defaultMatrix);
					break;
				case GetterMode.Texture:
					Set((Texture)null);
					break;
				case GetterMode.TextureWithTransform:
					Set(_defaultTexTrans);
					break;
				case GetterMode.ComputeBuffer:
					Set((ComputeBuffer)null);
					break;
				default:
					throw new CantDoAuto();
			}
		}

		/// <summary>
		/// Blends this instance's getter value toward to's by t and pushes the result under this
		/// instance's IDs, invoking both getters on every call. The modes must match, or a plain
		/// Exception naming both modes is thrown.
		/// </summary>
		public void Lerp(GlobalParam to, float t)
		{
			if( _getterMode != to._getterMode )
			{
				throw new Exception( "GlobalParam.Lerp Different getterMode from=" + _getterMode + " to=" + to._getterMode );
			}

			switch( _getterMode )
			{
				case GetterMode.Int:
					// Mathf.Lerp clamps t to 0..1 and the cast truncates: 0 to 5 at t = 0.5 gives
					// 2.5, then 2.
					Set((int)Mathf.Lerp(_getterInt(), to._getterInt(), t));
					break;
				case GetterMode.Float:
					Set( Mathf.Lerp(_getterFloat(), to._getterFloat(), t) );
					break;
				case GetterMode.Color:
					Set( Color.Lerp(_getterColor(), to._getterColor(), t) );
					break;
				case GetterMode.Vector4:
					SetVector4( Vector4.Lerp(_getterV4(), to._getterV4(), t) );
					break;
				case GetterMode.Vector3:
					SetVector3( Vector3.Lerp(_getterV3(), to._getterV3(), t) );
					break;
				case GetterMode.Vector2:
					SetVector2( Vector2.Lerp(_getterV2(), to._getterV2(), t) );
					break;
				case GetterMode.Matrix:
					// Types that cannot be blended switch over instead: this value for any t below
					// 1, and to's value at t of 1 or more.
					Set( t < 1f ? _getterMatrix() : to._getterMatrix() );
					break;
				case GetterMode.Texture:
					Set(t < 1f ? _getterTexture() :to._getterTexture() );
					break;
				case GetterMode.TextureWithTransform:
					Set(t < 1f ? _getterTexTrans() : to._getterTexTrans());
					break;
				case GetterMode.ComputeBuffer:
					Set(t < 1f ? _getterBuffer() : to._getterBuffer());
					break;
				default:
					throw new CantDoAuto();
			}
		}
	}
}
