/*
 * Shows the main camera's picture in a RawImage by rendering it into a quarter-resolution
 * temporary RenderTexture. Setting Active to true first calls OtherBacksDisabler.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Unity.GameEngine
{
	/// <summary> Заглушка для сцен выводящих 3D жильцов </summary>
	[UnityEngine.RequireComponent(typeof(RawImage))]
	public class	BackingLayer: UnityEngine.MonoBehaviour, ISceneBackground
	{
		private RawImage			_image;
		
		private int					_lastSceneWidth;
		private int					_lastSceneHeight;
		private UnityEngine.RenderTexture		_renderTexture;


		public Action	OtherBacksDisabler
		{
			private get;
			set;
		}

		public void Awake()
		{
			_image = GetComponent<RawImage>();
			_image.texture = null;
		}

		public bool	Active
		{
			get { return gameObject.activeSelf; }
			set
			{
				if (value && OtherBacksDisabler != null)
					OtherBacksDisabler();

				gameObject.SetActive(value);
			}
		}

		public UnityEngine.Texture	CurrentScreenshot
		{
			get { return _image.texture; }
		}

		public void	CaptureScreenshot()
		{
			var camera = UnityEngine.Camera.main;
			if (camera == null)
				return;

			// The texture is rebuilt when the screen size changes; for example, 1920x1080 gives a
			// 480x270 target with a 24-bit depth buffer and 8x antialiasing.
			if (_renderTexture == null || _lastSceneWidth != UnityEngine.Screen.width || _lastSceneHeight != UnityEngine.Screen.height)
			{
				if (_renderTexture != null)
				{
					// The camera is detached before the old texture is released.
					camera.targetTexture = null;
					UnityEngine.RenderTexture.ReleaseTemporary(_renderTexture);
				}

				_lastSceneWidth = UnityEngine.Screen.width;
				_lastSceneHeight = UnityEngine.Screen.height;
				_renderTexture = UnityEngine.RenderTexture.GetTemporary(UnityEngine.Screen.width / 4, UnityEngine.Screen.height / 4, 24, UnityEngine.RenderTextureFormat.ARGB32, UnityEngine.RenderTextureReadWrite.Default, 8);

				_image.texture = _renderTexture;
				_image.texture.filterMode = UnityEngine.FilterMode.Trilinear;
			}

			// Reassigned because SetEmpty may have cleared the image since the last capture.
			_image.texture = _renderTexture;
			camera.targetTexture = _renderTexture;
			camera.Render();
			// Restores rendering to the screen after the single capture.
			camera.targetTexture = null;
		}

		public void SetEmpty()
		{
			_image.texture = null;
		}

		private void OnDestroy()
		{
			if (_renderTexture != null)
			{
				UnityEngine.RenderTexture.ReleaseTemporary(_renderTexture);
				_renderTexture = null;
			}
		}
	}
}
