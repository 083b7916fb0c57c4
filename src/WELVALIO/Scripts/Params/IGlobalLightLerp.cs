namespace WELVALIO.Scripts.Params {
	/// <summary>
	/// A part of a light setup that can blend itself toward the matching part of another setup;
	/// the parts are matched by their light key.
	/// </summary>
	public interface IGlobalLightLerp {
		string GetLightKey();

		void Lerp(IGlobalLightLerp to, float t);
	}
}
