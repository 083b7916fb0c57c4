using UnityEngine;

/// <summary>
/// Provides a zoom distort image effect for Unity cameras.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Zoom/Zoom Distort")]
public class ZoomDistort : MonoBehaviour
{
    #region Params

    /// <summary>
    /// The location of a center of distortion effect in texture coordinates.
    /// </summary>
    public Vector2 maskCenter = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// The location where a distortion effect is weakest (in this case: no effect) in terms of screen-length rendering coordinates
    /// (0.5 means, that the width/height of a source texture will be the length of a distortion effect).
    /// </summary>
    [Range(0f, 1f)]
    public float maskMinRadius = 0.5f;

    /// <summary>
    /// The location where a distortion effect is strongest in terms of screen-length rendering coordinates
    /// (0.5 means, that the width/height of a source texture will be the length of a distortion effect).
    /// </summary>
    [Range(0f, 1f)]
    public float maskMaxRadius = 1f;

    /// <summary>
    /// How sharp is the switch in transition between the area of no and maximum effect.
    /// </summary>
    public float maskPower = 1f;

    /// <summary>
    /// In relation to intensity - how visible the effect actually is. 
    /// </summary>
    [Range(0f, 1f)]
    public float effectIntensity = 1f;

    /// <summary>
    /// Global distortion scale.
    /// </summary>
    [Range(0f, 1f)]
    public float distortionScale = 0.5f;

    /// <summary>
    /// The three frequencies of a noise texture. All are treated as uShift, vShift and rotation conversion.
    /// ie: setting one to 1, and two to zero will result in a radial effect with no direction.
    /// </summary>
    public IntVector3Params noiseFrequencies = new IntVector3Params(1, 1, 1);

    /// <summary>
    /// The speeds/intensities of distortion - similar to noiseFrequencies, actually - this and next two are what make this effect so different
    /// for each run.
    /// </summary>
    public Vector3Params noiseSpeeds = new Vector3Params(0.1f, 0.13f, 0.17f);

