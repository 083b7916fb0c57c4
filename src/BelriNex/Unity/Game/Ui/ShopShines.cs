/*
 * Moves a set of sprite objects clockwise around the border of this object's RectTransform, like
 * lights running round a frame. Start takes four hand-placed arrays of objects, snaps each one
 * onto its edge and turns its position into a distance along the border. Update then moves every
 * object to its start distance plus Speed times elapsed game time, wrapping around the perimeter.
 * Init caches the rect and perimeter, and it runs again whenever the rect or the camera aspect
 * changes.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui {
	public class ShopShines : MonoBehaviour {

		public GameObject[] Left;
		public GameObject[] Top;
		public GameObject[] Right;
		public GameObject[] Bottom;
		public float Speed;

		[Header("For automatic generation")]
		public int Count;
		public float StartScale;
		public float EndScale;
		public float DistanceBetween;
		public Sprite Sprite;

		/// <summary>
		/// Particles from all four edges in one array, filled in the order Bottom, Left, Top,
		/// Right.
		/// </summary>
		private Particle[] _allParticles;
		/// <summary>
		/// Border length, 2*(width+height); for example, a 200x100 rect gives 600.
		/// </summary>
		private float _perimeter;
		private Rect _rect;
		private float _lastAspect;
		private RectTransform _rectTransform;

		/// <summary>
		/// Init must run first because AddParticlesFrom reads _rect and _perimeter.
		/// </summary>
		public void Start() {
			Init();
			_allParticles = new Particle[Left.Length + Top.Length + Right.Length + Bottom.Length];
			// Each call returns the next free index, and that index becomes the start index for
			// the next edge.
			AddParticlesFrom(Right, AddParticlesFrom(Top, AddParticlesFrom(Left, AddParticlesFrom(Bottom))));
			_lastAspect = Camera.main.aspect;
		}

		private void Init() {
			_rectTransform = global::Unity.Utils.Utils.RectTransform(this);
			_rect = _rectTransform.rect;
			_perimeter = (_rect.width + _rect.height)*2;
		}

		public void Update() {
			// Rect is compared by value, so any change in size or position re-caches the border.
			if (_lastAspect != Camera.main.aspect || _rect != _rectTransform.rect) {
				_lastAspect = Camera.main.aspect;
				Init();
			}
			// Distance is absolute and not accumulated, so each frame's positions depend only on
			// Time.time and the start distances.
			float dist = Speed*Time.time;
			for (int i = 0; i < _allParticles.Length; i++) {
				Particle particle = _allParticles[i];
				float pathDist = particle.StartDistance + dist;
				if (pathDist >= _perimeter) {
					// Wraps the distance into [0, perimeter); for example, 1450 on a 600 perimeter
					// removes 2*600 and leaves 250.
					pathDist -= _perimeter*(int) (pathDist/_perimeter);
				}
				Vector3 pos = particle.Self.transform.localPosition;
				// The path starts at the bottom-left corner and goes up the left edge, right along
				// the top, down the right edge and left along the bottom. With height 100 and
				// width 200, a distance of 250 lands on the top edge at x = rect.x + 150.
				if (pathDist <= _rect.height) {
					pos.x = _rect.x;
					pos.y = _rect.y + pathDist;
				} else if (pathDist <= _rect.height + _rect.width) {
					pos.y = _rect.y + _rect.height;
					pos.x = _rect.x + pathDist - _rect.height;
				} else if (pathDist <= 2*_rect.height + _rect.width) {
					pos.x = _rect.x + _rect.width;
					pos.y = _rect.y + _rect.height - (pathDist - (_rect.height + _rect.width));
				} else if (pathDist <= _perimeter) {
					pos.x = _rect.x + _perimeter - pathDist;
					pos.y = _rect.y;
				}
				particle.Self.transform.localPosition = pos;
			}
		}

		/// <summary>
		/// Finds the edge by reference equality against the four public arrays, keeps the
		/// coordinate along that edge, and snaps the other coordinate onto the border line. It
		/// returns the index after the last slot it filled.
		/// </summary>
		private int AddParticlesFrom(GameObject[] objs, int curIndex = 0) {
			for (int i = 0; i < objs.Length; i++) {
				GameObject obj = objs[i];
				Vector3 pos = obj.transform.localPosition;
				float startDistanse = 0f;
				if (objs == Left) {
					pos.x = _rect.x;
					startDistanse = pos.y - _rect.y;
				} else if (objs == Right) {
					pos.x = _rect.x + _rect.width;
					// Right edge runs downward, so distance is height + width + (height - y
					// offset).
					startDistanse = _perimeter - _rect.width - (pos.y - _rect.y);
				} else if (objs == Top) {
					pos.y = _rect.y + _rect.height;
					startDistanse = _rect.height + pos.x - _rect.x;
				} else if (objs == Bottom) {
					pos.y = _rect.y;
					// Bottom edge runs leftward, so distance counts back from the full perimeter.
					startDistanse = _perimeter - (pos.x - _rect.x);
				}
				obj.transform.localPosition = pos;
				_allParticles[curIndex++] = new Particle {
					Self = obj,
					StartDistance = startDistanse
				};
			}
			return curIndex;
		}
	}

	/// <summary>
	/// One moving object and its fixed distance along the border, measured from the bottom-left
	/// corner.
	/// </summary>
	class Particle {
		public GameObject Self;
		public float StartDistance;
	}
}
