/*
 * Startup coroutine that loads a logo texture asynchronously, fades the RawImage in over 0.2
 * seconds, holds it for Duration seconds, then unloads the texture and deactivates its own
 * GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	public class ShowCompanyLogo : MonoBehaviour {
		public RawImage Image;
		public float Duration = 1.5f;
		
		public IEnumerator Start() {
			Debug.Log("ShowCompanyLogo, start loading logo...");
			var res = Resources.LoadAsync<Texture2D>("Textures/Torsalin_logo_BW");
			yield return res;
			var logoTexture = res.asset as Texture2D;
			Image.texture = logoTexture;
			Debug.Log("ShowCompanyLogo, anim visible on");

			float startTime = Time.time;
			var color = Image.color;
			float percent = 0;
			while(percent < 1) {
				// percent can go past 1 on the last frame. Mathf.Lerp clamps it, so alpha ends at
				// exactly 1.
				percent = (Time.time - startTime)/0.2f;
				color.a = Mathf.Lerp(0f, 1f, percent);
				Image.color = color;
				yield return null;
			}

			float endTime = Time.time + Duration;
			while (Time.time < endTime) {
				yield return null;
			}

			Resources.UnloadAsset(logoTexture);
			gameObject.SetActive(false);
		}

	}
}