    /// <summary>
    /// Rotation speed... this actually can be very lively effect, if setting the rotation speed to high.
    /// </summary>
    public Vector3Params rotationSpeeds = new Vector3Params(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// How much can one three main noises modify distortions... if wanted. This is mostly unused,
    /// becouse if set to zeros... the effect is (for a viewer) not there at all...
    /// </summary>
    public Vector3Params intensities = new Vector3Params(1f, 1f, 1f);
    #endregion


    #region Shaders and material's references and accessors

    /// <summary>
    /// The main zoom distort shader.
    /// </summary>
    public Shader mainShader;
    /// <summary>
    /// The distortion effect masks shader.
    /// </summary>
    public Shader masksShader;

    /// <summary>
    /// The noise texture.
    /// </summary>
    public Texture2D noiseTexture;

    // The material
    private Material _mnMat = null;

    // The rendered masks texture and its position.
    private ZoomBlurMaskParams _maskParms;
    private RenderTexture _mskTex = null;
   
    /// <summary>
    /// The main material (for distortion).
    /// </summary>
    private Material mainMaterial
    {
        get
        {
            if (!_mnMat)
            {
                _mnMat = new Material(mainShader);
                _mnMat.hideFlags = HideFlags.HideAndDontSave;
            }
            return _mnMat;
        }
    }

    /// <summary>
    /// Returns a viable distort mask texture.
    /// </summary>
    /// <param name="srcTex">The source texture from which the masks will be formed.</param>
    /// <returns>masks texture</returns>
    public RenderTexture getMasksTexture(RenderTexture srcTex)
    {
        ZoomBlurMaskParams setParams = new ZoomBlurMaskParams(maskCenter, maskMinRadius, maskMaxRadius, maskPower);
        // The mask is rebuilt only when the source size or a mask setting changes; other settings
        // are passed every frame.
        if(_mskTex && 
            _mskTex.IsCreated() &&
            _mskTex.height == srcTex.height && 
            _mskTex.width == srcTex.width && 
            _maskParms.isEqual(setParams)
        ){
            return _mskTex;
        }
        
        Material masksMat = new Material(masksShader);
        masksMat.hideFlags = HideFlags.HideAndDontSave;

        masksMat.SetVector("_MaskCenter", new Vector4(maskCenter.x, maskCenter.y, 0f, 0f));
        masksMat.SetVector("_EffectMask", new Vector4(maskMinRadius, maskMaxRadius, maskPower, 0f));

        // The old RenderTexture is released and destroyed before it is replaced.
        if(_mskTex){
            _mskTex.Release();
            DestroyImmediate(_mskTex);
        }
        _mskTex = new RenderTexture(srcTex.width, srcTex.height, 0, RenderTextureFormat.ARGB32);
        _mskTex.filterMode = FilterMode.Point;
        // No mipmaps, so the mask reads exact texels.
        _mskTex.autoGenerateMips = false;
        Graphics.Blit(srcTex, _mskTex, masksMat);
        _maskParms = setParams;

        DestroyImmediate(masksMat);

        return _mskTex;
    }
    #endregion


    /// <summary>
    /// Check if the shaders required are present and supported on a current GPU.
    /// </summary>
    /// <returns>True if all the shaders are supported, false otherwise.</returns>
    private bool areShadersSetAndWork()
    {
        if (!SystemInfo.supportsImageEffects || !mainShader || !masksShader)
        {
            return false;
        }
        if (!mainShader.isSupported || !masksShader.isSupported)
        {
            return false;
        }
        if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
            return false;
        }
        // The effect also needs a noise texture assigned; without one it disables itself.
        if(!noiseTexture){
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Unity's MonoBehavior Start method implementation.
    /// </summary>
    void Start()
    {
        if (!mainShader) {
            // Shader names are looked up at runtime and must be part of the build.
            mainShader = Shader.Find("TORSALIN-U5/z-ImageFX/Zoom/Distort");
        }
        if (!masksShader) {
            masksShader = Shader.Find("TORSALIN-U5/z-ImageFX/z-service/Polar Coordinates - cropped - radial mask");
        }
        if (!areShadersSetAndWork()) {
            enabled = false;
            return;
        }
        _maskParms = new ZoomBlurMaskParams(maskCenter, maskMinRadius, maskMaxRadius, maskPower);
    }

    /// <summary>
    /// Unity's MonoBehavior OnEnable method implementation.
    /// </summary>
    void OnEnable()
    {
        Start();
    }

    /// <summary>
    /// Unity's MonoBehavior OnRenderImage method implementation.
    /// </summary>
    /// <param name="srcTex">Source texture.</param>
    /// <param name="finalTex">Final texture rendered on camera.</param>
    void OnRenderImage(RenderTexture srcTex, RenderTexture finalTex)
    {
        // Passes the image through unchanged when the effect cannot run.
        if (!areShadersSetAndWork())
        {
            Graphics.Blit(srcTex, finalTex);
            enabled = false;
            return;
        }
        RenderTexture maskTex = getMasksTexture(srcTex);
        if(displayMask){
          Graphics.Blit(maskTex, finalTex);
          return;
        }
        
        Material mat = mainMaterial;
        mat.SetTexture("_MasksTex", maskTex);
        mat.SetVector("_MaskCenter", new Vector4(maskCenter.x, maskCenter.y, 0f, 0f));

        // Blends from 1 (no scale) toward distortionScale: intensity 0.5 with scale 0.5 gives
        // 0.75.
        mat.SetFloat("_ScaleUVs", distortionScale * effectIntensity + 1f * (1 - effectIntensity));
        mat.SetTexture("_NoiseTex", noiseTexture);
        // Integer frequencies are sent as floats, with 0 in the w component.
        mat.SetVector("_NoiseTilings", noiseFrequencies.toVector4(0f));
        mat.SetVector("_NoiseSpeedsV", noiseSpeeds.toVector4(0f));
        mat.SetVector("_NoiseSpeedsU", rotationSpeeds.toVector4(0f));
        mat.SetVector("_Intensities", intensities.toVector4(0f));

        Graphics.Blit(srcTex, finalTex, mat);
    }
    
    void Update()
    {

    }

    /// <summary>
    /// Debug option... show just the masks texture.
    /// </summary>
    public bool displayMask = false;
    
    /// <summary>
    /// Free memory and disable the effect on camera.
    /// </summary>
    void OnDisable ()
    {
        // The material is hidden, so it must be destroyed by hand.
        if (_mnMat ) {
            DestroyImmediate (_mnMat );
        }
        if (_mskTex ) {
            _mskTex.Release();
            _mskTex.DiscardContents();
        }
    }

    /// <summary>
    /// Unity's MonoBehavior OnDestroy method implementation.
    /// </summary>
    void OnDestroy()
    {
      OnDisable();
    }
} // class
