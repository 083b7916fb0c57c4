using UnityEngine;

namespace Unity.Utils
{
    /// <summary>
    /// Remembers the windowed and fullscreen resolutions so that toggling the mode restores real
    /// sizes instead of leaving them to Unity.
    /// </summary>
    public static class FullscreenManager
    {
        #region Private Flags/Variables

        #region Screen/Resolution Variables

        private const int DefaultScreenWidth = 1024;
        private const int DefaultScreenHeight = 768;

        private static int _startScreenWidth;
        private static int _startScreenHeight;
        private static int _fullscreenWidth;
        private static int _fullscreenHeight;

        #endregion  //Screen/Resolution Variables

        #region Fullscreen Available Variables

        private static bool _manualSetFullscreenAvailable; // User set value for fullscreen setting
        private static bool _manualFullscreenAvailable; // The value previously set by the user for the fullscreen

        #endregion  //Fullscreen Available Variables

        private static bool _lastSetFullScreen;
        private static int _fulscreeCounter;

        #endregion  //Private Flags/Variables

        #region Public Properties

        /// <summary>
        /// The flag determines the platform can Work with fullscreen.
        /// </summary>
        public static bool FullscreenAvailable
        {
            get
            {
                // Once a value is set through the setter, it overrides the platform default for
                // the rest of the run, because the manual flag is never cleared.
                if (_manualSetFullscreenAvailable)
                    return _manualFullscreenAvailable;

                // By default fullscreen is allowed on every platform that is not mobile.
                return !Application.isMobilePlatform;
            }
            set
            {
                // Set the current switch state and flag that it was set by the user.
                _manualFullscreenAvailable = value;
                _manualSetFullscreenAvailable = true;
            }
        }

        /// <summary>
        /// The value of the fullscreen that LAST value was set, NOT NECCESSARILY CURRENT!
        /// </summary>
        public static bool LastSetFullScreen
        {
            get { return _lastSetFullScreen; }
        }

        /// <summary>
        /// The flag is switched on then the current device resolution values already known.
        /// </summary>
        public static bool Inited { get; private set; }
        #endregion

        /// <summary>
        /// The current state of the fullscreen mode.
        /// </summary>
        public static bool Fullscreen
        {
            get { return Screen.fullScreen; }
            set
            {
                // If the current state has changed, initializes the module. This way, module learns the device resolution and works in collaboration with Native Unity.
                if (!Inited && !Screen.fullScreen)
                    Init();

                // The requested state is stored before switching, so LastSetFullScreen reflects
                // the intent even while Unity applies the change later.
                _lastSetFullScreen = value;
                // Each else pairs with the nearest unmatched if: the first with the resolution
                // check, the second with "if (value)". Adding braces must keep that pairing.
                if (value)
                    // Switching to the fullscreen.
                    if (_fullscreenWidth > 100 && _fullscreenHeight > 100)
                    {
                        // If the resolution of full-screen mode is saved, switch to them.
                        Debug.Log("Goto fullscreen with resolution " + _fullscreenWidth + "x" + _fullscreenHeight);
                        Screen.SetResolution(_fullscreenWidth, _fullscreenHeight, true);
                    }
                    else
                    {
                        // If the screen resolution data in fullscreen mode does not exists, we use native fullscreen mode.
                        Debug.LogWarning("Goto fullscreen, but undefined resolution!");
                        Screen.fullScreen = true;
                    }
                else
                    // Switching back to windowed mode.
                    if (_startScreenWidth > 100 && _startScreenHeight > 100)
                    {
                        Debug.Log("Exit from fullscreen to resolution " + _startScreenWidth + "x" + _startScreenHeight);
                        Screen.SetResolution(_startScreenWidth, _startScreenHeight, false);
                    }
                    else
                    {
                        // If the screen resolution mode data in windowed mode doesn't exist, we use native mode, as if it was full screen.
                        Debug.LogWarning("Exit from fullscreen, but undefined original resolution!");
                        Screen.fullScreen = false;
                    }
            }
        }

        #region Methods

        /// <summary>
        /// Restores the default screen resolution.
        /// </summary>
        public static void RestoreDefaultScreenResolution()
        {
            // Only the mode flag is reset. The remembered windowed size is left as it was.
            Screen.SetResolution(DefaultScreenWidth, DefaultScreenHeight, false);
            _lastSetFullScreen = false;
        }

        /// <summary>
        /// Initializes the current screen resolution.
        /// !!!IMPORTANT: You must call before any calls of any function
        /// of this class or the property FullScreen.
        /// The current resolution must be in windowed mode!
        /// </summary>
        public static void Init()
        {
            // If the game is started in full screen mode the module resolution values remain unchanged, because the user run the game in full screen.
            if (Screen.fullScreen) return;

            // Init only takes effect when the game is windowed. Called in fullscreen, it leaves
            // the stored sizes at zero, so the setter falls back to the native toggle.
            Inited = true;
            // Remember the current resolution.
            _startScreenWidth = Screen.width;
            _startScreenHeight = Screen.height;
            // Take maximum available resolution in fullscreen.
            _fullscreenWidth = Screen.currentResolution.width;
            _fullscreenHeight = Screen.currentResolution.height;
        }

        /// <summary>
        /// The method exists for QA purposes.
        /// To check the screen resolution in the current state of the fullscreen.
        /// This method checks the compliance of the fullscreen state mode, closing/opening windows, etc.
        /// </summary>
        public static void CorrectFullscreen()
        {
            bool isCurrentFullScreen = Screen.fullScreen;
            if (FullscreenAvailable)
            {
                if (isCurrentFullScreen && !LastSetFullScreen)
                {
                    // If we now in fullscreen mode but we supposedly not supposed
                    // to be in this mode, then they are probably outside application
                    // did something. Wait a bit to overcome Unity prevend changing
                    // screen mode. 
                    if (++_fulscreeCounter == 3)
                    {
                        Fullscreen = true;
                    }
                }
                else if (!isCurrentFullScreen && (LastSetFullScreen) && (Inited && _startScreenWidth != Screen.width))
                {
                    Fullscreen = false;
                }
                else
                {
                    _fulscreeCounter = 0;
                }
            }
            else
            {
                // Allow only to work in windowed mode
                if (isCurrentFullScreen) Fullscreen = false;
            }
        }

        #endregion
    }
} // Namespace Unity.Utils
