using UnityEngine;

/// <summary>
/// Couples together the parameters of an effect mask.
/// </summary>
class ZoomBlurMaskParams : Object
{
    public Vector2 center;
    public float minRadius;
    public float maxRadius;
    public float power;

    /// <summary>
    /// Couples together parameters showing a blur reach.
    /// </summary>
    /// <param name="center">The center of a blur effect.</param>
    /// <param name="minRadius">How far from the center blur effect is inactive.</param>
    /// <param name="maxRadius">How far from the center blur effect is at its maximum.</param>
    /// <param name="power">How sharp is the switch in transition between the area of no and maximum effect</param>
    public ZoomBlurMaskParams(Vector2 center, float minRadius = 0.5f, float maxRadius = 1f, float power = 1f)
    {
        this.center = center;
        this.minRadius = minRadius;
        this.maxRadius = maxRadius;
        this.power = power;
    }
    
    /// <summary>
    /// Get a quick comparison of all the parameters.
    /// </summary>
    /// <param name="comparedTo">Params to compare to.</param>
    /// <returns>true if all the values are equal, false otherwise.</returns>
    public bool isEqual(ZoomBlurMaskParams comparedTo)
    {
        // Exact float and vector equality; the mask is rebuilt whenever any value changes at all.
        // Throws when comparedTo is null.
        if(comparedTo.center != center || comparedTo.minRadius != minRadius || comparedTo.maxRadius != maxRadius || comparedTo.power != power){
            return false;
        }
        return true;
    }
}

