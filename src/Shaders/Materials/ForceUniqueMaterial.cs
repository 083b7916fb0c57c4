/*
 * Replaces the MeshRenderer's material with a new copy, optionally re-enabling its shader keywords
 * on the copy. Runs on both Start and OnEnable.
 */
using UnityEngine;

namespace Shaders.Materials {
	public class ForceUniqueMaterial : MonoBehaviour {
		public bool copyKeywords = true;

		public ForceUniqueMaterial() {}

		public void MakeMaterialUnique() {
			MeshRenderer mr = this.GetComponent<MeshRenderer>();

			if( mr ) {
				Material m = new Material(mr.material);
				if( copyKeywords ) {
					string[] keywords = mr.material.shaderKeywords;
					var len = keywords.Length;
					for( int i = 0; i < len; ++i ) {
						m.EnableKeyword(keywords[i]);
					}
				}
				mr.material = m;
			}
		}

		void Start() {
			MakeMaterialUnique();
		}

		void OnEnable() {
			MakeMaterialUnique();
		}
	}
}