/// <summary>
/// Provides a zoom blur image effect for Unity cameras.
/// </summary>
[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/Zoom/Zoom Blur")]
public class ZoomBlur : MonoBehaviour
{
    #region Params

    /// <summary>
    /// The location of a blur effect center in texture coordinates.
    /// </summary>
    public Vector2 maskCenter = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// The location where a blur effect is weakest (in this case: no effect) in terms of screen-length rendering coordinates
    /// (0.5 means, that the width/height of a source texture will be the length of a blur effect).
    /// </summary>
    [Range(0f,1f)]
    public float maskMinRadius = 0.5f;

    /// <summary>
    /// The location where a blur effect is strongest in terms of screen-length rendering coordinates
    /// (0.5 means, that the width/height of a source texture will be the length of a blur effect).
    /// </summary>
    [Range(0f, 1f)]
    public float maskMaxRadius = 1f;

    /// <summary>
    /// How sharp is the switch in transition between the area of no and maximum effect.
    /// </summary>
    public float maskPower = 1f;
    
    /// <summary>
    /// The minimal level of resolution from the source texture to be rendered.
    /// 1/(2^downsample) ie. downsample of 0 would result in image, which width is equal
    /// to that of the source and downsample of 3 would result in image 8 times smaller,
    /// which would also theoretically mean, that the rendering will be 8 times faster 
    /// (but much lower quality blur...).
    /// </summary>
    [Range(0,4)]
    public int downsample = 1;

    /// <summary>
    /// The maximal distance of blur effect from the center.
    /// </summary>
    [Range(0f, 50f)]
    public float blurSize = 35f;

    /// <summary>
    /// The number of blur passes (the higher, the better quality, but no proportionally
    /// stronger or smoother blur... at least on some tests, there were differences of 75% FPS for 
    /// one iteration, but only 25% FPS for another...   ugly).
    /// </summary>
    [Range(1,4)]
    public byte blurIterations = 2;

    /// <summary>
    /// Debug option... show just the masks texture.
    /// </summary>
    public bool displayBlurMask = false;

    #endregion


    #region Shaders and material's references and accessors

    /// <summary>
    /// The down sampling shader.
    /// </summary>
    public Shader downsampleShader;
    /// <summary>
    /// The shader to mix down-sampled/blurred images.
    /// </summary>
    public Shader mixDownsampledShader;
    /// <summary>
    /// The main ZoomBlur shader.
    /// </summary>
    public Shader mainShader;
    /// <summary>
    /// The blur effect masks shader.
    /// </summary>
    public Shader masksShader;

    /// <summary>
    /// Created lazily from the shader fields and hidden from the scene and saving, so they must be
    /// destroyed by hand in OnDisable.
    /// </summary>
    private Material _dsMat = null;
    private Material _mixMat = null;
    private Material _mnMat = null;
    private RenderTexture _masksTex = null;

    private ZoomBlurMaskParams _maskParms;

    /// <summary>
    /// The down-sampling material.
    /// </summary>
    private Material dsMaterial
    {
        get
        {
            // The Unity bool test also recreates the material after it was destroyed in OnDisable.
            if (!_dsMat)
            {
                _dsMat = new Material(downsampleShader);
                _dsMat.hideFlags = HideFlags.HideAndDontSave;
            }
            return _dsMat;
        }
    }

    /// <summary>
    /// The mix-image material.
    /// </summary>
    private Material mixMaterial
    {
        get
        {
            if (!_mixMat)
            {
                _mixMat = new Material(mixDownsampledShader);
                _mixMat.hideFlags = HideFlags.HideAndDontSave;
            }
            return _mixMat;
        }
    }

    /// <summary>
    /// The main material (for blur).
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
    /// Returns a viable blur mask texture.
    /// </summary>
    /// <param name="srcTex">The source texture from which the masks will be formed.</param>
    /// <returns>masks texture</returns>
    public RenderTexture getMasksTexture(RenderTexture srcTex)
    {
        // The mask is cached and rebuilt only when the source size or any mask setting changes.
        ZoomBlurMaskParams setParams = new ZoomBlurMaskParams(maskCenter, maskMinRadius, maskMaxRadius, maskPower);
        // _maskParms is set in Start; if it is still null, the first four checks stop before it is
        // read.
        if(_masksTex && 
            _masksTex.IsCreated() &&
            _masksTex.height == srcTex.height && 
            _masksTex.width == srcTex.width && 
            _maskParms.isEqual(setParams)
            ){
            return _masksTex;
        }
        
        // A short-lived material is used, so the mask settings never leak into other materials.
        Material masksMat = new Material(masksShader);
        masksMat.hideFlags = HideFlags.HideAndDontSave;

        masksMat.SetVector("_MaskCenter", new Vector4(maskCenter.x, maskCenter.y, 0f, 0f));
        masksMat.SetVector("_EffectMask", new Vector4(maskMinRadius, maskMaxRadius, maskPower, 0f));

        // The old RenderTexture is released and destroyed before it is replaced.
        if(_masksTex){
            _masksTex.Release();
            DestroyImmediate(_masksTex);
        }
        _masksTex = new RenderTexture(srcTex.width, srcTex.height, 0, RenderTextureFormat.ARGB32);
        // Point filtering keeps the mask values unblended between texels.
        _masksTex.filterMode = FilterMode.Point;
        Graphics.Blit(srcTex, _masksTex, masksMat);
        _maskParms = setParams;

        DestroyImmediate(masksMat);

        return _masksTex;
    }
    #endregion


    /// <summary>
    /// Check if the shaders required are present and supported on a current GPU.
    /// </summary>
    /// <returns>True if all the shaders are supported, false otherwise.</returns>
    private bool areShadersSetAndWork()
    {
        // Any missing shader, unsupported shader or missing ARGB32 render texture support makes
        // the effect disable itself.
        if (!SystemInfo.supportsImageEffects ||
                !downsampleShader ||
                !mixDownsampledShader ||
                !mainShader ||
                !masksShader
        ){
            return false;
        }
        if (!downsampleShader.isSupported ||
                !mixDownsampledShader.isSupported ||
                !mainShader.isSupported ||
                !masksShader.isSupported
        ){
            return false;
        }
        if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Unity's MonoBehavior Start method implementation.
    /// </summary>
    void Start()
    {
        if (!downsampleShader) {
            // Falls back to shaders looked up by name; they must be included in the build for the
            // lookup to succeed.
            downsampleShader = Shader.Find("TORSALIN-U5/z-ImageFX/z-service/Down-Sample");
        }
        if(!mixDownsampledShader){
            mixDownsampledShader = Shader.Find("TORSALIN-U5/z-ImageFX/z-service/Crossfade By Mask(B)");
        }
        if (!mainShader) {
            mainShader = Shader.Find("TORSALIN-U5/z-ImageFX/Zoom/Blur");
        }
        if (!masksShader) {
            masksShader = Shader.Find("TORSALIN-U5/z-ImageFX/Zoom/Blur-MasksGenerator");
        }
        if (!areShadersSetAndWork()) {
            enabled = false;
            return;
        }
        // Seeds the cached parameters so the cache comparison always has a value to compare
        // against.
        _maskParms = new ZoomBlurMaskParams(maskCenter, maskMinRadius, maskMaxRadius, maskPower);
    }

    /// <summary>
    /// Unity's MonoBehavior OnEnable method implementation.
    /// </summary>
    void OnEnable()
    {
        // Re-checks the shaders each time the component is enabled, since OnDisable destroyed the
        // materials.
        Start();
    }

    /// <summary>
    /// Unity's MonoBehavior OnRenderImage method implementation.
    /// </summary>
    /// <param name="srcTex">Source texture.</param>
    /// <param name="finalTex">Final texture rendered on camera.</param>
    void OnRenderImage(RenderTexture srcTex, RenderTexture finalTex)
    {
        // When the effect can't run, the image is copied through unchanged so the camera output
        // stays visible.
        if (!areShadersSetAndWork())
        {
            Graphics.Blit(srcTex, finalTex);
            enabled = false;
            return;
        }

        int width = srcTex.width;
        int height = srcTex.height;
        RenderTexture maskTex = getMasksTexture(srcTex);
        // Debug view: shows the mask alone and skips the blur.
        if(displayBlurMask){
          Graphics.Blit(maskTex, finalTex);
          return;
        }

        Material mat = mainMaterial;

        // Each pass takes a pooled temporary texture; each one must be released, or the pool grows
        // every frame.
        RenderTexture rtMixed = RenderTexture.GetTemporary(width, height, 0, srcTex.format);
        rtMixed.filterMode = FilterMode.Bilinear;
        float resDivider = 1f;

        if(downsample > 0)
        {
            Material dsMat = dsMaterial;

            // Factor 1/2^downsample; downsample 2 on a 1920x1080 source gives a 480x270 texture.
            resDivider /= (float)(1 << downsample);
            srcTex.filterMode = FilterMode.Bilinear;
            int wd = width >> downsample;
            int hd = height >> downsample;
        
            // downsample
            RenderTexture rtDownsampled = RenderTexture.GetTemporary(wd, hd, 0, srcTex.format);
            rtDownsampled.filterMode = FilterMode.Bilinear;
            Graphics.Blit(srcTex, rtDownsampled, dsMat);

            Material mixMat = mixMaterial;
            mixMat.SetTexture("_MixedTex", rtDownsampled);
            mixMat.SetTexture("_MasksTex", maskTex);
            // Crossfades the full-size and downsampled images, using the mask as the weight.
            Graphics.Blit(srcTex, rtMixed, mixMat);

            RenderTexture.ReleaseTemporary(rtDownsampled);
        }else{
            Graphics.Blit(srcTex, rtMixed);
        }

        mat.SetTexture("_MasksTex", maskTex);     
        // Blur
        for (int i=1; i<=blurIterations; i++)
        {
            RenderTexture rtBlured = RenderTexture.GetTemporary(width, height, 0, srcTex.format);
            rtBlured.filterMode = FilterMode.Bilinear;
            mat.SetFloat("_BlurWidth", blurSize * i);

            Graphics.Blit(rtMixed, rtBlured, mat);
            // The previous pass's output is released once read; rtMixed always holds the latest
            // result.
            RenderTexture.ReleaseTemporary(rtMixed);
            rtMixed = rtBlured;
        }
        
        Graphics.Blit(rtMixed, finalTex);
        RenderTexture.ReleaseTemporary(rtMixed);
    }

    void Update()
    {

    }
    
    /// <summary>
    /// Free memory and disable the effect on camera.
    /// </summary>
    void OnDisable ()
    {
        // Materials and the mask texture are hidden from the scene, so they must be destroyed
        // explicitly here.
        if (_dsMat ) {
            DestroyImmediate (_dsMat );
        }
        if (_mixMat ) {
            DestroyImmediate (_mixMat );
        }
        if (_mnMat ) {
            DestroyImmediate (_mnMat );
        }
        if (_masksTex) {
            _masksTex.Release();
            DestroyImmediate(_masksTex);
        }
    }

    /// <summary>
    /// Unity's MonoBehavior OnDestroy method implementation.
    /// </summary>
    void OnDestroy()
    {
      // Repeats cleanup; the Unity bool tests skip objects that are already destroyed.
      OnDisable();
    }
} // class
